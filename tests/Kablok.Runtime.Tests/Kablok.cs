using System;
using System.IO;
using Xunit;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.parser;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.utils;
using Zenletia.Kablok.Start;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zenletia.Kablok.Runtime.Tests
{
	/// <summary> Runs the start as a user does: expressions piped in, or files named </summary>
	public static class Kablok
	{
		public static String[] Repl(String input)
		{
			String err;
			// Blank lines are dropped, so indexes count only lines that hold text.
			return Run(new String[0], input, out err).Split('\n', StringSplitOptions.RemoveEmptyEntries);
		}

		public static String Eval(String expression)
		{
			String[] lines = Repl(expression);
			// The last non-empty line is the printed result of the final expression.
			return lines[lines.Length - 1];
		}

		public static String Run(String[] files, String input, out String err)
		{
			// Console streams are process-wide, which is why the assembly turns off test
			// parallelization; the finally restores them even when Main throws.
			TextWriter oldOut = Console.Out, oldErr = Console.Error;
			TextReader oldIn = Console.In;
			StringWriter output = new StringWriter(), error = new StringWriter();
			// A "\n" line ending keeps the split on '\n' free of stray '\r' on every platform.
			output.NewLine = "\n";
			Console.SetOut(output);
			Console.SetError(error);
			Console.SetIn(new StringReader(input));
			try
			{
				Status = KablokMain.Main(files);
			}
			finally
			{
				Console.SetOut(oldOut);
				Console.SetError(oldErr);
				Console.SetIn(oldIn);
			}
			err = error.ToString();
			return output.ToString();
		}

		/// <summary>
		/// Static and overwritten by every Run, so it holds only the latest exit status.
		/// </summary>
		public static int Status;

		/// <summary> What a program written to a file and run by the start writes </summary>
		public static String Output(String program)
		{
			String path = TempFile(program), err;
			String output = Run(new String[] { path }, "", out err);
			// Deleted before the assertion, so a failing assertion still leaves no temp file.
			File.Delete(path);
			Assert.Equal("", err);
			return output;
		}

		public static String TempFile(String text)
		{
			// A GUID name keeps concurrent or repeated runs from sharing a file.
			String path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".k");
			File.WriteAllText(path, text);
			return path;
		}
	}

	/// <summary> A compiled module's view of the runtime: its own globals, bindings made from C#, and Kablok source evaluated in them </summary>
	public class Module : MainBase
	{
		public Module()
		{
			Globals g = new Globals();
			// Fresh Globals per Module, so bindings made in one test never reach another.
			g.reinitializeKablok();
			initialize(g.THE_USER_ENVIRONMENT, g);
		}

		public override Flowable mainmethod(SegmentAtom s)
		{
			return Compound.nil;
		}

		public Module define(String name, Flowable value)
		{
			env.addBinding(SymbolTable.getSymbol(name), value);
			return this;
		}

		public String Eval(String expression)
		{
			return evaluateToStr(expression);
		}
	}
}
