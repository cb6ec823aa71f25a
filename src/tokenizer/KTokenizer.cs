/*
 * Turns characters from a text reader into tokens, one per nextToken call. nextToken skips
 * whitespace and dispatches on the first character: single punctuation characters become tokens at
 * once, ';' starts a line comment, '"' goes to readString, '#' goes to identifyMacro (character
 * literals, radix numbers, constants, vector and complex markers, block comments), and other
 * constituent characters go to identifyToken, which decides between integer, ratio, floating-point
 * number and symbol. One Token object is overwritten on every call, and the helpers write straight
 * into it, using the reader's unread to give back the single character that ended a token. Errors
 * are raised as exceptions carrying the reader and the file name.
 */
using System;
using System.IO;
using System.Text;
using Zenletia.Kablok.Runtime.io;
using Zenletia.Kablok.Runtime.utils;
using Zenletia.Kablok.Runtime.exceptions;
namespace Zenletia.Kablok.Runtime.tokenizer
{
	/// <summary> 
	/// Tokenizer that reads a sequence of Tokens from an object that 
	/// implements the Stream interface.
	/// </summary>
	public class KTokenizer:FileTokenizerInterface
	{
        /// <summary>
        /// identifyToken compares characters with this literal '.', and number text is parsed with
        /// InvariantCulture, which also uses '.', so the result does not depend on the machine's
        /// culture.
        /// </summary>
        private char DECIMAL_SEPARATOR = '.';
		/// <summary>
		/// The same instance is returned by every nextToken call and overwritten by the next one,
		/// so callers must copy what they need first. nextToken resets only tag and thevalue, so
		/// nvalue, nvalue2 and fpvalue keep older values unless the new token sets them.
		/// </summary>
		public Token token = new Token();

		// Reader and output stream.
		private PushbackPositionReader theReader;
		/// <summary>
		/// Stays null unless a setOutputStream overload is called; printToken then writes nothing
		/// and close skips it.
		/// </summary>
		private System.IO.TextWriter outStream = null;
		/// <summary>
		/// Holds the line number seen when a token was last printed; printToken compares it with
		/// the reader's line to separate source lines in the output.
		/// </summary>
		private int last_line = 0;
		// Lexeme constants.
		private const string EMPTY = "";
		private const string QUOTE = "'";
		private const string BACKQUOTE = "`";
		private const string AT = "@";
		private const string TERMINAL = "_";
		private const string COMMA_AT = ",@";
		private const string COMMA = ",";
		private const string LEFT_PARENTHESIS = "(";
		private const string RIGHT_PARENTHESIS = ")";
		private const string LEFT_BRACKET = "[";
		private const string RIGHT_BRACKET = "]";
        private const string LEFT_KEY = "{";
        private const string RIGHT_KEY = "}";
		private const string FALSE = "f";
		private const string TRUE = "t";
		private const string PLUS = "+";
		private const string MINUS = "-";
		private const string SPACE = " ";
		private const string TAB = "\t";
		private const string NEWLINE = "\n";
		private const string LINEFEED = "\r";
		private const string VECTOR_CONSTRUCTOR = "1a";
		private const string COMPLEX_CONSTRUCTOR = "c";
		/// <summary>
		/// Characters nextToken skips between tokens; isConstituent rejects them, so they also end
		/// a token.
		/// </summary>
		private const string whitespace = "\t \r\n";

        public static void info()
        {
        }

		/// <summary>Constructor that set the input stream to be tokenize.</summary>
		public KTokenizer(System.IO.Stream input)

		{
		}

        public KTokenizer(System.IO.TextReader input)
        {
            // The file name is only known for a NamedBufferedReader; otherwise it stays null and
            // exceptions receive null.
            if (input is NamedBufferedReader)
            {
                fileName = ((NamedBufferedReader)input).getName();
            }
            else
            {
                fileName = null;
            }
            theReader = new PushbackPositionReader(input);
        }

		public virtual void setReader(System.IO.TextReader input)
		{
			// Only the reader is replaced: fileName keeps the value from construction, and a
			// character pushed back into the old reader is not carried over.
			theReader = new PushbackPositionReader(input);
		}
		
