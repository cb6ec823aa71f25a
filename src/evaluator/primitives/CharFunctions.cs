/*
 * Provides the character primitives of the language as one function group, whose constructor fills
 * the inherited functionTable with one instance of each nested PrimitiveFunction class. Each
 * nested class sets its declared argument counts in its constructor, then implements apply, which
 * reads the first argument as args.getCar() and the second as args.getCdr().getCar(), and
 * ToString, which returns the primitive's printed name. Predicates answer with the shared
 * Globals.TRUE and Globals.FALSE values, while conversions build new atoms. A wrong argument type
 * mostly raises InvalidParameterTypeException carrying exp and the offending value, but char?,
 * char-alphabetic? and char-numeric? answer FALSE instead.
 */
using System;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.exceptions;

namespace Zenletia.Kablok.Runtime.evaluator.primitives {
    [System.Serializable()]
    public class CharFunctions:FunctionGroup {
		/// <summary>
		/// Builds the table in a fixed twenty-slot array, one slot per nested class; a new
		/// primitive needs both a larger array and its own index, or the assignment throws
		/// IndexOutOfRangeException. The temp variable is only another reference to this.
		/// </summary>
		public CharFunctions () {
			CharFunctions temp = this;
			PrimitiveFunction[] tempArray = new PrimitiveFunction[20];
			tempArray[0] = new CharP();
			tempArray[1] = new CharEquP();
			tempArray[2] = new CharLtP();
			tempArray[3] = new CharGtP();
			tempArray[4] = new CharLtEquP();
			tempArray[5] = new CharGtEquP();
			tempArray[6] = new CharCiEquP();
			tempArray[7] = new CharCiLtP();
			tempArray[8] = new CharCiGtP();
			tempArray[9] = new CharCiLtEquP();
			tempArray[10] = new CharCiGtEquP();
			tempArray[11] = new CharAlphabeticP();
			tempArray[12] = new CharNumericP();
			tempArray[13] = new CharWhitespaceP();
			tempArray[14] = new CharUpperCaseP();
			tempArray[15] = new CharLowerCaseP();
			tempArray[16] = new CharToInteger();
			tempArray[17] = new IntegerToChar();
			tempArray[18] = new CharUpcase();
			tempArray[19] = new CharDowncase();
			// The table is published only after every slot is filled, so no null entries are ever
			// stored.
			temp.functionTable = tempArray;
		}


		/// <summary>
		/// charP function. 
		/// </summary>
		[System.Serializable()]
			private class CharP:PrimitiveFunction {
			/// <summary>
			/// Declares one argument and zero for opParameters, the same zero every primitive in
			/// this group uses.
			/// </summary>
			public CharP () {
				this.parameters = 1;
				this.opParameters = 0;
			}
			/// <summary>
			/// Never throws: any value that is not a CharacterAtom, lists included, simply yields
			/// FALSE.
			/// </summary>
			public override Flowable apply (Compound args, Flowable exp) {
				if (!(args.getCar() is CharacterAtom))
					return Globals.FALSE;
				else return Globals.TRUE;


			}

			/// <summary>
			/// The returned text is the primitive's name as written in programs.
			/// </summary>
			public override String ToString () {
				return "char?";
			}
		}

		/// <summary>
		/// charEquPFunction function. 
		/// </summary>
		[System.Serializable()]
			private class CharEquP:PrimitiveFunction {
			public CharEquP () {
				this.parameters = 2;
				this.opParameters = 0;
			}
			/// <summary>
			/// Both arguments are type-checked before any comparison, so a bad second argument is
			/// reported even when the first is fine. Equality is left to CharacterAtom.Equals
			/// rather than comparing getChar values as the ordering primitives below do.
			/// </summary>
			public override Flowable apply (Compound args, Flowable exp) {
				if (!(args.getCar() is CharacterAtom))
					throw new InvalidParameterTypeException(exp, args.getCar());
				if (!(args.getCdr().getCar() is CharacterAtom))
					throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
				if (!((CharacterAtom) args.getCar()).Equals(args.getCdr().getCar()))
					return Globals.FALSE;
				else return Globals.TRUE;


			}

