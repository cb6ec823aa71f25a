/*
 * Drives the runtime the way compiled Kablok modules do. C# subclasses of closures, modules, type
 * constructors, classes, virtual types and matcher functions are bound into a Module and then
 * called either from Kablok source or directly. Results are compared through S, which folds line
 * breaks into spaces so multi-element streams compare as one line. Failures are checked by the
 * error number carried in the exception message, and pattern tests count solution streams with
 * Count.
 */
using System;
using System.IO;
using Xunit;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.evaluator.streams.promises;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.matcher;
using Zenletia.Kablok.Runtime.parser;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.utils;
using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;

namespace Zenletia.Kablok.Runtime.Tests
{
	/// <summary> The runtime as compiled Kablok code calls it: closures, control, types, patterns </summary>
	public class CompiledModuleTests
	{
		static String S(Flowable f)
		{
			return f.ToString().Replace("\r", "").Replace("\n", " ");
		}

		/// <summary>
		/// Walks the stream with tail until it reaches the shared empty stream, so it ends only for
		/// finite solution streams.
		/// </summary>
		static int Count(Flowable solutions)
		{
			int n = 0;
			for (; solutions != KStream.theEmptyStream; solutions = solutions.tail())
				n++;
			return n;
		}

		static SymbolAtom Sym(String name)
		{
			return SymbolTable.getSymbol(name);
		}

		/// <summary> (lambda (n) (* 2 n)) </summary>
		class Double : ClosureAtom
		{
			public Double(Environment env) : base("double", env) { }
			/// <summary>
			/// Ignores the environment and doubles the first argument, so (double 4) gives 8 and a
			/// forked argument gives one result per element.
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp, Globals globals)
			{
				return ((NumberAtom) args.getCar()).mul(new IntegerAtom(2));
			}
		}

		class Negate : NativeClosureAtom
		{
			public override void checkParameters(Compound comp)
			{
				// Checks arity itself; two arguments raise error 3010, as the Closures test
				// expects.
				if (comp.Length() != 1)
					throw new InvalidNumberParametersException("3010", comp);
			}
			public override Flowable apply(Compound args, Flowable exp, Globals globals)
			{
				checkParameters(args);
				return new IntegerAtom(0).sub((NumberAtom) args.getCar());
			}
		}

		[Fact]
		public void Closures()
		{
			Module m = new Module();
			m.define("double", new Double(null)).define("negate", new Negate()).define("seven", new ConstantClosureAtom(new IntegerAtom(7), null));
			// both wraps a fork of the two closures, so applying it gives one result per closure;
			// calling its apply with a bare integer takes the error 5100 path.
			m.define("both", new XectorAtom(m.evaluate("(fork (list double negate))"), Sym("both")));
			Assert.Equal(new String[] { "8", "2 4", "-3", "7", "", "6 -3", "[closure double]" }, new String[] {
				m.Eval("(double 4)"), S(m.evaluate("(double (fork (list 1 2)))")), m.Eval("(negate 3)"), m.Eval("(seven)"), m.Eval("(seven 1)"), S(m.evaluate("(both 3)")), m.Eval("double") });
			Assert.Contains("#3010", Assert.ThrowsAny<Exception>(() => m.Eval("(negate 1 2)")).Message);
			Assert.Contains("#5100", Assert.ThrowsAny<Exception>(() => ((XectorAtom) m.evaluate("both")).apply((Flowable) new IntegerAtom(1), null, m.getGlobals())).Message);
		}

		/// <summary> A module whose compiled (if ...) jumps to labels </summary>
		class Branches : Module, DelayedCallInterface
		{
			/// <summary>
			/// Answers the labels a compiled if jumps to: label 1 gives then and any other label
			/// gives else.
			/// </summary>
			public override Flowable ifmethod(int label, Environment env, Globals globals)
			{
				return new StringAtom(label == 1 ? "then" : "else");
			}
			/// <summary>
			/// Echoes the label, the first state item and the expression, so a test can see what a
			/// delayed call received.
			/// </summary>
			public override Flowable call(int label, object[] state, Sexp aSexp)
			{
				return new StringAtom(label + ":" + state[0] + ":" + aSexp);
			}
		}

