/*
 * Wraps a quoted s-expression. It prints with a leading apostrophe, and toCompound rebuilds the
 * two-element list (quote x). equal and equalp compare the inner expressions at the same
 * strictness.
 */
using System;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
namespace Zenletia.Kablok.Runtime.parser.sexpressions.atoms
{
	[Serializable()]
	public class QuotedAtom : Atom
	{
		private Sexp quotedSexp;
		
		public QuotedAtom(Sexp quotedSexp)
		{
			this.quotedSexp = quotedSexp;
		}

		public virtual Sexp getQuotedSexp()
		{
			return quotedSexp;
		}

		public virtual Compound toCompound ()
		{
			return new Compound ( SymbolTable.QUOTE , 
				new Compound ( quotedSexp , Compound.nil ));
		}

		public override String ToString()
		{
			return "\'" + quotedSexp.ToString();
		}

		public override Atom typeOf()
		{
			return Sexp.SS_QUOTED_ATOM;
		}

		public override void  printObject(System.IO.TextWriter parm1)
		{
			parm1.Write("\'");
			parm1.Write(quotedSexp);
		}

		public override bool equal(Sexp parm1)
		{
			return ((parm1 is QuotedAtom) && quotedSexp.equal(((QuotedAtom) parm1).quotedSexp));
		}

		public override bool equalp(Sexp parm1)
		{
			return ((parm1 is QuotedAtom) && quotedSexp.equalp(((QuotedAtom) parm1).quotedSexp));
		}

		/// <summary>
		/// The hash comes from the quoted expression, so two wrappers of the same expression hash
		/// alike.
		/// </summary>
		public override Int32 GetHashCode() //for rehash
		{
		  return quotedSexp.GetHashCode();
		}


	}
}
