/*
 * Exercises the runtime's port, file, pathname, resource and native-interop primitives through the
 * Module and Kablok helpers. Small ClosureAtom subclasses act as compiled procedures. Writer binds
 * its argument to the symbol port and evaluates a fixed series of output calls. FailingWriter does
 * the same and then raises an error. Reader forwards its arguments to the system read primitive.
 * The mainclass in the Compiled namespace is the class that the load-compiled test reaches by
 * naming its assembly and namespace. Files made with Temp are deleted at the end of the test that
 * creates them.
 */
using System;
using System.Collections;
using System.IO;
using Xunit;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.kni;
using Zenletia.Kablok.Runtime.parser;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.utils;
using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;

namespace Zenletia.Kablok.Runtime.Tests.Compiled
{
	/// <summary> A compiled module, as load-compiled finds it </summary>
	public class mainclass : MainBase
	{
		/// <summary>
		/// Evaluates (* 6 7), so running this class through load-compiled yields 42, the value
		/// LoadAndLoadCompiled expects.
		/// </summary>
		public override Flowable mainmethod(SegmentAtom s)
		{
			return evaluate("(* 6 7)");
		}
	}
}

namespace Zenletia.Kablok.Runtime.Tests
{
	public class PortsKniTests
	{
		/// <summary> A compiled (lambda (port) ...) that writes through the runtime's primitives </summary>
		class Writer : ClosureAtom
		{
			public Writer() : base("writer", null) { }
			public override Flowable apply(Compound args, Flowable exp, Globals globals)
			{
				// The fresh environment's parent is the user environment, so write, display and
				// newline still resolve while port stays local to this call.
				Environment body = new Environment(globals.THE_USER_ENVIRONMENT);
				body.addBinding(SymbolTable.getSymbol("port"), args.getCar());
				// Traced output: write quotes the string to give "w", display adds a bare space
				// and 42, newline ends the line, and write-char emits z without its #\ prefix.
				// Together these give the "\"w\" 42\nz" that PortsAndFiles reads back.
				foreach (String call in new String[] { "(write \"w\" port)", "(display \" \" port)", "(display 42 port)", "(newline port)", "(write-char #\\z port)" })
					new KParser(globals).parse(call).evaluate(body, globals);
				// Returning true is what makes call-with-output-file itself yield #t.
				return Globals.TRUE;
			}
		}

		/// <summary> A compiled (lambda (port) ... (error "boom")) </summary>
		class FailingWriter : Writer
		{
			public override Flowable apply(Compound args, Flowable exp, Globals globals)
			{
				// The base writes the full text before the error is raised, so the file ends up
				// with the same contents as a successful run; PortsAndFiles checks this.
				base.apply(args, exp, globals);
				// Evaluated in the user environment because no port binding is needed, and the
				// error propagates out of apply to the caller.
				return new KParser(globals).parse("(error \"boom\")").evaluate(globals.THE_USER_ENVIRONMENT, globals);
			}
		}

		/// <summary> A compiled (lambda (port) (read port)) </summary>
		class Reader : ClosureAtom
		{
			public Reader() : base("reader", null) { }
			public override Flowable apply(Compound args, Flowable exp, Globals globals)
			{
				// Looks read up in the system environment on every call and applies it to the same
				// argument list, so (reader port) acts as (read port).
				return globals.THE_SYSTEM_ENVIRONMENT.getValue("read").apply(args, exp, globals);
			}
		}

		static String Temp()
		{
			// The "N" format gives the GUID as 32 hex digits without hyphens, so each call names a
			// new .k file in the system temp folder.
			return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".k");
		}

