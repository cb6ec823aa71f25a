/*
 * Symbol atom identified by its name, compared by reference in equal and equalp, and evaluated by
 * looking itself up in an environment. On deserialization it resolves to SymbolTable's symbol for
 * the same name, so deserialized copies are swapped for that instance.
 */
using System;
using System.IO;
using System.Text;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.primitives;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;

namespace Zenletia.Kablok.Runtime.parser.sexpressions.atoms {
	/// <summary>
	/// <b>Title</b> SymbolAtom<p>
	/// <b>Description</b> Representation of a symbol<p>
	/// </summary>
	[System.Serializable]
	public class SymbolAtom : Atom, System.Runtime.Serialization.IObjectReference 
	{
		private String name;

		// Hack to eliminate referencial switching when serializing
		public Object GetRealObject( System.Runtime.Serialization.StreamingContext sc)  {
			return SymbolTable.getSymbol(name);
		}

		public SymbolAtom(String name)
		{
			this.name = name;
		}

		public virtual String getName() {
			return this.name;
		}
		
		public override Atom typeOf() {
			return Sexp.SS_SYMBOL;
		}
				
		public override String ToString() {
			return this.name;
		}

		public override void printObject( TextWriter port) {
			port.Write(name);
		}

		/// <summary>
		/// A plain string matches after being lowercased, so "Foo" equals a symbol named "foo", but
		/// the stored name itself is not lowercased.
		/// </summary>
		public override bool Equals(Object s) {
			if (s == this) return true;
			if (s is SymbolAtom) {
				return name.Equals(((SymbolAtom)s).name);
			}
			return s is String && name.Equals(((String)s).ToLower()); 
		}
		
		public virtual bool Equals(SymbolAtom s) {
			return name.Equals(s.name);
		}

		public virtual bool Equals(String s) {
			return name.Equals(s.ToLower()); 
		}
		
		/// <summary>
		/// Returns the bound value when the environment has a binding, and otherwise the symbol
		/// itself, so unbound symbols evaluate to themselves.
		/// </summary>
		public override Flowable evaluate(Environment env, Globals globals) {
			Binding binder = env.getBinding(this);
			if (binder != null) 
				// The environment should be passed not to the binding but the value attribute
				// in the Binding class to be compliant with CheckedBinding class
				return binder.thevalue;
			return this;
		}
		
		
		public override bool equal(Sexp eqto) {
			return this == eqto;
		}
		
		
		public override bool equalp(Sexp eqto) {
			return this == eqto;
		}
		
		public override bool constantAtomP() {
			return false;
		}

		/// <summary>
		/// Replaces the binding's value in place with a XectorAtom that wraps the old value and
		/// this symbol. An unbound symbol throws.
		/// </summary>
		public virtual Flowable xectorize(Environment env) { 
			Binding b = env.getBinding(this);
			if (b != null) {
				b.thevalue = new XectorAtom(b.thevalue, this);
				return b.thevalue;
			} else {
				throw new UnknownErrorException("Symbol " + this + " not found in environment.");	
			}

		}

		/// <summary>
		/// Reverses xectorize by storing the wrapped value back into the binding. It throws if the
		/// symbol is unbound or its value is not a XectorAtom.
		/// </summary>
		public virtual Flowable unxectorize(Environment env) {
			Binding b = env.getBinding(this);
			if (b != null) {
				if (b.thevalue is XectorAtom) {
					b.thevalue = ((XectorAtom)b.thevalue).getValue();
					return b.thevalue;
				} else {
					throw new UnknownErrorException("Error 3170");	
				}
			} else {
				throw new UnknownErrorException("Error 3170");	
			}
		}

	}
}
