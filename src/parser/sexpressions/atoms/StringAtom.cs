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
	/// <b>Title</b> StringAtom<p>
	/// <b>Description</b> Implements strings as atoms<p>
	/// </summary>
	[System.Serializable]
	public class StringAtom : Atom
	{
		public StringAtom(String thevalue)
		{
			this.thevalue = thevalue;
		}

		public override Atom typeOf()
		{
			return Sexp.SS_STRING;
		}

		public override String ToString()
		{
			// Quotes and backslashes are escaped so the text reads back as the same string, e.g.
			// a"b prints as "a\"b". printObject must keep this same escaping.
			StringBuilder sb = new StringBuilder("\"");
			for (int i = 0; i < thevalue.Length; i++)
			{
				char c = thevalue[i];
				if (c == '\"' || c == '\\')
				{
					sb.Append('\\');
				}
				sb.Append(c);
			}
			sb.Append('\"');
			return sb.ToString();
		}

		public int Length()
		{
			return thevalue.Length;
		}

		public virtual char charAt(int index)
		{
			return thevalue[index];
		}

		public override void printObject( TextWriter port) {
			port.Write('\"');
			for (int i = 0; i < thevalue.Length; i++) {	      
				char c = thevalue[i];
				if (c == '\"' || c == '\\')  {
					port.Write('\\');	
				}
				port.Write(c);
			}
			port.Write('\"');
		}


		public virtual String getValue()
		{
			return thevalue.ToString();
		}

		public override String toUnquotedString()
		{
			return thevalue.ToString();
		}

		public virtual Compound toCharList()
		{
			Compound result = Compound.nil;		
			for (int i = thevalue.Length-1; i >= 0; i--) {
				// Built from the last character backwards, so prepending leaves the list in string
				// order. An empty string gives nil.
				result = new Compound(new CharacterAtom(thevalue[i]), result);
			}
			return result;
		}

		public virtual void setChar(int index, char c) 
		{
			// Strings cannot be changed in place, so the atom swaps in a modified copy. An index
			// outside 0..Length-1 throws from the array.
			char[] newvalue = thevalue.ToCharArray();
			newvalue[index] = c;
			thevalue = new String(newvalue);
		}

		public override bool Equals(Object s)
		{
			return (s is StringAtom) && thevalue.Equals(((StringAtom)s).thevalue);
		}

		public override bool equal(Sexp eqto) 
		{
			// If we're comparing with another string, we can do a straight comparison.
		    if (eqto is StringAtom)
			{
				return this.thevalue.Equals(((StringAtom)eqto).thevalue);
			}

			// Else... bad luck, we'd have to compare their string representations.
			return this.ToString().Equals(eqto.ToString());
		}

		public override bool equalp(Sexp eqto) 
		{			
			bool result = true;			

			// Desired input :)
			if (!eq(eqto)) {
				// Is other also a string? Ok, lets try a (interesting progress for us) comparison.
				if (eqto is StringAtom) 
				{
					// Ignores case, unlike equal: "Abc" and "aBC" are equalp but not equal.
					result = String.Compare(thevalue, ((StringAtom)eqto).thevalue, true) == 0;
				} 
				// Nope, ok, lets get the string representation of the atom... and compare.
				else 
				{
					result = String.Compare(ToString(), eqto.ToString(), true) == 0;
				}
			}

			return result;
		}

		public  override int GetHashCode() {
			// Lowercasing gives equal hashes to strings that differ only in case, which matches
			// equalp.
			return this.thevalue.ToLower().GetHashCode();
		}
	  
		private String thevalue;

	}
}