		[Fact]
		public void Control()
		{
			Branches m = new Branches();
			// Labels 1 and 2 are the then and else targets: a true value runs label 1, #f runs
			// label 2, a forked stream runs both, and a symbol raises error 3180.
			ifinternalfunction test = new ifinternalfunction(1, 2, m, null, m.getGlobals());
			Assert.Equal("\"then\" \"else\" \"then\" \"else\"", S(test.apply(new IntegerAtom(1))) + " " + S(test.apply(Globals.FALSE)) + " " + S(m.evaluate("(fork (list 1 #f))").flatmap(test)));
			Assert.Contains("#3180", Assert.ThrowsAny<Exception>(() => test.apply(Sym("x"))).Message);
			Assert.Equal("\"5:s:x\"", S(new GenericInternalFunction(m, 5, new object[] { "s" }).apply(Sym("x"))));
			// Forcing the promise calls label 6 with an expression that prints as nothing, hence
			// 6:s: with an empty tail.
			Assert.Equal("\"6:s:\"", S(new GenericPromise(m, 6, new object[] { "s" }).force()));
			GenerateAllAppsCall plus = new GenerateAllAppsCall(m.evaluate("+"), m.getGlobals());
			// Applies + to each parsed argument list: (1 2) gives 3 and (5 6) gives 11.
			Assert.Equal("3 11", S(plus.apply(new KParser(m.getGlobals()).parse("(1 2)"))) + " " + S(plus.apply(new KParser(m.getGlobals()).parse("(5 6)"))));
			UserThrownKablokException thrown = Assert.ThrowsAny<UserThrownKablokException>(() => m.evaluate("(throw 21)"));
			// The caught throw of 21 is handed to the doubling closure, giving 42.
			Assert.Equal("42", S(new KCatchInternalFunction(thrown, m.getGlobals()).apply(new Double(null))));
			// Forcing this promise over the forked stream 1 2 3 yields the elements after the
			// first.
			Assert.Equal("2 3", S(new KCatchPromise(m.evaluate("(fork (list 1 2 3))"), null, m.getGlobals()).force()));
		}

		/// <summary> (deftype point (point x y) ...) as a compiled module defines it </summary>
		class Point : TypeConstructor
		{
			public Globals seen;
			public Point(Environment env) : base(Sym("point"))
			{
				type = Sym("point");
				setEnvironment(env);
			}
			/// <summary>
			/// Accepts exactly two arguments, binding x and y; any other count yields the empty
			/// stream, which is why isType rejects (point 5).
			/// </summary>
			public override Flowable match(Compound expr, Environment env, Globals globals)
			{
				if (expr.Length() != 2)
					return KStream.theEmptyStream;
				return PairFrame.nil.addBinding(Sym("x"), expr.getCar()).addBinding(Sym("y"), expr.getCdr().getCar());
			}
			/// <summary>
			/// Records the globals it was run with and defines norm as x plus y, so (point 1 2) has
			/// norm 3 and (3 4) has norm 7.
			/// </summary>
			public override void execbody(Environment env, Globals globals)
			{
				seen = globals;
				env.defineVariable(Sym("norm"), new IntegerAtom(((IntegerAtom) env.getValue("x")).thevalue + ((IntegerAtom) env.getValue("y")).thevalue));
			}
		}

		/// <summary> (defclass animal ...) and (defclass dog (extends animal)) </summary>
		class Animal : ClassAtom
		{
			public Animal(String name, String super, Environment env, Globals globals) : base(Sym(name), env, super == null ? null : Sym(super), globals) { }
			public override int getConstructorCount() { return 1; }
			/// <summary>
			/// The single constructor binds its one argument to legs; any other count fails to
			/// match, and (dog) is expected to report error 4020.
			/// </summary>
			public override Flowable matchConstructorPattern(int cid, Compound args, Globals globals)
			{
				return args.Length() == 1 ? PairFrame.nil.addBinding(Sym("legs"), args.getCar()) : (Flowable) KStream.theEmptyStream;
			}
			public override Flowable callSelfConstructor(int cid, Environment env, Globals globals) { return null; }
			/// <summary>
			/// Builds the superclass object by applying the superclass to the same legs value, with
			/// super as the expression; this is how the dog's super slot comes to hold an animal
			/// object.
			/// </summary>
			public override Flowable callSuperConstructor(int cid, Environment env, Globals globals)
			{
				return env.getValue(getSuperClassName()).apply(new Compound((Sexp) env.getValue("legs"), Compound.nil), Sym("super"), globals);
			}
			public override void evaluateConstructorBody(int cid, Environment env, Globals globals) { }
			public override void evaluateBody(Environment env, Globals globals)
			{
				// Each class defines its own name-sound slot, so a dog has dog-sound and its super
				// object has animal-sound.
				env.defineVariable(Sym(getClassName().getName() + "-sound"), new StringAtom(getClassName().getName()));
			}
		}

