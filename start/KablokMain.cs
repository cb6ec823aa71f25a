/*
 * Runs the interpreter. Main reinitializes the globals, then hands them to initialize, and returns
 * status as the exit code. mainmethod either loads each argument file by evaluating a (load
 * "file") expression, stopping at the first failure, or, with no arguments, reads and evaluates
 * standard input until the parser returns null.
 */
using System;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.parser;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.tokenizer;
using Zenletia.Kablok.Runtime.utils;

namespace Zenletia.Kablok.Start
{
	/// <summary> The start of Kablok: loads the files it is given, or reads, evaluates
	/// and prints the expressions of the standard input </summary>
	public class KablokMain : MainBase
	{
		private String[] files;
		/// <summary>
		/// Becomes 1 only when a file fails to load; errors in the input loop leave it 0.
		/// </summary>
		private int status = 0;

		public KablokMain(String[] files)
		{
			this.files = files;
		}

		public static int Main(String[] args)
		{
			Globals globals = new Globals();
			globals.reinitializeKablok();
			KablokMain main = new KablokMain(args);
			main.initialize(globals.THE_USER_ENVIRONMENT, globals);
			Console.Out.Flush();
			return main.status;
		}

		public override Flowable mainmethod(SegmentAtom s)
		{
			Flowable result = KStream.theEmptyStream;
			foreach (String file in files)
			{
				try
				{
					// Builds the list (load "file") from nested Compounds ending in nil.
					result = evaluate(new Compound(SymbolTable.getSymbol("load"), new Compound(new StringAtom(file), Compound.nil)));
				}
				catch (Exception e)
				{
					// Flushing first keeps earlier output ahead of the error message.
					Console.Out.Flush();
					Console.Error.WriteLine(e.Message);
					status = 1;
					return result;
				}
			}
			// When files are given, standard input is never read.
			if (files.Length > 0)
				return result;
			KParser parser = new KParser(new KTokenizer(Console.In), globals);
			while (true)
			{
				try
				{
					Sexp exp = parser.parse();
					if (exp == null)
						return result;
					result = evaluate(exp);
					Console.Out.WriteLine(result.ToString());
				}
				catch (Exception e)
				{
					// An error is printed to standard output and the loop moves on to the next
					// expression.
					Console.Out.WriteLine(e.Message);
				}
			}
		}
	}
}
