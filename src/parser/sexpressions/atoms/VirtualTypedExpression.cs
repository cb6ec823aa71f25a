/*
 * Abstract atom for a named virtual type that may name a parent type. Each constructor refuses a
 * name whose binding in the given environment already holds a virtual type anywhere in its value
 * stream. execBody runs the parent chain's bodies first, found through the environment by
 * getParent, and then the subclass's own executingBody. Equality checks always report false, and
 * the type symbol is VIRTUAL_TYPE.
 */
using System;
using System.IO;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;

namespace Zenletia.Kablok.Runtime.parser.sexpressions.atoms
{
    [Serializable]
	public abstract class VirtualTypedExpression : Atom
	{
		protected SymbolAtom name;
		protected SymbolAtom parent;

		/// <summary>
		/// Throws if name is already bound to a stream containing a virtual type; the parent stays
		/// null.
		/// </summary>
		public VirtualTypedExpression(SymbolAtom name, Environment env)
		{
			this.name = name;
			this.checkEnv(name, env);
			this.parent = null;
		}

		public VirtualTypedExpression(SymbolAtom name, Environment env, SymbolAtom parent)
		{
			this.name = name;
			this.checkEnv(name, env);
			this.parent = parent;
		}

		/// <summary>
		/// An unbound name passes; otherwise each head of the bound value stream is checked until a
		/// virtual type is found or the empty stream is reached.
		/// </summary>
		private void checkEnv(SymbolAtom name, Environment env)
		{
			Binding theBind = env.getBinding(name);
			if (theBind == null)
				return;
			else
			{
				Flowable contentOfSymbol = theBind.thevalue;
				VirtualTypedExpression theVirtualTypedExpression = null;
				while ((theVirtualTypedExpression == null) && (contentOfSymbol != KStream.theEmptyStream))
				{
					if (contentOfSymbol.getHead() is VirtualTypedExpression)
						theVirtualTypedExpression = (VirtualTypedExpression)contentOfSymbol.getHead();

					contentOfSymbol = contentOfSymbol.tail();
				}
				if (theVirtualTypedExpression != null)
					throw new System.Exception("Virtual type already defined  " + name);
			}
		}

		public abstract void executingBody(Environment env, Globals g);

		override public Atom typeOf()
		{
			return SymbolTable.getSymbol("VIRTUAL_TYPE");
		}

		/// <summary>
		/// Returns false even for the same instance, so no two virtual types compare equal.
		/// </summary>
		override public bool equal(Sexp parm1)
		{
			return false;
		}

		override public void printObject(TextWriter parm1)
		{
			parm1.WriteLine("Virtual type: " + this.name);
		}

        public override String ToString()
        {
			return "Virtual type: " + this.name.ToString();
        }

        override public bool equalp(Sexp parm1)
		{
			return false;
		}

		/// <summary>
		/// Throws when the parent symbol is unbound or its stream holds no virtual type; otherwise
		/// returns the first one found.
		/// </summary>
		protected VirtualTypedExpression getParent(Environment env)
		{
			Binding theBind = env.getBinding(parent);
			if (theBind == null)
				throw new System.Exception("Can't find parent class " + parent);
			else
			{
				Flowable contentOfSymbol = theBind.thevalue;
				VirtualTypedExpression theVirtualTypedExpression = null;
				while ((theVirtualTypedExpression == null) && (contentOfSymbol != KStream.theEmptyStream))
				{
					if (contentOfSymbol.getHead() is VirtualTypedExpression)
						theVirtualTypedExpression = (VirtualTypedExpression)contentOfSymbol.getHead();

					contentOfSymbol = contentOfSymbol.tail();
				}
				if (theVirtualTypedExpression == null)
					throw new System.Exception("Can't find parent class " + parent);

				return theVirtualTypedExpression;
			}
		}

		/// <summary>
		/// Runs ancestors first, all in the same environment: with C whose parent is B and B whose
		/// parent is A, the bodies run A, B, then C.
		/// </summary>
		public void execBody(Environment env, Globals g)
		{
			if (parent != null)
			{
				this.getParent(env).execBody(env, g);
			}
			executingBody(env, g);
		}
	}

}
