using System;
namespace Zenletia.Kablok.Runtime.tokenizer
{
	/// <summary>
	/// The names the parser uses for the tags that KTokenizer emits (see Token).
	/// </summary>
	public class TokenConstants
	{
		public const int __EOF = Token.NONE;
		public const int SYMBOL = Token.SYMBOL;
		public const int NUMBER = Token.NUMBER;
		public const int FPNUMBER = Token.FPNUMBER;
		public const int RNUMBER = Token.RNUMBER;
		public const int STRING = Token.STRING;
		public const int COMMA = Token.COMMA;
		public const int LEFT_PARENTHESIS = Token.LEFT_PARENTHESIS;
		public const int RIGHT_PARENTHESIS = Token.RIGHT_PARENTHESIS;
		public const int LEFT_BRACKET = Token.LEFT_BRACKET;
		public const int RIGHT_BRACKET = Token.RIGHT_BRACKET;
		public const int QQUOTE_START_TAG = Token.QUOTE;
		public const int QQQUOTE_START_TAG = Token.BACKQUOTE;
		public const int QCOMMA = Token.CLOBBER_COMMA;
		public const int AT = Token.AT_SYMBOL;
		public const int LISTTERMINAL = Token.TERMINAL;
		public const int TRUE_CONSTANT_TAG = Token.TRUE_CONSTANT;
		public const int FALSE_CONSTANT_TAG = Token.FALSE_CONSTANT;
		public const int QLEFT_PARENTHESISVECTOR = Token.VECTOR_CONSTRUCTOR;
		public const int QCOMPLEX_START_TAG = Token.COMPLEX_CONSTRUCTOR;
		public const int QCHAR_CONSTANT = Token.CHARACTER;
		public const int QFEATURE_START_TAG = Token.CONDITIONAL_PLUS;
		public const int NFEATURE_START_TAG = Token.CONDITIONAL_MINUS;
		public const int QUASI_QUOTE = Token.FUNCTION;
		public const int START_TAG = Token.LINE_COMMENT;
		public const int COMPLEX_START_TAG = Token.BLOCK_COMMENT;
		public const int BACKSLASH = -1000;
	}
}