		/// <summary> 
		/// Constructor that set the output stream that <code>printToken</code> use for printing tokens
		/// </summary>
		public virtual void  setOutputStream(System.IO.Stream output)
		{
			// The encoding is the current culture's ANSI code page, so the bytes written depend on
			// the machine's settings.
			outStream = new StreamWriter(output, System.Text.Encoding.GetEncoding(System.Globalization.CultureInfo.CurrentCulture.TextInfo.ANSICodePage));
		}
		
		/// <summary> 
		/// Constructor that set the output stream that <code>printToken</code> use for printing tokens
		/// </summary>
		public virtual void  setOutputStream(System.IO.TextWriter output)
		{
			outStream = output;
		}
		
		/// <summary>
		/// Returns true if c is in the string
		/// </summary>
		private bool findChar(int ch, string s)
		{
			// A -1 from end of input becomes U+FFFF, which is in none of the strings passed here,
			// so it gives false.
			return s.IndexOf((char) ch) != - 1;
		}

        /// <summary>
        /// Returns true if c is constituent in a kablok variable
        /// </summary>
        private bool isConstituent(int ch)
        {
            // The accepted set includes ',', '@', '#', '{', '}', '\\', '_' and '.', so inside a
            // token "a,b" or "x#y" stays one symbol. Parentheses, brackets, quotes, ';', '|' and
            // whitespace end a token. Char.IsLetter also admits non-ASCII letters, while -1 from
            // end of input fails every test.
            if (ch >= 48 && ch <= 57)//0-9 
                return true;
            if (ch >= 65 && ch <= 90)//A-Z
                return true;
            if (ch >= 97 && ch <= 122)//a-z
                return true;
               
            if (ch == 126 || //~
                ch == 33 || //!
                ch == 36 || //$
                ch == 37 || //%
                ch == 38 || //&
                ch == 42 || //*                
                ch == 64 || //@
                ch == 45 || //-
                ch == 46 || //.
                ch == 44 || //,
                ch == 43 || //+
                ch == 47 || // slash
                ch == 58 || //:
                ch == 60 || //<
                ch == 61 || //=
                ch == 62 || //>
                ch == 63 || //?                
                ch == 94 || //^
                ch == 35 || //#
                ch == 92 || // backslash
                ch == 95 || //_ for writing long variable names
                ch == 123 || //{
                ch == 125) // }
            {
                return true;
            }
            else if (Char.IsLetter((char)ch))
            {
                return true;
            }
            return false;
        }

