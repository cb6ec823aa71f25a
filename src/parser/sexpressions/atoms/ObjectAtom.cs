/*
 * Represents a live object of an interpreted class. It keeps the object's class, its own
 * environment and the expression it was made from. setSelf and setSuper bind SELF and SUPER as
 * variables in that environment, and superObject links to the parent-class object. setSelf passes
 * the self down through every superObject already linked, so call setSuper before setSelf if
 * ancestors should see the outer object. Member reads go through access, which looks names up in
 * the environment. isInstanceOf walks the same superObject chain.
 */
using System;
using System.Text;
using System.IO;

using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.exceptions;
using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;
namespace Zenletia.Kablok.Runtime.parser.sexpressions.atoms
{
	[Serializable()]
	public class ObjectAtom:Atom
	{
		private Compound expression;
		private Environment env;
		private ClassAtom objectClass;
		private ObjectAtom self;
		private ObjectAtom superObject;

		public ObjectAtom(ClassAtom objectClass, Environment env, Compound expression)
		{
			this.objectClass = objectClass;
			this.env = env;
			this.expression = expression;
		}

		public Environment getEnvironment()
		{
			return env;
		}

		public void  setSelf(ObjectAtom obj)
		{
			self = obj;
			// set self in this environment 
			setInThisEnvironment(SymbolTable.SELF, obj);

			// Recursion reaches only ancestors linked so far; a super attached later keeps
			// whatever self it had.
			if( superObject != null)
				superObject.setSelf(obj);

		}

		public void  setSuper(ObjectAtom obj)
		{
			// set super in this environment 
			superObject = obj;
			setInThisEnvironment(SymbolTable.SUPER, obj);
		}

		/// <summary>
		/// Checks only the current frame, so a SELF or SUPER bound in an enclosing frame gets a
		/// fresh definition here instead of being overwritten.
		/// </summary>
		private void  setInThisEnvironment(SymbolAtom symbol, ObjectAtom obj)
		{
			if (env.getFrame().getBinding(symbol) == null)
				env.defineVariable(symbol, obj);
			else
				env.setVariable(symbol, obj);
		}

		public override void  printObject(TextWriter port)
		{
			port.Write(this.ToString());
		}

		/// <summary>
		/// A single symbol argument is a member read, e.g. (obj x) returns the value bound to x;
		/// any other argument shape goes to the base apply.
		/// </summary>
		public override Flowable apply(Compound args, Flowable exp, Globals globals)
		{
			if (args.getCdr() == Compound.nil && args.getCar() is SymbolAtom)
				return this.access((SymbolAtom) args.getCar());
			else
				return base.apply(args, exp, globals);
		}


		/// <summary>
		/// Both equalp and equal compare identity rather than contents: equalp by reference, equal
		/// through eq.
		/// </summary>
		public override bool equalp(Sexp eqto)
		{
			return this == eqto;
		}

		public override bool equal(Sexp eqto)
		{
			return eq(eqto);
		}

		public override String ToString()
		{
			StringBuilder sb = new StringBuilder();
			Sexp x = getExpression();
			String xs = x.ToString();
			// Strips the first and last characters of the expression text, e.g. "(point 1 2)"
			// becomes "[point 1 2]"; text of length 0 or 1 is wrapped unchanged.
			if (xs.Length > 1)
			{
				sb.Append('[');
				sb.Append(xs.Substring(1, (xs.Length - 1) - 1));
				sb.Append(']');
			}
			else
			{
				sb.Append('[');
				sb.Append(xs);
				sb.Append(']');
			}
			return sb.ToString();
		}

		public override Atom typeOf()
		{
			return objectClass.getClassName();
		}

		public Flowable access(SymbolAtom s)
		{
			// If no binding is found, this throws FatalErrorException with a message naming the
			// symbol and the object's printed form.
			Binding b = env.getBinding(s);
			if (b == null)
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("cannot access ");
				sb.Append(s);
				sb.Append(" in ");
				sb.Append( this);
				throw new FatalErrorException (sb.ToString());
			}
			return b.thevalue;
		}

		public override Sexp getExpression()
		{
			// A variable named "expression" in the object's own frame overrides the expression
			// given to the constructor; its head is returned.
			Flowable e = env.getFrame().getValue("expression");
			if (e != null)
				return e.getHead();
			else
			{				
				return expression;
			}
		}

		public ClassAtom getObjectClass()
		{
			return objectClass;
		}

		public override bool typedExpressionp()
		{
			return true;
		}

		public bool isInstanceOf(SymbolAtom className)
		{
			// Compares the class-name symbol by reference, then climbs the super chain, so an
			// object of class B whose super is of class A is an instance of both.
			if ((className == objectClass.getClassName()))
			{
				return true;
			} 
			else if (superObject != null)
			{
				return superObject.isInstanceOf(className);
			} 
			else
			{
				return false;
			}
		}

	}
}