			public override String ToString () {
				return "char=?";
			}
		}

		/// <summary>
		/// charLtPFunction function. 
		/// </summary>
		[System.Serializable()]
			private class CharLtP:PrimitiveFunction {
			public CharLtP () {
				this.parameters = 2;
				this.opParameters = 0;
			}
			/// <summary>
			/// Each ordering primitive tests the negated relation and returns FALSE when it holds.
			/// For 'a' (97) and 'b' (98), 97 &gt;= 98 is false, so the result is TRUE. Comparison
			/// is on raw UTF-16 code values.
			/// </summary>
			public override Flowable apply (Compound args, Flowable exp) {
				if (!(args.getCar() is CharacterAtom))
					throw new InvalidParameterTypeException(exp, args.getCar());
				if (!(args.getCdr().getCar() is CharacterAtom))
					throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
				if (((CharacterAtom) args.getCar()).getChar() >= ((CharacterAtom) args.getCdr().getCar()).getChar())
					return Globals.FALSE;
				else return Globals.TRUE;


			}

			public override String ToString () {
				return "char<?";
			}
		}

		/// <summary>
		/// charGtPFunction function. 
		/// </summary>
		[System.Serializable()]
			private class CharGtP:PrimitiveFunction {
			public CharGtP () {
				this.parameters = 2;
				this.opParameters = 0;
			}
			/// <summary>
			/// For 'b' (98) and 'a' (97), 98 &lt;= 97 is false, giving TRUE. Two equal characters
			/// give FALSE, because &lt;= then holds.
			/// </summary>
			public override Flowable apply (Compound args, Flowable exp) {
				if (!(args.getCar() is CharacterAtom))
					throw new InvalidParameterTypeException(exp, args.getCar());
				if (!(args.getCdr().getCar() is CharacterAtom))
					throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
				if (((CharacterAtom) args.getCar()).getChar() <= ((CharacterAtom) args.getCdr().getCar()).getChar())
					return Globals.FALSE;
				else return Globals.TRUE;


			}

			public override String ToString () {
				return "char>?";
			}
		}

		/// <summary>
		/// charLtEquPFunction function. 
		/// </summary>
		[System.Serializable()]
			private class CharLtEquP:PrimitiveFunction {
			public CharLtEquP () {
				this.parameters = 2;
				this.opParameters = 0;
			}
			/// <summary>
			/// Only a strictly greater first character yields FALSE, so equal characters give TRUE.
			/// </summary>
			public override Flowable apply (Compound args, Flowable exp) {
				if (!(args.getCar() is CharacterAtom))
					throw new InvalidParameterTypeException(exp, args.getCar());
				if (!(args.getCdr().getCar() is CharacterAtom))
					throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
				if (((CharacterAtom) args.getCar()).getChar() > ((CharacterAtom) args.getCdr().getCar()).getChar())
					return Globals.FALSE;
				else return Globals.TRUE;


			}

			public override String ToString () {
				return "char<=?";
			}
		}

		/// <summary>
		/// charGtEquPFunction function. 
		/// </summary>
		[System.Serializable()]
			private class CharGtEquP:PrimitiveFunction {
			public CharGtEquP () {
				this.parameters = 2;
				this.opParameters = 0;
			}
			/// <summary>
			/// Only a strictly smaller first character yields FALSE, so equal characters give TRUE.
			/// </summary>
			public override Flowable apply (Compound args, Flowable exp) {
				if (!(args.getCar() is CharacterAtom))
					throw new InvalidParameterTypeException(exp, args.getCar());
				if (!(args.getCdr().getCar() is CharacterAtom))
					throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
				if (((CharacterAtom) args.getCar()).getChar() < ((CharacterAtom) args.getCdr().getCar()).getChar())
					return Globals.FALSE;
				else return Globals.TRUE;


			}

			public override String ToString () {
				return "char>=?";
			}
		}