        /// <summary> 
        /// Read the next token of the input and return it as a Token structure.
        /// The field <code>token</code> contains information about the read token it can be one of:
        /// Token.SYMBOL , Token.CHARACTER , Token.NUMBER , Token.LEFT_PARENTHESIS , Token.RIGHT_PARENTHESIS ,
        /// Token.LEFT_BRACKET , Token.RIGHT_BRACKET , Token.QUOTE , Token.BACKQUOTE , Token.COMMA , Token.TERMINAL
        /// Token.AT_SYMBOL , Token.CLOBBER_COMMA , Token.CONDITIONAL_PLUS , Token.CONDITIONAL_MINUS 
        /// </summary>
        public virtual Token nextToken()
        {
            // Only tag and thevalue are reset; the numeric fields keep their old contents.
            token.tag = Token.NONE;
            token.thevalue = EMPTY;
                
            bool finished = false;
            // The loop ends when a branch sets finished or at end of input. If only whitespace
            // remains, the token comes back with tag NONE and value "", which is how callers see
            // that input is exhausted.
            int the_char = theReader.read();
            int a;
            while (the_char != -1 && !finished)
            {
                char c = (char)the_char;
                switch (c)
                {

                    case '#':
                        //Process macro char
                        finished = identifyMacro();
                        break;
                    case '\'':
                        token.tag = Token.QUOTE;
                        token.thevalue = QUOTE;
                        finished = true;
                        break;
                    case '`':
                        token.tag = Token.BACKQUOTE;
                        token.thevalue = BACKQUOTE;
                        finished = true;
                        break;
                    // At the start of a token, '@' and '_' are tokens of their own: "_foo" yields
                    // TERMINAL and then the symbol "foo". "a_b" stays one symbol because
                    // identifyToken consumes '_' as a constituent.
                    case '@':
                        if (token.thevalue.Equals(EMPTY))
                        {
                            token.tag = Token.AT_SYMBOL;
                            token.thevalue = AT;
                            finished = true;
                        }
                        break;
                    case '_':
                        if (token.thevalue.Equals(EMPTY))
                        {
                            token.tag = Token.TERMINAL;
                            token.thevalue = TERMINAL;
                            finished = true;
                        }
                        break;
                    case ',':
                        // One character of lookahead: ",@" gives CLOBBER_COMMA, and any other
                        // character is pushed back for the next call. A comma as the last
                        // character of input raises UnexpectedEOFException.
                        a = theReader.read();
                        switch (a)
                        {
                            case -1:
                                throw new UnexpectedEOFException(theReader, this.fileName);
                            case '@':
                                token.tag = Token.CLOBBER_COMMA;
                                token.thevalue = COMMA_AT;
                                finished = true;
                                break;
                            default:
                                theReader.unread(a);
                                token.tag = Token.COMMA;
                                token.thevalue = COMMA;
                                finished = true;
                                break;
                        }
                        
                        break;
                    case ';':
                        if (token.thevalue.Equals(EMPTY))
                        {
                                // The comment is returned as a LINE_COMMENT token rather than
                                // skipped, so callers that ignore comments must drop it. Its value
                                // includes the ';' but not the line break, which is consumed: ";
                                // hi\n" gives "; hi".
                                StringBuilder sb = new StringBuilder(10);
                                sb.Append(';');
                                a = theReader.read();
                                while (a != -1 && a != '\r' && a != '\n')
                                {
                                    sb.Append((char)a);
                                    a = theReader.read();
                                    
                                }
                                token.tag = Token.LINE_COMMENT;
                                token.thevalue = sb.ToString();
                                

                        }
                        else
                            theReader.unread(the_char);
                        finished = true;
                        break;
                    case '(':
                        token.tag = Token.LEFT_PARENTHESIS;
                        token.thevalue = LEFT_PARENTHESIS;
                        finished = true;
                        break;
                    case ')':
                        token.tag = Token.RIGHT_PARENTHESIS;
                        token.thevalue = RIGHT_PARENTHESIS;
                        finished = true;
                        break;
                    case '[':
                        token.tag = Token.LEFT_BRACKET;
                        token.thevalue = LEFT_BRACKET;
                        finished = true;
                        break;
						
                    case ']':
                        token.tag = Token.RIGHT_BRACKET;
                        token.thevalue = RIGHT_BRACKET;
                        finished = true;
                        break;

                    case '"':
                        token.tag = Token.STRING;
                        // readString consumes through the closing quote and always returns true
                        // unless it throws.
                        finished = readString();
                        break;

                    default:
                        // Whitespace before a token leaves finished false, so the loop reads on.
                        if (findChar(c, whitespace))
                        {
                            if (!token.thevalue.Equals(EMPTY))
                                finished = true;
                        }
                        else if (isConstituent(c))
                        {
                            // identifyToken returns false only when input ended right after the
                            // token. finished then stays false, the loop reads -1 and stops, and
                            // the token already filled in is returned.
                            finished = identifyToken(c);
                        }
                        else
                        {
                            // NUL characters are skipped silently; any other character outside
                            // these cases, such as '|', raises IllegalCharException.
                            if (the_char != 0)
                            {
                                throw new IllegalCharException(c, theReader, this.fileName);
                            }
                        }
                        break;
                }
                if (!finished)
                {
                    the_char = theReader.read();
                }
            }
            return token;
        }
		