		[Fact]
		public void PortsAndFiles()
		{
			String a = Temp(), b = Temp();
			Module m = new Module().define("writer", new Writer()).define("reader", new Reader());
			// call-with-output-file opens a, passes the port to writer and returns writer's
			// result.
			Assert.Equal("#t", m.Eval("(call-with-output-file \"" + a + "\" writer)"));
			Assert.Equal("\"w\" 42\nz", File.ReadAllText(a));
			m.define("in", m.evaluate("(open-input-file \"" + a + "\")"));
			// peek-char shows the opening quote without consuming it, so the next read still
			// returns the whole string "w". The read-char that follows the read of 42 yields #\z,
			// so reading 42 also consumed the newline after it. At the end, read-char gives an
			// eof-object and read gives a value that satisfies eof-object?. call-with-input-file
			// then reads the same file again from its start.
			Assert.Equal(new String[] { "#t", "#\\\"", "\"w\"", "42", "#\\z", "eof-object", "#t", "#t", "\"w\"" }, new String[] {
				m.Eval("(input-port? in)"), m.Eval("(peek-char in)"), m.Eval("(read in)"), m.Eval("(read in)"), m.Eval("(read-char in)"), m.Eval("(read-char in)"),
				m.Eval("(eof-object? (read in))"), m.Eval("(close in)"), m.Eval("(call-with-input-file \"" + a + "\" reader)") });
			// rename-file returns the new name as a string.
			Assert.Equal("\"" + b + "\"", m.Eval("(rename-file \"" + a + "\" \"" + b + "\")"));
			// After the rename the old name probes #f and the new one #t.
			Assert.Equal("#f #t", m.Eval("(probe-file \"" + a + "\")") + " " + m.Eval("(probe-file \"" + b + "\")"));
			Assert.Equal("(a b)", m.Eval("(read-from-string \"(a b)\")"));
			m.define("out", m.evaluate("(open-output-file \"" + a + "\")"));
			m.Eval("(display 1 out)");
			m.Eval("(close out)");
			// The port still counts as an output port after it has been closed.
			Assert.Equal("#t", m.Eval("(output-port? out)"));
			Assert.Equal("#f", m.Eval("(kablok-make-file? \"" + b + "\" \"" + a + "\")"));
			// A non-port argument raises #3005, the same code RegisterPrimitive shows as "Wrong
			// type of parameter".
			Assert.Contains("#3005", Assert.ThrowsAny<Exception>(() => m.Eval("(read-char 5)")).Message);
			Assert.Contains("#3465", Assert.ThrowsAny<Exception>(() => m.Eval("(open-output-file \"\")")).Message);
			m.define("failing", new FailingWriter());
			// The error raised inside FailingWriter escapes call-with-output-file with its message
			// intact.
			Assert.Contains("boom", Assert.ThrowsAny<Exception>(() => m.Eval("(call-with-output-file \"" + a + "\" failing)")).Message);
			Assert.Equal("\"w\" 42\nz", File.ReadAllText(a));
			File.Delete(a);
			File.Delete(b);
		}

		[Fact]
		public void LoadAndLoadCompiled()
		{
			String path = Kablok.TempFile("(display \"loaded\")\n(+ 1 2)");
			// display prints loaded and the REPL then prints the load's value 3 on the same line,
			// giving loaded3. load-compiled takes "assembly:namespace" and runs mainclass, which
			// yields 42.
			Assert.Equal(new String[] { "loaded3", "42" }, Kablok.Repl("(load \"" + path + "\")\n(load-compiled \"Kablok.Runtime.Tests:Zenletia.Kablok.Runtime.Tests.Compiled\")"));
			// Kablok.Eval returns error text instead of throwing, so the #3140 code is checked in
			// its result.
			Assert.Contains("#3140", Kablok.Eval("(load-compiled \"no-colon\")"));
			File.Delete(path);
		}

		[Fact]
		public void Pathnames()
		{
			// make-pathname joins the parts with backslashes, and the printed string doubles each
			// one. pathname-name drops directory and extension, and pathname-type returns the
			// extension without its dot.
			Assert.Equal(new String[] { "\"c:\\\\dir\\\\foo.k\"", "\"foo\"", "\"k\"", "\"/tmp\"" },
				Kablok.Repl("(make-pathname \"c\" \"dir\" \"foo\" \"k\") (pathname-name \"/tmp/foo.k\") (pathname-type \"/tmp/foo.k\") (pathname-directory \"/tmp/foo.k\")"));
			Assert.Contains("#3005", Kablok.Eval("(pathname-name 5)"));
			// With a trailing slash, the last directory component is returned as the name.
			Assert.Equal("\"tmp\"", Kablok.Eval("(pathname-name \"/tmp/\")"));
		}

		[Fact]
		public void Resources()
		{
			Module m = new Module();
			Assert.Equal("#t #f", m.Eval("(probe-resource \"Kablok.Runtime.resources\")") + " " + m.Eval("(probe-resource \"none\")"));
			// open-resource returns a PortAtom whose reader yields the resource text, which
			// contains the "Wrong type of parameter" wording.
			String read = ((PortAtom) m.evaluate("(open-resource \"Kablok.Runtime.resources\")")).getAsReader().ReadToEnd();
			Assert.Contains("Wrong type of parameter", read);
			// get-resource returns the same text as a single string.
			Assert.Equal(read, ((StringAtom) m.evaluate("(get-resource \"Kablok.Runtime.resources\")")).toUnquotedString());
			Assert.Contains("#3005", Assert.ThrowsAny<Exception>(() => m.Eval("(get-resource 5)")).Message);
		}