		/// <summary>
		/// charCiEquPFunction function. 
		/// </summary>
		[System.Serializable()]
			private class CharCiEquP:PrimitiveFunction {
			public CharCiEquP () {
				this.parameters = 2;
				this.opParameters = 0;
			}
			/// <summary>
			/// Both characters are folded with Char.ToLower, which follows the current culture,
			/// before comparing. 'A' (65) and 'a' (97) both become 97, so the result is TRUE.
			/// </summary>
			public override Flowable apply (Compound args, Flowable exp) {
				if (!(args.getCar() is CharacterAtom))
					throw new InvalidParameterTypeException(exp, args.getCar());
				if (!(args.getCdr().getCar() is CharacterAtom))
					throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
				if (Char.ToLower(((CharacterAtom) args.getCar()).getChar()) != Char.ToLower(((CharacterAtom) args.getCdr().getCar()).getChar()))
					return Globals.FALSE;
				else return Globals.TRUE;


			}

			public override String ToString () {
				return "char-ci=?";
			}
		}

		/// <summary>
		/// charCiLtPFunction function. 
		/// </summary>
		[System.Serializable()]
			private class CharCiLtP:PrimitiveFunction {
			public CharCiLtP () {
				this.parameters = 2;
				this.opParameters = 0;
			}
			/// <summary>
			/// Folding can reverse the plain order. For 'B' and 'a', char&lt;? compares 66 &lt; 97
			/// and gives TRUE. Here the values become 98 and 97, and 98 &gt;= 97 gives FALSE.
			/// </summary>
			public override Flowable apply (Compound args, Flowable exp) {
				if (!(args.getCar() is CharacterAtom))
					throw new InvalidParameterTypeException(exp, args.getCar());
				if (!(args.getCdr().getCar() is CharacterAtom))
					throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
				if (Char.ToLower(((CharacterAtom) args.getCar()).getChar()) >= Char.ToLower(((CharacterAtom) args.getCdr().getCar()).getChar()))
					return Globals.FALSE;
				else return Globals.TRUE;


			}

			public override String ToString () {
				return "char-ci<?";
			}
		}

		/// <summary>
		/// charCiGtPFunction function. 
		/// </summary>
		[System.Serializable()]
			private class CharCiGtP:PrimitiveFunction {
			public CharCiGtP () {
				this.parameters = 2;
				this.opParameters = 0;
			}
			/// <summary>
			/// Uses the same lowercase folding as char-ci&lt;?, with the negated test &lt;=.
			/// Characters equal after folding give FALSE.
			/// </summary>
			public override Flowable apply (Compound args, Flowable exp) {
				if (!(args.getCar() is CharacterAtom))
					throw new InvalidParameterTypeException(exp, args.getCar());
				if (!(args.getCdr().getCar() is CharacterAtom))
					throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
				if (Char.ToLower(((CharacterAtom) args.getCar()).getChar()) <= Char.ToLower(((CharacterAtom) args.getCdr().getCar()).getChar()))
					return Globals.FALSE;
				else return Globals.TRUE;


			}

			public override String ToString () {
				return "char-ci>?";
			}
		}

		/// <summary>
		/// charCiLtEquPFunction function. 
		/// </summary>
		[System.Serializable()]
			private class CharCiLtEquP:PrimitiveFunction {
			public CharCiLtEquP () {
				this.parameters = 2;
				this.opParameters = 0;
			}
			/// <summary>
			/// Characters equal after lowercase folding, such as 'Q' and 'q', give TRUE.
			/// </summary>
			public override Flowable apply (Compound args, Flowable exp) {
				if (!(args.getCar() is CharacterAtom))
					throw new InvalidParameterTypeException(exp, args.getCar());
				if (!(args.getCdr().getCar() is CharacterAtom))
					throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
				if (Char.ToLower(((CharacterAtom) args.getCar()).getChar()) > Char.ToLower(((CharacterAtom) args.getCdr().getCar()).getChar()))
					return Globals.FALSE;
				else return Globals.TRUE;


			}

			public override String ToString () {
				return "char-ci<=?";
			}
		}