		/// <summary>
		/// Read an input token that could be a number a symbol , etc.
		/// </summary>
		private bool identifyToken(char firstChar)
		{
			// isInteger holds while only digits, a leading sign and exponent marks have been seen.
			// isSymbol without isInteger means the text is headed for double parsing. isFloat
			// means the text can only end as a SYMBOL or an a/b ratio. continueRead becomes false
			// only at end of input.
			bool continueRead = true;
			bool isInteger = false;
			bool isFloat = false;
			bool signFlag = false;
			bool isSymbol = false;
			bool expflag = false;
			System.Text.StringBuilder values = new System.Text.StringBuilder(token.thevalue);
			
			// Assume token is an integer.
			isInteger = true;
			// All token constituent are symbol.
			isSymbol = true;
			
			// Characters are lowercased as they are read, so the token text is lowercase: "ABC"
			// gives "abc" and "1E5" gives "1e5".
			int the_char = System.Char.ToLower(firstChar);
			bool endRead = false;
			do 
			{
				if (isInteger)
				{
					// Examples: "123" stays integer. "-5" is accepted because the sign comes
					// first. In "1e5" the 'e' sets expflag, and a second 'e' sends the text to
					// isFloat. A letter such as 'a' sets isFloat at once.
					if (!System.Char.IsDigit((char) the_char))
					{
						if (the_char == 'e')
						{
							if (expflag)
							{
								isInteger = false;
                                isSymbol = false;
								isFloat = true;
							}
						}
						
						if (the_char != 'e')
						{
							if (the_char == '+' || the_char == '-')
							{
								if (!signFlag && values.Length == 0)
								{
									signFlag = true;
								}
								else
								{
									// A sign that is not first is allowed only right after 'e':
									// "1e-5" stays numeric, while "1-2" becomes a symbol.
									if (values[values.Length - 1] != 'e')
									{
										isInteger = false;
										isSymbol = false;
										isFloat = true;
									}
								}
							}
							else
							{
								// A '.' moves the text from integer to the double path: "1.5"
								// continues under isSymbol. After an exponent, as in "1e5.",
								// isFloat is set as well, and since isFloat is tested first below,
								// that text ends as a SYMBOL.
								if (the_char != DECIMAL_SEPARATOR)
								{
									isInteger = false;
									isSymbol = false;
									isFloat = true;
								}
								else
								{
									if (expflag)
									{
										isFloat = true;
                                        isInteger = false;
                                        isSymbol = false;
									}
									
									isInteger = false;
									isSymbol = true;
								}
							}
						}
						else
						{
							expflag = true;
						}
					}
				}
				else if (isSymbol)
				{
					// On the double path, digits, a single 'e' and a sign right after that 'e'
					// keep the text numeric: "1.5e3" stays, while "1.5x" becomes a symbol.
					if (!System.Char.IsDigit((char) the_char))
					{
						if (values[values.Length - 1] == 'e' && (the_char == '+' || the_char == '-'))
						{
						}
						else if (the_char == 'e' && !expflag)
						{
							expflag = true;
						}
						else
						{
							isSymbol = false;
							isFloat = true;
						}
					}
				}
				
				values.Append((char) the_char);
				the_char = theReader.read();
				if (the_char != -1)
				{
					the_char = System.Char.ToLower((char) the_char);
				}
				
				// Reading stops at the first non-constituent unless the last character taken was a
				// backslash. The backslash keeps the next character whatever it is, and it stays
				// in the value: `a\(b` is one token "a\(b".
				if (!isConstituent(the_char) && values[values.Length - 1] != '\\')
				{
					endRead = true;
				}
			}
            while (!endRead);
			
			if (the_char == - 1)
			{
				continueRead = false;
			}
			else
			{
				// The stopping character is pushed back so the next call sees it: in "abc)" the
				// ')' becomes the next token.
				theReader.unread(the_char);
			}
			token.thevalue = values.ToString();
			
			if (isInteger)
			{
				if (expflag)
				{
					// Integer-shaped text containing 'e': if it starts with 'e' ("e", "e5") it
					// becomes a symbol; otherwise ("1e5") it goes to double parsing.
					if (token.thevalue[0] == 'e' || token.thevalue[0] == 'E')
					{
                        isInteger = false;
						isFloat = true;
						isSymbol = false;
					}
					else
					{
                        isInteger = false;
                        isFloat = false;
                        isSymbol = true;
					}
				}
			}
			
			if (isInteger || isSymbol)
			{
				// Text ending in 'e', '+' or '-' is a symbol, so "-", "+", "1e" and "1e-" are all
				// SYMBOL tokens.
				if (token.thevalue[token.thevalue.Length - 1] == 'e' || token.thevalue[token.thevalue.Length - 1] == '-' || token.thevalue[token.thevalue.Length - 1] == '+')
				{
					isInteger = false;
					isSymbol = false;
					isFloat = true;
				}
				
				if (token.thevalue.Length == 1)
				{
					// A lone "." is rejected here with InvalidTokenException.
					if (token.thevalue[0] == DECIMAL_SEPARATOR)
					{
						throw new InvalidTokenException(token.thevalue, theReader, this.fileName);
					}
				}
			}
			
			if (token.thevalue.Length >= 3)
			{
				if (isSymbol)
				{
					// "+.e5", "-.e3" and ".e7" are replaced by "0.0" and then parse as FPNUMBER
					// 0.0.
					if (token.thevalue.StartsWith("+.e") || token.thevalue.StartsWith("-.e") || token.thevalue.StartsWith(".e"))
					{
						token.thevalue = "0.0";
					}
				}
			}
			
			if (isFloat)
			{
				int index = token.thevalue.IndexOf('/');
				// A ratio needs exactly one '/', digits on both sides, and only digits elsewhere
				// apart from an optional sign at the start and right after the '/'. "1/2" gives
				// RNUMBER with nvalue 1 and nvalue2 2, and "-3/4" gives -3 and 4. "a/2" and
				// "1/2/3" stay symbols, and thevalue keeps the text, e.g. "1/2".
				if (index > 0 && //not at position 0
					index < (token.thevalue.Length - 1) && //not last position
					index == token.thevalue.LastIndexOf('/') && //no other '/'
					Char.IsDigit(token.thevalue[index - 1]) && Char.IsDigit(token.thevalue[token.thevalue.Length - 1]) && //digits on both sides
					this.allDigitsButOne(token.thevalue, index)) 
				{
					token.tag = Token.RNUMBER;

                    // Each side is parsed as a double and then truncated to long.
                    token.nvalue = (long)double.Parse(token.thevalue.Substring(0, index), System.Globalization.CultureInfo.InvariantCulture);
                    token.nvalue2 = (long)double.Parse(token.thevalue.Substring(index + 1), System.Globalization.CultureInfo.InvariantCulture);
				}
				else
				{
					token.tag = Token.SYMBOL;
				}
			}
			else if (isInteger)
			{
				token.tag = Token.NUMBER;
                try{
                // Text that does not fit a long, such as a 20-digit number, raises
                // IncorrectNumericFormatException.
                token.nvalue = long.Parse(token.thevalue, System.Globalization.CultureInfo.InvariantCulture);
                } catch (System.OverflowException)
                {
                    throw new IncorrectNumericFormatException(token.thevalue, theReader, this.fileName);
                }
			}
            else if (token.thevalue.EndsWith("."))
            {
                // Text ending in '.', such as "12.", is an integer: parsed as a double and
                // truncated, giving NUMBER 12.
                token.tag = Token.NUMBER;
                token.nvalue = (long)double.Parse(token.thevalue, System.Globalization.CultureInfo.InvariantCulture);
            }
			else 
			{
				// The remaining numeric texts are doubles: "1.5" gives 1.5, "1e5" gives 100000.0
				// and ".5" gives 0.5.
				token.tag = Token.FPNUMBER;    
                try{
			    token.fpvalue = double.Parse(token.thevalue, System.Globalization.CultureInfo.InvariantCulture);
                } catch (System.OverflowException)
                {
                    // If parsing reports overflow, the value becomes positive infinity instead of
                    // an error.
                    token.fpvalue = Double.PositiveInfinity;
                }
			}
			
			return continueRead;
		}