		class Shape : VirtualTypedExpression
		{
			public Shape(String name, Environment env, String parent) : base(Sym(name), env, parent == null ? null : Sym(parent)) { }
			/// <summary>
			/// Marks its body as run by defining name-done; running the square's body sets both
			/// shape-done and square-done, so the parent body runs too.
			/// </summary>
			public override void executingBody(Environment env, Globals g)
			{
				env.defineVariable(Sym(name.getName() + "-done"), Globals.TRUE);
			}
		}

		[Fact]
		public void Types()
		{
			Module m = new Module();
			Environment env = m.getGlobals().THE_USER_ENVIRONMENT;
			Point point = new Point(env);
			m.define("point", point);
			// Calling the constructor from source returns a typed expression whose slots hold x, y
			// and the norm its body computed.
			TypedExpression p = (TypedExpression) m.evaluate("(point 1 2)");
			Assert.Equal("1 2 3 point", S(p.access(Sym("x"))) + " " + S(p.access(Sym("y"))) + " " + S(p.access(Sym("norm"))) + " " + m.Eval("(type-of (point 1 2))"));
			Assert.Contains("#3280", Assert.ThrowsAny<Exception>(() => p.access(Sym("z"))).Message);
			Assert.True(AMHelper.isType(Sym("point"), p, env, m.getGlobals()));
			Assert.True(AMHelper.isType(Sym("point"), new KParser(m.getGlobals()).parse("(point 5 6)"), env, m.getGlobals()));
			Assert.False(AMHelper.isType(Sym("point"), new KParser(m.getGlobals()).parse("(point 5)"), env, m.getGlobals()));

			m.define("animal", new Animal("animal", null, env, m.getGlobals())).define("dog", new Animal("dog", "animal", env, m.getGlobals()));
			ObjectAtom dog = (ObjectAtom) m.evaluate("(dog 4)");
			Assert.Equal("\"dog\" \"animal\" dog", S(dog.access(Sym("dog-sound"))) + " " + S(((ObjectAtom) dog.access(Sym("super"))).access(Sym("animal-sound"))) + " " + dog.typeOf());
			Assert.True(dog.isInstanceOf(Sym("animal")));
			Assert.Contains("#4020", Assert.ThrowsAny<Exception>(() => m.Eval("(dog)")).Message);

			Environment shapes = Environment.makeHashEnvironment();
			shapes.addBinding(Sym("shape"), new Shape("shape", shapes, null));
			Shape square = new Shape("square", shapes, "shape");
			square.execBody(shapes, m.getGlobals());
			Assert.Equal("#t #t", S(shapes.getValue("shape-done")) + " " + S(shapes.getValue("square-done")));
			// shape is already bound in that environment, and defining a second shape there is
			// expected to throw.
			Assert.Throws<Exception>(() => new Shape("shape", shapes, null));

			Khash table = new Khash(Khash.EQUAL);
			// For the point (point 1 2), the entry under its type name, a segment of +, is
			// expected to yield 3.
			table.put(new StringAtom("point"), m.evaluate("(segment +)") as Sexp);
			Assert.Equal("3", S(new TransformationObj(table, env, m.getGlobals()).apply(new Compound(p, Compound.nil), null, m.getGlobals())));
			Assert.Throws<Exception>(() => new TransformationObj(new IntegerAtom(1), env, m.getGlobals()));
		}

		/// <summary> The pattern "num NAME": any integer, bound to NAME </summary>
		class Num : SchMatcherFunc
		{
			SymbolAtom name;
			public Num(String name) { this.name = Sym(name); }
			/// <summary>
			/// Extends the frame with NAME only for integer atoms; anything else gives no solution.
			/// </summary>
			public override Flowable match(Sexp exp, Frame cframe, Environment e, Globals g)
			{
				return exp is IntegerAtom ? cframe.addBinding(name, exp) : (Flowable) KStream.theEmptyStream;
			}
		}

