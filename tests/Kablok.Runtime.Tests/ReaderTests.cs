/*
 * Checks the reader through the REPL. Each top-level form produces one printed line, so each
 * expected array lines up with the forms. add-feature controls which #+ and #- forms are kept, and
 * malformed input prints an error line in place of a result.
 */
using System;
using Xunit;

namespace Zenletia.Kablok.Runtime.Tests
{
	public class ReaderTests
	{
		[Fact]
		public void ReadsEveryKindOfToken()
		{
			Assert.Equal(new String[] { "'x", "[list 'a 3 4 5]", "[list 1 2 3 4]", "(a b)", "#t", "#f", "#1A(1 2)", "#c(1 2)", "#\\a", "\"a\\\"b\"", "foo", "9", "10", "(^the b a)", "[list 1 2]", "end" },
				Kablok.Repl("'x `(a ,(+ 1 2) ,@(list 4 5)) (list 1 @(segment 2 3) 4) [a b] #t #f #(1 2) #c(1 2) #\\a \"a\\\"b\" (add-feature foo)\n#+foo 9 #-foo 8 ; a comment\n#+(and foo (not bar)) 10 #| block |# a.b (list 1 _ 2) end"));
			// A stray closing paren gives #2030, and an unterminated string gives #1030.
			Assert.Contains("#2030", Kablok.Repl(")")[0]);
			Assert.Contains("#1030", Kablok.Repl("\"open")[0]);
		}

		[Fact]
		public void Mends()
		{
			Assert.Equal(new String[] { "foo", "5", "6", "'[a b c]", "'[a c]", "'[a c]", "[list 1 2 'd]", "[list '0 1 2 3 '4]", "foo", "[list 1 2]", "'a", "'2", "[list 1 2]" },
				Kablok.Repl("(add-feature foo) #+(or foo bar) 5 #+(and foo) 6 #-(and foo) 8 '(a #+foo b c) '(a #-foo b c) `(a #+(or zz) (b) c) `(,@(list 1 2) d) `(0 ,@(list 1 2) ,@(list 3) 4) #|c|#foo (list #|x|# @(segment 1 2)) '; c\na '4/2 (list 1\r2)"));
			Assert.Contains("#1020", Kablok.Repl("\"\\uzzzz\"")[0]);
			// The block comment still closes at "|#" even when an extra bar comes just before it.
			Assert.Equal("9", Kablok.Eval("#| x ||# 9"));
		}
	}
}