        /// <summary>
        /// Checks that every character on both sides of the '/' at pos is a digit, allowing one
        /// sign at the start and one right after the '/': "-3/+4" passes, "1x/2" fails. It reads
        /// theString[pos + 1], so the caller must ensure the '/' is not last.
        /// </summary>
        private bool allDigitsButOne(String theString, int pos)
        {
            int length;
            if (theString[0] == '+' || theString[0] == '-')
            {
                for (int i = 1; i < pos; i++)
                {
                    if (!Char.IsDigit(theString[i]))
                        return false;
                }
            }
            else
            {
                for (int i = 0; i < pos; i++)
                {
                    if (!Char.IsDigit(theString[i]))
                        return false;
                }
            }

            length = theString.Length;
            if (theString[pos + 1] == '+' || theString[pos + 1] == '-')
            {
                for (int i = pos + 2; i < length; i++)
                {
                    if (!Char.IsDigit(theString[i]))
                        return false;
                }
            }
            else
            {
                for (int i = pos + 1; i < length; i++)
                {
                    if (!Char.IsDigit(theString[i]))
                        return false;
                }
            }
            return true;
        }
		
		/// <summary>Reads a string</summary>
		private bool readString()
		{
			System.Text.StringBuilder values = new System.Text.StringBuilder();
			token.tag = Token.STRING;
			
			// nextToken has already consumed the opening quote. Characters are collected up to the
			// closing quote, and neither quote is included in the value.
			int the_char = theReader.read();
			while (the_char != '"' && the_char != -1)
			{
				// After a backslash, 'u' or 'U' starts a four-character hex code. Any other
				// character is appended literally: `\"` gives a quote, `\\` a backslash, and `\n`
				// the letter n.
				if (the_char == '\\')
				{
					the_char = theReader.read();
					if (the_char == 'u' || the_char == 'U')
					{
						//we have a unicode char
						StringBuilder unicode_value = new StringBuilder();
						for (int i = 0; i < 4; i++)
						{
							the_char = theReader.read();
							// The four characters need only be letters or digits, or
							// IllegalCharException is raised. Non-hex letters get past this check
							// and are left to NumericUtils.parseInt.
							if (Char.IsLetter((char) the_char) || Char.IsDigit((char) the_char))
								unicode_value.Append((char) the_char);
							else
								throw new IllegalCharException((char) the_char, theReader, this.fileName);
						}
						try
						{
							the_char = NumericUtils.parseInt(unicode_value.ToString(), 16);
						}
						catch (NumericException)
						{
							throw new IncorrectNumericFormatException(unicode_value.ToString(), theReader, this.fileName);
						}
					}
				}
				values.Append((char) the_char);
				the_char = theReader.read();
			}
            
			// End of input before the closing quote raises UnexpectedEOFException.
			if (the_char != '"')
			{
				throw new UnexpectedEOFException(theReader, this.fileName);
			}
			token.thevalue = values.ToString();
			return true;
		}