		/// <summary>
		/// charCiGtEquPFunction function. 
		/// </summary>
		[System.Serializable()]
			private class CharCiGtEquP:PrimitiveFunction {
			public CharCiGtEquP () {
				this.parameters = 2;
				this.opParameters = 0;
			}
			/// <summary>
			/// FALSE only when the folded first character is strictly smaller than the folded
			/// second.
			/// </summary>
			public override Flowable apply (Compound args, Flowable exp) {
				if (!(args.getCar() is CharacterAtom))
					throw new InvalidParameterTypeException(exp, args.getCar());
				if (!(args.getCdr().getCar() is CharacterAtom))
					throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
				if (Char.ToLower(((CharacterAtom) args.getCar()).getChar()) < Char.ToLower(((CharacterAtom) args.getCdr().getCar()).getChar()))
					return Globals.FALSE;
				else return Globals.TRUE;


			}

			public override String ToString () {
				return "char-ci>=?";
			}
		}

		/// <summary>
		/// charAlphabeticPFunction function. 
		/// </summary>
		[System.Serializable()]
			private class CharAlphabeticP:PrimitiveFunction {
			public CharAlphabeticP () {
				this.parameters = 1;
				this.opParameters = 0;
			}
			/// <summary>
			/// A non-character argument returns FALSE instead of throwing, unlike the whitespace
			/// and case predicates. Char.IsLetter accepts any Unicode letter, not only ASCII a to
			/// z.
			/// </summary>
			public override Flowable apply (Compound args, Flowable exp) {
				if (args.getCar() is CharacterAtom)
					if (!Char.IsLetter(((CharacterAtom) args.getCar()).getChar()))
						return Globals.FALSE;
					else return Globals.TRUE;
				else return Globals.FALSE;
			}

			public override String ToString () {
				return "char-alphabetic?";
			}
		}

		/// <summary>
		/// charNumericPFunction function. 
		/// </summary>
		[System.Serializable()]
			private class CharNumericP:PrimitiveFunction {
			public CharNumericP () {
				this.parameters = 1;
				this.opParameters = 0;
			}
			/// <summary>
			/// A non-character argument gives FALSE. Char.IsDigit accepts any Unicode decimal
			/// digit, so digits from other scripts also yield TRUE.
			/// </summary>
			public override Flowable apply (Compound args, Flowable exp) {
				if (args.getCar() is CharacterAtom)
					if (!Char.IsDigit(((CharacterAtom) args.getCar()).getChar()))
							return Globals.FALSE;
						else return Globals.TRUE;
				else return Globals.FALSE;
			}

			public override String ToString () {
				return "char-numeric?";
			}
		}

		/// <summary>
		/// charWhitespacePFunction function. 
		/// </summary>
		[System.Serializable()]
			private class CharWhitespaceP:PrimitiveFunction {
			public CharWhitespaceP () {
				this.parameters = 1;
				this.opParameters = 0;
			}
			/// <summary>
			/// Unlike the alphabetic and numeric predicates, a non-character argument throws.
			/// Char.IsWhiteSpace counts Unicode separators as well as space, tab and newline.
			/// </summary>
			public override Flowable apply (Compound args, Flowable exp) {
				if (!(args.getCar() is CharacterAtom))
					throw new InvalidParameterTypeException(exp, args.getCar());
				if (!Char.IsWhiteSpace(((CharacterAtom) args.getCar()).getChar()))
					return Globals.FALSE;
				else return Globals.TRUE;
			}

			public override String ToString () {
				return "char-whitespace?";
			}
		}

		/// <summary>
		/// charUpperCasePFunction function. 
		/// </summary>
		[System.Serializable()]
			private class CharUpperCaseP:PrimitiveFunction {
			public CharUpperCaseP () {
				this.parameters = 1;
				this.opParameters = 0;
			}
			/// <summary>
			/// Non-letters such as '1' are not uppercase, so they yield FALSE rather than an error.
			/// </summary>
			public override Flowable apply (Compound args, Flowable exp) {
				if (!(args.getCar() is CharacterAtom))
					throw new InvalidParameterTypeException(exp, args.getCar());
				if (!Char.IsUpper(((CharacterAtom) args.getCar()).getChar()))
					return Globals.FALSE;
				else return Globals.TRUE;
			}

			public override String ToString () {
				return "char-upper-case?";
			}
		}