		/// <summary> The pattern "any list of two elements" </summary>
		class Pair : SchMatcherFunc
		{
			public override Flowable match(Sexp exp, Frame cframe, Environment e, Globals g)
			{
				// Succeeds without new bindings on any non-empty list of length two.
				return exp is Compound && exp != Compound.nil && ((Compound) exp).Length() == 2 ? cframe : (Flowable) KStream.theEmptyStream;
			}
		}

		[Fact]
		public void Patterns()
		{
			Module m = new Module();
			Environment env = m.getGlobals().THE_USER_ENVIRONMENT;
			Sexp tree = new KParser(m.getGlobals()).parse("(list 1 (list 2 3))");
			SchMatcherFuncList x = new SchMatcherFuncList(new Num("x"), null);
			// The tree holds three integers, 1, 2 and 3, so the one-element pattern list matches
			// three times.
			Flowable solutions = new MatchSchArgs().apply(x, tree, PairFrame.nil, env, m.getGlobals());
			Assert.Equal(3, Count(solutions));
			// Mapping the solutions through the matcher function adds s, a schemator for the
			// matched spot; applied with ^, it puts 9 where the first match, 1, stood.
			Frame first = (Frame) solutions.map(new SchMatcherInternalFunction(Sym("s"), x, tree, env)).getHead();
			Assert.Equal("1", S(first.getValue("x")));
			m.define("s", first.getValue("s"));
			Assert.Equal("[list 9 (list 2 3)]", m.Eval("(^ s 9)"));
			Assert.Contains("#3005", Assert.ThrowsAny<Exception>(() => m.Eval("(^ 5 9)")).Message);

			Environment slots = Environment.makeHashEnvironment();
			slots.addBinding(Sym("a"), new IntegerAtom(5));
			TypedExpression typed = new TypedExpression(Sym("t"), slots, tree);
			// theexecuting reads field a from the typed expression's slots, giving 5; on a plain
			// integer it raises error 3190.
			Assert.Equal("5", S(MUtils.theexecuting(new Compound(Sym("a"), Compound.nil), typed)));
			Assert.Contains("#3190", Assert.ThrowsAny<Exception>(() => MUtils.theexecuting(new Compound(Sym("a"), Compound.nil), new IntegerAtom(1))).Message);
			Assert.Equal("(a b)", WfeHelper.wfeCheckExpression(new KParser(m.getGlobals()).parse("(a b)")).ToString());
		}

		[Fact]
		public void MatcherMends()
		{
			Module m = new Module();
			Globals g = m.getGlobals();
			Environment env = g.THE_USER_ENVIRONMENT;
			Sexp tree = new KParser(g).parse("(f 1 (g 2 3))");
			SchMatcherFuncList two = new SchMatcherFuncList(new Num("x"), new SchMatcherFuncList(new Num("y"), null));
			SchMatcherFuncList three = new SchMatcherFuncList(new Num("x"), two);
			// Each Num matches any of the three integers independently, so two patterns give 3
			// times 3, which is 9 solutions, and three give 27; the pre-order and post-order
			// walkers also find 9.
			Assert.Equal(9, Count(new MatchSchArgs().apply(two, tree, PairFrame.nil, env, g)));
			Assert.Equal(27, Count(new MatchSchArgs().apply(three, tree, PairFrame.nil, env, g)));
			Assert.Equal(9, Count(new MatchSchArgsPreorder().apply(two, tree, PairFrame.nil, env, g)));
			Assert.Equal(9, Count(new MatchSchArgsPostorder().apply(two, tree, PairFrame.nil, env, g)));
			Sexp pairs = new KParser(g).parse("(f (g 1) 2)");
			SchMatcherFuncList pair = new SchMatcherFuncList(new Pair(), null);
			// In (f (g 1) 2), only (g 1) has two elements, since the whole list has three, so each
			// walker finds one match.
			Assert.Equal(1, Count(new MatchSchArgsPreorder().apply(pair, pairs, PairFrame.nil, env, g)));
			Assert.Equal(1, Count(new MatchSchArgsPostorder().apply(pair, pairs, PairFrame.nil, env, g)));

			m.define("s", new Schemator(null, new KParser(g).parse("(list (fork x) 0)"), new Compound(Sym("x"), Compound.nil), env));
			// The template forks over the elements of x, so (list 1 2) yields two lists and nil
			// yields an empty stream.
			Assert.Equal("[list 1 0] [list 2 0]", S(m.evaluate("(^ s (list 1 2))")));
			Assert.Equal("", S(m.evaluate("(^ s nil)")));

			Environment inner1 = Environment.makeHashEnvironment(), inner2 = Environment.makeHashEnvironment(), outer = Environment.makeHashEnvironment();
			inner1.addBinding(Sym("b"), new IntegerAtom(5));
			inner2.addBinding(Sym("b"), new IntegerAtom(6));
			m.define("t1", new TypedExpression(Sym("t"), inner1, tree)).define("t2", new TypedExpression(Sym("t"), inner2, tree));
			// a in outer holds both typed expressions, whose b slots are 5 and 6, so the field
			// path naming b and a can reach the value 6 through t2; the object with count 1 finds
			// nothing.
			outer.addBinding(Sym("a"), m.evaluate("(fork (list t1 t2))"));
			Compound fields = new Compound(Sym("b"), new Compound(Sym("a"), Compound.nil));
			Assert.NotEqual(KStream.theEmptyStream, SchTheMHelper.matchingSchThe(fields, 2, new TypedExpression(Sym("t"), outer, tree), new IntegerAtom(6), PairFrame.nil, env));
			Assert.Equal(KStream.theEmptyStream, SchTheMHelper.matchingSchThe(fields, 1, new ObjectAtom(null, outer, Compound.nil), new IntegerAtom(6), PairFrame.nil, env));
		}