        /// <summary>
        /// Called after '#'. It reads one character and uppercases it, so "#x" and "#X" behave the
        /// same, then fills the token for that form. It returns true or throws.
        /// </summary>
        private bool identifyMacro()
        {
            int temp = theReader.read();
            temp = System.Char.ToUpper((char)temp);
     
            switch (temp)
            {
                case '\\':
                    identifyMacroChar();
                    break;
                case 'B':
                     // For #b, #o and #x only nvalue and tag are set, so thevalue stays "". For
                     // example, "#b101" is parsed in base 2.
                     token.nvalue = readMacroNumber(2,"#B");
                     token.tag = Token.NUMBER;
                     break;
                case 'O':
                    token.nvalue = readMacroNumber(8,"#O");
                    token.tag = Token.NUMBER;
                    break;
                case 'X':
                    token.nvalue = readMacroNumber(16,"#X");
                    token.tag = Token.NUMBER;
                    break;
                case 'F':
                    token.tag = Token.FALSE_CONSTANT;
                    token.thevalue = FALSE;
                    break;
                case 'T':
                    token.tag = Token.TRUE_CONSTANT;
                    token.thevalue = TRUE;
                    break;
                case '+':
                    // "#+" and "#-" produce only a marker token; the expression after them is read
                    // by later calls.
                    token.tag = Token.CONDITIONAL_PLUS;
                    token.thevalue = PLUS;
                    break;
                case '-':
                    token.tag = Token.CONDITIONAL_MINUS;
                    token.thevalue = MINUS;
                    break;
                case '\'':
                    // "#'" gives a FUNCTION token whose value is "'".
                    token.tag = Token.FUNCTION;
                    token.thevalue = QUOTE;
                    break;
                case '1':
                    // This character is not uppercased, which is why both 'a' and 'A' are listed.
                    temp = theReader.read();
                   switch (temp)
                    {
                       case 'a':
                       case 'A':
                            token.tag = Token.VECTOR_CONSTRUCTOR;
                            token.thevalue = "#1A";
                            break;
                       default:
                           throw new InvalidMacroCharException(temp, theReader, this.fileName);
                      
                   }
                   break;
				case '(':
					// The '(' is pushed back, so "#(1 2)" yields VECTOR_CONSTRUCTOR with value
					// "#1A", the same as "#1A", followed by LEFT_PARENTHESIS.
					theReader.unread('(');
					token.tag = Token.VECTOR_CONSTRUCTOR;
					token.thevalue = "#1A";
					break;
                case 'C':
                    token.tag = Token.COMPLEX_CONSTRUCTOR;
                    token.thevalue = "#C";
                    break;
                case '|':
                    token.tag = Token.BLOCK_COMMENT;
                    readBlockComment();
                    return true;
                default:
                    // Any other character after '#', including end of input, resets the tag to
                    // NONE before the exception.
                    token.tag = Token.NONE;
                    throw new InvalidMacroCharException(temp,theReader, this.fileName);
            }
            return true;
        }

