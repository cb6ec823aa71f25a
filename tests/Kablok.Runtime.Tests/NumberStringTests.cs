/*
 * Checks numeric, character, string, symbol and format primitives through REPL output lines and
 * error numbers. The cases include exact rationals, complex numbers, radix conversions and printed
 * character names.
 */
using System;
using Xunit;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;

namespace Zenletia.Kablok.Runtime.Tests
{
	public class NumberStringTests
	{
		[Fact]
		public void Numbers()
		{
			// 1 + 2/3 + 0.5 mixes exact and float values and prints as a float; round sends 2.5 to
			// the even 2, and floor 7/2 gives 3.
			Assert.Equal(new String[] { "2.1666666666666665", "#c(-5 10)", "#t", "#f", "2", "3", "4.0", "\"FF\"", "12" },
				Kablok.Repl("(+ 1 2/3 0.5) (* #c(1 2) #c(3 4)) (< 1 2 3) (> 1 2) (round 2.5) (floor 7/2) (sqrt 16) (number->string 255 16) (string->number \"1100\" 2)"));
			Assert.Contains("#3005", Kablok.Eval("(+ 1 \"a\")"));
		}

		[Fact]
		public void Characters()
		{
			Assert.Equal(new String[] { "#\\A", "65", "#t", "#\\b" },
				Kablok.Repl("(char-upcase #\\a) (char->integer #\\A) (char<? #\\a #\\b) (integer->char 98)"));
			Assert.Contains("#3005", Kablok.Eval("(char-upcase \"a\")"));
		}

		[Fact]
		public void Strings()
		{
			Assert.Equal(new String[] { "5", "\"el\"", "\"ABC\"", "#t", "\"abcd\"" },
				Kablok.Repl("(string-length \"hello\") (substring \"hello\" 1 3) (string-upcase \"abc\") (string=? \"a\" \"a\") (string-append \"ab\" \"cd\")"));
			Assert.Contains("#3320", Kablok.Eval("(string-ref \"abc\" 5)"));
		}

		[Fact]
		public void Symbols()
		{
			// symbol->string prints symbol names upper-cased.
			Assert.Equal(new String[] { "\"FOO\"", "bar", "#t" },
				Kablok.Repl("(symbol->string foo) (string->symbol \"bar\") (symbol? (gensym))"));
			Assert.Contains("#3005", Kablok.Eval("(symbol->string 5)"));
		}

		[Fact]
		public void Format()
		{
			// ~% ends the output with a newline, so the REPL's first line stops before the closing
			// quote.
			Assert.Equal("\"x and \\\"y\\\": 42", Kablok.Repl("(format nil \"~a and ~s: ~d~%\" \"x\" \"y\" 42)")[0]);
			Assert.Equal("\"2540BE400\"", Kablok.Eval("(format nil \"~16R\" 10000000000)"));
			// An unknown directive gives error 3150.
			Assert.Contains("#3150", Kablok.Eval("(format nil \"~q\" 1)"));
		}

		[Fact]
		public void NumberMends()
		{
			// (-) with no arguments gives 0, and number->string in radix 2 handles 4294967296,
			// which is 2 to the 32nd power.
			Assert.Equal(new String[] { "0", "-0.7853981633974483", "#c(0.0 -1.5707963267948966)", "1.0", "#t", "\"100000000000000000000000000000000\"", "10000000000", "1311768467463790321" },
				Kablok.Repl("(-) (angle #c(1 -1)) (log #c(0 -1)) (expt (make-rectangular 1 0) #c(0 1)) (integer? (expt 1/2 0)) (number->string 4294967296 2) (string->number \"10000000000\") #x123456789abcdef1"));
			Assert.StartsWith("#c(3.06", Kablok.Eval("(expt -1/4 1/2)"));
			Assert.EndsWith(" 2.0)", Kablok.Eval("(sqrt (make-rectangular -4 0))"));
			Assert.Equal("255", Kablok.Eval("(string->number \"FF\" 16)"));
			Assert.Equal(new String[] { "7", "255", "3.141592653589793", "-1.5707963267948966" },
				Kablok.Repl("(string->number \"+7\") (string->number \"+ff\" 16) (acos -1) (asin -1)"));
			Assert.Equal(new String[] { "#c(1.0986841134678098 -0.45508986056222733)", "#c(0.03324182700885636 0.027612020368331436)", "#c(0.007927894711475592 -0.042480480425149736)", "#c(0.03324182700885636 0.027612020368331436)" },
				Kablok.Repl("(expt #c(1 -1) 1/2) (expt -2 #c(0 1)) (expt -1/4 #c(0 1)) (expt -2.0 #c(0 1))"));
			Assert.Contains("#3440", Kablok.Eval("(string->number \"1/\")"));
			// setValue replaces the rational with 0.5, which prints back exactly as 1/2.
			RationalAtom quarter = new RationalAtom(1, 4);
			quarter.setValue(0.5);
			Assert.Equal("1/2", quarter.ToString());
		}

		[Fact]
		public void CharacterMends()
		{
			Assert.Equal("#\\u012c #\\u000c #\\u00a0 #\\SPACE",
				Kablok.Output("(write (integer->char 300)) (display \" \") (write (integer->char 12)) (display \" \") (write (integer->char 160)) (display \" \") (write #\\space)"));
			Assert.Equal("#\\u0001 #\\u0100", Kablok.Output("(write (integer->char 1)) (display \" \") (write (integer->char 256))"));
		}

		[Fact]
		public void FormatMends()
		{
			// ~~ gives a literal tilde, ~5,2f pads 3.14 to width 5, and ~f switches to exponent
			// form at 1e21.
			Assert.Equal(new String[] { "\"a~b\"", "\"123456789012345678\"", "\" 3.14\"", "\"1E+21\"" },
				Kablok.Repl("(format nil \"a~~b\") (format nil \"~d\" 123456789012345678) (format nil \"~5,2f\" 3.14159) (format nil \"~f\" 1e21)"));
			Assert.Contains("directive Q in", Kablok.Eval("(format nil \"~Q\" 1)"));
			Assert.Contains("The argument 5 cannot be used here", Kablok.Eval("(format nil 5)"));
			// ~5,0a pads 1 on the right to width 5 before the bar.
			Assert.Equal("\"1    |\"", Kablok.Eval("(format nil \"~5,0a|\" 1)"));
		}
	}
}
