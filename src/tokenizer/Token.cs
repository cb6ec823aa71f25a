/*
 * Token is a mutable record of one lexeme: a tag chosen from the constants, the text, integer
 * values (nvalue, plus nvalue2 as the denominator of a ratio) and a double value. print writes the
 * tag's name and the text to a writer, and Equals compares two tokens by tag and text. Text is
 * compared case-sensitively only for STRING tokens.
 */
using System;
namespace Zenletia.Kablok.Runtime.tokenizer
{
	
	/// <summary>
	/// Token structure.
	/// 
	/// </summary>
	public class Token
	{
		// Token type constants.
		public const int NONE = 0;
		/// <summary>
		/// Every tag is a distinct negative number and NONE is 0. The switch in print needs
		/// distinct values, since C# rejects duplicate case labels.
		/// </summary>
		public const int SYMBOL = - 1;
		public const int CHARACTER = - 3;
		public const int NUMBER = - 5;
		public const int LEFT_PARENTHESIS = - 7;
		public const int RIGHT_PARENTHESIS = - 9;
		public const int LEFT_BRACKET = - 11;
		public const int RIGHT_BRACKET = - 13;
		public const int QUOTE = - 15;
		public const int BACKQUOTE = - 17;
		public const int COMMA = - 19;
		public const int TERMINAL = - 21;
		public const int AT_SYMBOL = - 23;
		public const int CLOBBER_COMMA = - 29;
		public const int CONDITIONAL_PLUS = - 31;
		public const int CONDITIONAL_MINUS = - 33;
		public const int FALSE_CONSTANT = - 35;
		public const int TRUE_CONSTANT = - 37;
		public const int STRING = - 39;
        public const int FPNUMBER = -41;
        public const int RNUMBER = -42;

        public const int FUNCTION = -43;
        public const int LEFT_KEY = -45;
        public const int RIGHT_KEY = -47;
        public const int VECTOR_CONSTRUCTOR = -49;
        public const int COMPLEX_CONSTRUCTOR = -51;
        public const int LINE_COMMENT = -53;
        public const int BLOCK_COMMENT = -55;

        // Token values.
        public int tag;
		/// <summary>
		/// The lexeme text. KTokenizer lowercases symbol and number text, leaves it "" for #b, #o
		/// and #x numbers, and omits the quotes of strings.
		/// </summary>
		public String thevalue;
        /// <summary>
        /// nvalue holds a NUMBER's value or a RNUMBER's numerator, nvalue2 only a RNUMBER's
        /// denominator, and fpvalue a FPNUMBER's value. None of them is cleared when the tag
        /// changes.
        /// </summary>
        public long nvalue;
        public long nvalue2;
        public double fpvalue;
		
		public Token()
		{
			// A new token starts as NONE with empty text, the same state nextToken resets to.
			tag = NONE;
			thevalue = "";
		}
		
		/// <summary>Print the value and token type</summary>
		public virtual void print(System.IO.TextWriter output)
		{
			// A null writer makes printing a no-op, which is what lets KTokenizer.printToken run
			// with no output stream set.
			if (output == null)
				return ;
			
			switch (tag)
			{
				
				case NONE: 
					output.Write("NONE");
					break;
				
				case SYMBOL: 
					output.Write("SYMBOL");
					break;
				
				case CHARACTER: 
					output.Write("CHARACTER");
					break;
				
				case NUMBER: 
					output.Write("NUMBER");
					break;
				
				case LEFT_PARENTHESIS: 
					output.Write("LEFT_PARENTHESIS");
					break;
				
				case RIGHT_PARENTHESIS: 
					output.Write("RIGHT_PARENTHESIS");
					break;
				
				case LEFT_BRACKET: 
					output.Write("LEFT_BRACKET");
					break;
				
				case RIGHT_BRACKET: 
					output.Write("RIGHT_BRACKET");
					break;
				
				case QUOTE: 
					output.Write("QUOTE");
					break;
				
				case BACKQUOTE: 
					output.Write("BACKQUOTE");
					break;
				
				case COMMA: 
					output.Write("COMMA");
					break;
				
				case TERMINAL: 
					output.Write("TERMINAL");
					break;
				
				case AT_SYMBOL: 
					output.Write("AT_SYMBOL");
					break;
				
				case CLOBBER_COMMA: 
					output.Write("CLOBBER_COMMA");
					break;
				
				case CONDITIONAL_PLUS: 
					output.Write("CONDITIONAL_PLUS");
					break;

				case CONDITIONAL_MINUS: 
					output.Write("CONDITIONAL_MINUS");
					break;

				case TRUE_CONSTANT: 
					output.Write("TRUE_CONSTANT");
					break;
				
				case FALSE_CONSTANT: 
					output.Write("FALSE_CONSTANT");
					break;
				
				case STRING: 
					output.Write("STRING");
					break;
				
				case FPNUMBER: 
					output.Write("FPNUMBER");
					break;

				case RNUMBER: 
					output.Write("RNUMBER");
					break;

                case FUNCTION : 
                    output.Write("FUNCION");
                    break;

                case LEFT_KEY: 
                    output.Write("LEFT_KEY");
                    break;
                case RIGHT_KEY:
                    output.Write("RIGHT_KEY");
                    break;
                case VECTOR_CONSTRUCTOR:
                    output.Write("VECTOR_CONSTRUCTOR");
                    break;
                case COMPLEX_CONSTRUCTOR:
                    output.Write("COMPLEX_CONSTRUCTOR");
                    break;
                case LINE_COMMENT:
                    output.Write("LINE_COMMENT");
                    break;
                case BLOCK_COMMENT:
                    output.Write("BLOCK_COMMENT");
                    break;
			}
			// Every line ends with " = " and the text, e.g. "LEFT_PARENTHESIS = (". A tag not
			// listed above prints only this part.
			output.Write(" = " + thevalue + "\n");
		}
		/// <summary>
		/// This overload takes a Token, so it is chosen only when the argument's static type is
		/// Token; calls through object still use Object.Equals. A null argument throws when its tag
		/// is read.
		/// </summary>
		public virtual bool Equals(Token t)
		{
			// There are two type of comparisons:
			//  - normal
			//  - case insensitive

            if (this.tag != t.tag)
                return false;
            // STRING text must match exactly, while any other kind is compared after ToUpper, so
            // the symbols "abc" and "ABC" are equal but the strings "abc" and "ABC" are not.
            if (this.tag == STRING)
                return t.thevalue.Equals(this.thevalue);
            else
                return t.thevalue.ToUpper().Equals(this.thevalue.ToUpper());
		}
	} // Token
}