        /// <summary>
        /// Identifies a constant char.
        /// </summary>
        private bool identifyMacroChar()
        {
            StringBuilder values = new StringBuilder(8);
            // The first character after "#\" is taken unconditionally, so "#\(" and "#\ " give '('
            // and a space. Further constituents are then appended, so "#\space" reads "space", and
            // the character that stops the read is pushed back.
            int temp = theReader.read();
            values.Append((char)temp);
            temp = theReader.read();
            while (isConstituent(temp))
            {
                values.Append((char)temp);
                temp = theReader.read();
            }
            if (temp != -1)
                theReader.unread(temp);

            string realValue = values.ToString();
            // A single character is returned as written, keeping its case ("#\A" gives "A").
            // Longer text is matched case-insensitively against the names below.
            if (realValue.Length != 1)
            {
                string lowerValue = realValue.ToLower();
                if (lowerValue.Equals("space"))
                {
                    token.thevalue = SPACE;
                    token.tag = Token.CHARACTER;

                }
                else if (lowerValue.Equals("tab"))
                {
                    token.thevalue = TAB;
                    token.tag = Token.CHARACTER;

                }
                else if (lowerValue.Equals("newline"))
                {
                    token.thevalue = NEWLINE;
                    token.tag = Token.CHARACTER;

                }
                else if (lowerValue.Equals("linefeed"))
                {
                    token.thevalue = LINEFEED;
                    token.tag = Token.CHARACTER;

                }
                else if (lowerValue.StartsWith("u"))
                {
                    if (lowerValue.Length != 5)
                    {
                        throw new InvalidUnicodeStringException(lowerValue, theReader, this.fileName);
                    }

                    try
                    {
                        StringBuilder unicode_value = new StringBuilder();
                        unicode_value.Append((char)NumericUtils.parseInt(lowerValue.Substring(1), 16));
                        token.thevalue = unicode_value.ToString();
                        token.tag = Token.CHARACTER;
                    }
                    catch (NumericException)
                    {
                        throw new IncorrectNumericFormatException(lowerValue.Substring(1), theReader, this.fileName);
                    }


                }
                else
                {
                    // Any other multi-character text, such as "#\abc", raises
                    // InvalidMacroCharException.
                    throw new InvalidMacroCharException(lowerValue, theReader, this.fileName);
                }
            }
            else
            {
                token.thevalue = realValue;
                token.tag = Token.CHARACTER;
            }
            return true;

        }