		[Fact]
		public void TypeAndClosureMends()
		{
			Module m = new Module();
			Point point = new Point(m.getGlobals().THE_USER_ENVIRONMENT);
			// callXOperator takes the argument list directly and returns a stream whose head is
			// the constructed point.
			Flowable built = point.callXOperator(new KParser(m.getGlobals()).parse("(3 4)"), m.getGlobals());
			Assert.Equal("7", S(((TypedExpression) built.getHead()).access(Sym("norm"))));
			Assert.Same(m.getGlobals(), point.seen);
			Assert.Equal("double", new Double(null).getName());
			DummyTypedExpression dummy = new DummyTypedExpression(null);
			StringWriter port = new StringWriter();
			dummy.printObject(port);
			// A dummy has no expression, so both printers show [no-exp].
			Assert.Equal(dummy.ToString(), port.ToString());
			dummy.GetHashCode();
		}

		[Fact]
		public void StoredHash()
		{
			KStoredHash stored = new KStoredHash(Khash.EQUAL);
			stored.put(new IntegerAtom(1), new KParser(new Globals()).parse("(a \"b\" 2.5)"));
			stored.put(new StringAtom("k"), new IntegerAtom(9));
			Assert.Equal("(a \"b\" 2.5)", stored.get(new IntegerAtom(1)).ToString());
			Assert.Contains("[list* \"k\" 9]", stored.ToString());
			Assert.Equal("9", stored.getCopy().get(new StringAtom("k")).ToString());
			// remove returns the old value, after which get finds null.
			Assert.Equal("9", stored.remove(new StringAtom("k")).ToString());
			Assert.Null(stored.get(new StringAtom("k")));
			Assert.Equal("stored-hash-table", stored.typeOf().ToString());
			stored.clear();
		}

		[Fact]
		public void ProfilerReport()
		{
			String html = "c:\\profiler-output.html";
			// Each run from Activate to End writes an HTML report with one row per section and its
			// count; a second run replaces the first, so outer disappears from it.
			Profiler.Activate();
			Profiler.In("outer");
			Profiler.In("inner");
			Profiler.Out("inner");
			Profiler.Out("outer");
			Profiler.End();
			String report = File.ReadAllText(html);
			Assert.Contains("<TD>outer</TD><TD>1</TD>", report);
			Assert.Contains("<TD>inner</TD><TD>1</TD>", report);
			Profiler.Activate();
			Profiler.In("inner");
			Profiler.Out("inner");
			Profiler.End();
			report = File.ReadAllText(html);
			Assert.Contains("<TD>inner</TD><TD>1</TD>", report);
			Assert.DoesNotContain("outer", report);
			// A run made of only an unmatched Out is expected to leave no HTML report.
			Profiler.Activate();
			Profiler.Out("stray");
			Profiler.End();
			Assert.False(File.Exists(html));
			File.Delete("c:\\profiler-output.csv");
		}
	}
}