		/// <summary>
		/// charLowerCasePFunction function. 
		/// </summary>
		[System.Serializable()]
			private class CharLowerCaseP:PrimitiveFunction {
			public CharLowerCaseP () {
				this.parameters = 1;
				this.opParameters = 0;
			}
			/// <summary>
			/// Lowercase is tested with Char.IsLower, so digits and punctuation yield FALSE.
			/// </summary>
			public override Flowable apply (Compound args, Flowable exp) {
				if (!(args.getCar() is CharacterAtom))
					throw new InvalidParameterTypeException(exp, args.getCar());
				if (!Char.IsLower(((CharacterAtom) args.getCar()).getChar()))
					return Globals.FALSE;
				else return Globals.TRUE;
			}

			public override String ToString () {
				return "char-lower-case?";
			}
		}

		/// <summary>
		/// charToInteger function. 
		/// </summary>
		[System.Serializable()]
			private class CharToInteger:PrimitiveFunction {
			public CharToInteger () {
				this.parameters = 1;
				this.opParameters = 0;
			}
			/// <summary>
			/// The number comes from the atom's own charInt method, which builds the returned
			/// value.
			/// </summary>
			public override Flowable apply (Compound args, Flowable exp) {
				if (!(args.getCar() is CharacterAtom))
					throw new InvalidParameterTypeException(exp, args.getCar());
				return ((CharacterAtom) args.getCar()).charInt();
			}

			public override String ToString () {
				return "char->integer";
			}
		}

		/// <summary>
		/// integerToChar function. 
		/// </summary>
		[System.Serializable()]
			private class IntegerToChar:PrimitiveFunction {
			public IntegerToChar () {
				this.parameters = 1;
				this.opParameters = 0;
			}
			/// <summary>
			/// The bounds 0 to 65535 match the range of a C# char, so the cast below never wraps.
			/// For example, 65 becomes 'A', while -1 or 65536 raises
			/// InvalidParameterValueException. Its arguments are value then expression, the reverse
			/// of the type exception's order.
			/// </summary>
			public override Flowable apply (Compound args, Flowable exp) {
				if (!(args.getCar() is IntegerAtom))
					throw new InvalidParameterTypeException(exp, args.getCar());
				if (((IntegerAtom) args.getCar()).getValue() < 0 ||
					((IntegerAtom) args.getCar()).getValue() > 65535)

					throw new InvalidParameterValueException(args.getCar(), exp);

				// The cast keeps the exact code value, so any number in range is accepted,
				// including values that are not assigned characters.
				return new CharacterAtom((char) ((IntegerAtom) args.getCar()).getValue());

			}

			public override String ToString () {
				return "integer->char";
			}
		}

		/// <summary>
		/// charUpcase function. 
		/// </summary>
		[System.Serializable()]
			private class CharUpcase:PrimitiveFunction {
			public CharUpcase () {
				this.parameters = 1;
				this.opParameters = 0;
			}
			/// <summary>
			/// Always returns a new CharacterAtom, even when the character has no uppercase form.
			/// Char.ToUpper leaves digits and punctuation unchanged and follows the current
			/// culture.
			/// </summary>
			public override Flowable apply (Compound args, Flowable exp) {
				if (!(args.getCar() is CharacterAtom))
					throw new InvalidParameterTypeException(exp, args.getCar());
				return new CharacterAtom(Char.ToUpper(((CharacterAtom) args.getCar()).getChar()));
			}

			public override String ToString () {
				return "char-upcase";
			}
		}

		/// <summary>
		/// charDowncase function. 
		/// </summary>
		[System.Serializable()]
			private class CharDowncase:PrimitiveFunction {
			public CharDowncase () {
				this.parameters = 1;
				this.opParameters = 0;
			}
			/// <summary>
			/// The result is a new atom built with Char.ToLower, the same culture-dependent folding
			/// the ci comparisons use. Characters with no lowercase form come back with the same
			/// value.
			/// </summary>
			public override Flowable apply (Compound args, Flowable exp) {
				if (!(args.getCar() is CharacterAtom))
					throw new InvalidParameterTypeException(exp, args.getCar());
				return new CharacterAtom(Char.ToLower(((CharacterAtom) args.getCar()).getChar()));
			}

			public override String ToString () {
				return "char-downcase";
			}
		}
  	}
}