		[Fact]
		public void RegisterPrimitive()
		{
			// The trailing + is the .NET separator for nested types, so each name below is a class
			// nested in Ifx2java.
			String ifx = "Zenletia.Kablok.Runtime.evaluator.primitives.Ifx2java+";
			Assert.Equal(new String[] { "\"compute-crc32\"", "4236843288", "\"replace-char\"", "\"ba\"", "\"xxc\"", "\"message-to-log\"", "MESSAGE-TO-LOG: hi", "nil" },
				Kablok.Repl("(register-primitive \"" + ifx + "ComputeCRC32\") (compute-crc32 \"123456789\") (register-primitive \"Kablok.Runtime:" + ifx + "ReplaceChar\") (replace-char \"ab\" \"ab\" \"ba\") (replace-char \"abc\" \"ab\" \"xx\") (register-primitive \"" + ifx + "MsgToLog\") (message-to-log \"hi\")"));
			// The calls after reset-user-environment! still reach replace-char and fail only on
			// their arguments, so registered primitives survive the reset. A third argument
			// shorter than the second, or a non-string second argument, gives #3005 naming the
			// first argument. An unknown type gives #3425.
			Assert.Equal(new String[] { "\"replace-char\"", "#t", "\"replace-char\"", "#t", "Evaluation error #3005: Wrong type of parameter in (replace-char \"abc\" \"ab\" \"x\"): \"abc\".", "Evaluation error #3005: Wrong type of parameter in (replace-char \"abc\" 5 \"b\"): \"abc\".", "External error #3425: External element not found: No.Such.Type." },
				Kablok.Repl("(register-primitive \"" + ifx + "ReplaceChar\") (reset-user-environment! #t) (register-primitive \"" + ifx + "ReplaceChar\") (reset-user-environment!) (replace-char \"abc\" \"ab\" \"x\") (replace-char \"abc\" 5 \"b\") (register-primitive \"No.Such.Type\")"));
		}

		[Fact]
		public void ImportUtilsFindsAndWraps()
		{
			Type math = ImportUtils.getType("System.Math");
			// A signature written with C# keywords, "Max(int,int)", selects the same MethodInfo as
			// reflection with typeof(int).
			Assert.Same(math.GetMethod("Max", new Type[] { typeof(int), typeof(int) }), ImportUtils.getMethod(math, "Max(int,int)", null));
			Assert.Equal("5", ImportUtils.wrapObject(5).ToString());
			Assert.Equal("\"s\"", ImportUtils.wrapObject("s").ToString());
			Assert.Equal(3, ImportUtils.unWrapAsInt(new IntegerAtom(3)));
			Assert.Equal("s", ImportUtils.unWrapAsString(new StringAtom("s")));
			Assert.Equal("2.5", ImportUtils.wrapObject(2.5m).ToString());
			Assert.Equal(2.5m, ImportUtils.unWrapAsDecimal(new FloatAtom(2.5)));
			// The empty field between the two commas is not counted, so "a,,b" gives 2 tokens.
			Assert.Equal(2, new StringTokenizer("a,,b", ",").countTokens());
			Assert.Contains("#3425", Assert.ThrowsAny<Exception>(() => ImportUtils.getType("No.Such.Type")).Message);
			String name = "Zenletia.Kablok.Runtime.Tests.PortsKniTests";
			// getNativeType needs an "assembly:type" name; without the prefix it returns null,
			// whereas getType throws #3425.
			Assert.Equal(typeof(PortsKniTests), ImportUtils.getNativeType("Kablok.Runtime.Tests:" + name));
			Assert.Null(ImportUtils.getNativeType(name));
		}

		[Fact]
		public void Kablok2JavaConvertsBothWays()
		{
			Sexp[] items = { new IntegerAtom(1), new IntegerAtom(2), new IntegerAtom(3) };
			Assert.Equal("(1 2 3)", Kablok2Java.arrayToLowLevelList(items).ToString());
			// The low-level form prints as a plain parenthesised list, while the high-level form
			// prints as [list ...].
			Assert.Equal("[list 1 2 3]", Kablok2Java.arrayToHighLevelList(items).ToString());
			Assert.Equal("[list 1 2 3]", Kablok2Java.CollectionToHighLevelList(new ArrayList(items)).ToString());
			Assert.Equal("(1 2 3)", Kablok2Java.CollectionToLowLevelList(new ArrayList(items)).ToString());
			// An empty collection converts to nil.
			Assert.Equal("nil", Kablok2Java.CollectionToHighLevelList(new ArrayList()).ToString());
			Assert.Equal(3, Kablok2Java.lowLevelListToarray(Kablok2Java.arrayToLowLevelList(items)).Length);
			Hashtable table = new Hashtable();
			table[new IntegerAtom(1)] = new StringAtom("one");
			Khash khash = Kablok2Java.HashMapToKHash(table, Khash.EQUAL);
			Assert.Equal("\"one\"", khash.get(new IntegerAtom(1)).ToString());
			// A round trip through a Hashtable and back, this time with EQUALP, keeps the entry
			// under key 1.
			Assert.Equal("\"one\"", Kablok2Java.HashMapToKHash(Kablok2Java.khashToHashMap(khash), Khash.EQUALP).get(new IntegerAtom(1)).ToString());
			Assert.Equal("#\\a 2 #t", Kablok2Java.charToCharacterAtom('a') + " " + Kablok2Java.integerAtomToInt(new IntegerAtom(2)) + " " + Kablok2Java.booleanToBooleanAtom(true));
		}
	}
}
