/*
 * Tests the top-level entry points. Repl prints one line per form and goes on after an error. Run
 * executes a file, returns its printed output, passes error text through err and sets Status to 0
 * or 1.
 */
using System;
using System.IO;
using Xunit;

namespace Zenletia.Kablok.Runtime.Tests
{
	public class StartTests
	{
		[Fact]
		public void ReplPrintsEachResultAndGoesOnAfterAnError()
		{
			String[] lines = Kablok.Repl("(+ 1 2) (string-append \"ab\" \"cd\")\n(car 5)\n(list 1 2)");
			Assert.Equal("3", lines[0]);
			Assert.Equal("\"abcd\"", lines[1]);
			Assert.Contains("#3005", lines[2]);
			Assert.Equal("[list 1 2]", lines[3]);
		}

		[Fact]
		public void RunsAFileAndShowsWhatItWrites()
		{
			String path = Kablok.TempFile("; a comment\n(display (+ 1\n   2)) #| block |#\n(newline)\n(display \"done\")\n");
			String err;
			String output = Kablok.Run(new String[] { path }, "", out err);
			Assert.Equal("3\ndone", output.Replace("\r", ""));
			Assert.Equal(0, Kablok.Status);
			File.WriteAllText(path, "(display 1)(car 5)(display 2)");
			output = Kablok.Run(new String[] { path }, "", out err);
			// Evaluation stops at (car 5), so (display 2) never runs and Status becomes 1.
			Assert.Equal("1", output);
			Assert.Contains("#3005", err);
			Assert.Equal(1, Kablok.Status);
			File.Delete(path);
		}
	}
}