        /// <summary>
        /// Collects a #| ... |# comment, both delimiters included, into thevalue: "#| a |#" gives
        /// "#| a |#". An inner "#|" has no effect, so the first "|#" ends the comment. End of input
        /// before the closing pair raises UnexpectedEOFException.
        /// </summary>
        private void readBlockComment()
        {
            bool finished = false;
            int temp;
            StringBuilder values = new StringBuilder(10);
            values.Append("#|");
            while (!finished)
            {
                temp = theReader.read();
                if (temp == '|')
                {
                    values.Append((char)temp);
                    temp = theReader.read();
                    if (temp == '#')
                    {
                        finished = true;
                    }
                    else if (temp == '|')
                    {
                        // In "||#" the second '|' is pushed back so it can begin the closing pair.
                        theReader.unread(temp);
                        continue;
                    }
                    else if (temp == -1)
                    {
                        throw new UnexpectedEOFException(theReader, this.fileName);
                    }
                }
                else if (temp == -1)
                {
                    throw new UnexpectedEOFException(theReader, this.fileName);
                }
                // This append also adds the '#' that completes "|#", and any other character that
                // followed a '|'.
                values.Append((char)temp);
            }
            token.thevalue = values.ToString();
        }

        /// <summary>
        /// Reads a number in the specified base
        /// </summary>
        /// <param name="radix">The base to use</param>
        /// <param name="read">The chars read so far.</param>
        /// <returns>The read number as a long</returns>
        private long readMacroNumber(int radix, String read)
        {
            StringBuilder values = new StringBuilder();
            long number= 0;
            int newChar = theReader.read();
            // All constituents are collected, not just digits valid for the radix, so "#x1g"
            // passes "1g" whole to NumericUtils.parseLong instead of stopping at 'g'.
            while (isConstituent(newChar))
            {
                values.Append((char)newChar);
                newChar = theReader.read();
            }
            theReader.unread(newChar);
            try
            {
                number = NumericUtils.parseLong(values.ToString(), radix);

            }
            catch (NumericException)
            {
                // The error text is the prefix plus the digits as written, e.g. "#Xzz".
                throw new IncorrectNumericFormatException(read + values.ToString(), theReader, this.fileName);
            }
            return number;
        }
		
		
		public string getFileName()
		{
			// Null unless the reader given to the constructor was a NamedBufferedReader.
			return this.fileName;
		}
		
		public virtual Zenletia.Kablok.Runtime.utils.LocationInfo getLocationInfo()
		{
			// Reports the reader's column, line and offset as of this call.
			return new LocationInfo(theReader.getColumnNumber(), theReader.getLineNumber(), theReader.getOffset());
		}
		
		public object getReader()
		{
			return theReader;
		}
		
		/// <summary>
		/// Close the outStream and the reader
		/// This implementation <EM>closes</EM> the output stream you may 
		/// need to override this method.
		/// </summary> 
		public virtual void  close()
		{
			// Only the output writer is closed; theReader is left open.
			if (outStream != null)
				outStream.Close();
		}
		

		/// <summary>
		/// Print the value of token
		/// </summary> 
		public virtual void  printToken()
		{
			// An empty NONE token, such as the one returned at end of input, is never printed.
			if (token.tag == Token.NONE)
			{
				return ;
			}
			// When the reader has moved to a later line, a line holding one space is written
			// first, separating tokens from different source lines. last_line is updated even when
			// there is no output writer.
			if (last_line < theReader.getLineNumber())
			{
				if (outStream != null)
					outStream.WriteLine(' ');
				last_line = theReader.getLineNumber();
			}
			// Token.print returns at once when outStream is null.
			token.print(outStream);
		}
        /// <summary>
        /// Passed to every exception this class raises and returned by getFileName.
        /// </summary>
        private string fileName;
    }
}
