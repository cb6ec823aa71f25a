/*
 * Runs source through the REPL and checks each printed line: evaluation errors carry their number
 * and the failing expression, user errors carry their text, and reader errors name the stage that
 * failed.
 */
using System;
using Xunit;

namespace Zenletia.Kablok.Runtime.Tests
{
	public class ErrorMessageTests
	{
		[Fact]
		public void EvaluationErrorsNameTheExpression()
		{
			String[] lines = Kablok.Repl("(car 5)\n(cons 1)\n(error \"boom\")\n(open-input-file \"/no/such/file.k\")");
			Assert.Equal("Evaluation error #3005: Wrong type of parameter in (car 5): 5.", lines[0]);
			Assert.Equal("Evaluation error #3010: Too few arguments in (cons 1).", lines[1]);
			Assert.Equal("User error: boom", lines[2]);
			Assert.Equal("Evaluation error #3315: The file /no/such/file.k does not exist.", lines[3]);
		}

		[Fact]
		public void ReaderErrorsAreSentences()
		{
			String[] lines = Kablok.Repl(")\n(list 1 \u0001 2)");
			Assert.Contains("Parsing error #2030: Missing or unbalanced parenthesis.", lines[0]);
			Assert.Contains("Tokenizing error #1010: Illegal character", lines[1]);
		}
	}
}
