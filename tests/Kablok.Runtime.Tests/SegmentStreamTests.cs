/*
 * Tests segments, streams, environments and frames. From is a compiled closure that returns a
 * ListAtom of n followed by either a new From for n+1 or nil once n reaches max. A stream defined
 * as 1 followed by From(2,3) therefore yields 1, 2, 3 as its tails are forced. Results from fork
 * print one alternative per line, and the tests strip \r so line endings do not matter. The
 * environment tests add duplicate bindings and check that the newest one wins.
 */
using System;
using Xunit;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.parser;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.evaluator.primitives;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;

namespace Zenletia.Kablok.Runtime.Tests
{
	public class SegmentStreamTests
	{
		/// <summary> A compiled closure that delays the rest of the stream n, n+1 ... max </summary>
		class From : ClosureAtom
		{
			long n, max;
			public From(long n, long max) : base("from", null) { this.n = n; this.max = max; }
			public override Flowable apply(Compound args, Flowable exp, Globals globals)
			{
				// From(2,3) gives 2 followed by From(3,3), which gives 3 followed by nil; an
				// unforced tail prints as [closure from].
				return new ListAtom(new IntegerAtom(n), n < max ? (Sexp) new From(n + 1, max) : Compound.nil);
			}
		}

		[Fact]
		public void Segments()
		{
			// segment-ref 2 on (segment 1 2 3) gives 3, so indexes start at 0. (segment-iterate
			// list 1 3 2) steps from 1 to 3 by 2 and gives [list 1] and [list 3].
			Assert.Equal(new String[] { "[list 1 2 3 4]", "[segment 0 1]", "[segment 1 2]", "1", "[segment 2 3]", "3", "3", "[segment 3 2 1]", "[segment 1 2 3]",
				"[segment 1 2 3]", "[segment 2]", "[segment 1 3]", "[segment 1 2]", "[segment 11 22]", "[list 1 2]", "[segment 1 2]", "[segment [list 1] [list 3]]" },
				Kablok.Repl("(list 1 @(segment 2 3) 4) (cons-segment 0 (segment 1)) (append-segment (segment 1) (segment 2)) (segment-first (segment 1 2)) (segment-rest (segment 1 2 3)) (segment-ref 2 (segment 1 2 3)) (segment-length (segment 1 2 3)) (segment-reverse (segment 1 2 3)) (segment-sort (segment 3 1 2) <) " +
					"(segment-union (segment 1 2) (segment 2 3)) (segment-intersection (segment 1 2) (segment 2 3)) (segment-minus (segment 1 2 3) (segment 2)) (segment-difference (segment 1 2 3) (segment 3)) (map-segment + (segment 1 2) (segment 10 20)) (segment->list (segment 1 2)) (list->segment (list 1 2)) (segment-iterate list 1 3 2)"));
			Assert.Contains("#3005", Kablok.Eval("(segment-length 5)"));
		}

		[Fact]
		public void Streams()
		{
			Module m = new Module().define("stream", new ListAtom(new IntegerAtom(1), new From(2, 3)));
			// fork yields each list element as a separate result on its own line. (+ 1 (fork (list
			// 4 5))) continues with each alternative, giving 5 and 6. (fail) yields no result at
			// all, so the output is empty.
			Assert.Equal(new String[] { "1", "[list* 2 [closure from]]", "[list 1 2 3]", "[segment 1 2 3]", "#t", "#f", "1\n2\n3", "5\n6", "" }, new String[] {
				m.Eval("(head stream)"), m.Eval("(tail stream)"), m.Eval("(stream->list stream)"), m.Eval("(stream->segment stream)"), m.Eval("(stream? stream)"),
				m.Eval("(stream? (list 1 2))"), m.Eval("(fork (list 1 2 3))").Replace("\r", ""), m.Eval("(+ 1 (fork (list 4 5)))").Replace("\r", ""), m.Eval("(fail)") });
			Assert.Equal("#t #f", m.Eval("(empty-stream? nil)") + " " + m.Eval("(empty-stream? stream)"));
			Assert.Contains("#3005", Assert.ThrowsAny<Exception>(() => m.Eval("(head 5)")).Message);
		}

		[Fact]
		public void General()
		{
			Assert.Equal(new String[] { "vector", "3", "(list 9 y 9)", "5", "foo", "#t", "#t", "Non catched THROW of 1" },
				Kablok.Repl("(type-of (vector 1)) (eval '(+ 1 2) (user-environment)) (substitute (list (cons x 9)) (list x y x) equal?) (simplify nil 5 equal?) (add-feature foo) (integer? (collect)) (integer? (current-time)) (throw 1)"));
			Assert.Contains("#3140", Kablok.Eval("(substitute 5 x equal?)"));
			// e is (f t) where t is a TypedExpression around 5; it prints as [5] and is left
			// unchanged when y is substituted.
			Module m = new Module().define("e", new Compound(SymbolTable.getSymbol("f"), new Compound(new TypedExpression(SymbolTable.getSymbol("t"), null, new IntegerAtom(5)), Compound.nil)));
			Assert.Equal("(f [5])", m.Eval("(substitute (list (cons y 9)) e equal?)"));
			// With x bound to nil, the forked branch has no alternatives, so the whole expression
			// simplifies to the shared theEmptyStream instance.
			Assert.Same(KStream.theEmptyStream, m.evaluate("(simplify (list (cons x nil)) (disquote '(list (fork x) y)) equal?)"));
			Assert.Same(KStream.theEmptyStream, m.evaluate("(simplify (list (cons x nil)) (disquote '((car (list list)) y (fork x))) equal?)"));
		}

		[Fact]
		public void Environments()
		{
			Assert.Equal(new String[] { "#t", "#t", "#t", "#f", "#f", "#t" },
				Kablok.Repl("(environment? (user-environment)) (environment? (system-environment)) (defined? 'car (system-environment)) (defined? 'zzz (system-environment)) (environment? 5) (reset-user-environment!)"));
			Environment env = Environment.makeHashEnvironment();
			env.addBinding(SymbolTable.getSymbol("x"), new IntegerAtom(1));
			// The second binding for x replaces the first, so the frame lists x once and its value
			// is 2.
			env.addBinding(SymbolTable.getSymbol("x"), new IntegerAtom(2));
			Module m = new Module().define("frame", env.getFrame());
			Assert.Equal("(x)", m.Eval("(symbols-in-frame frame)"));
			Assert.Equal("2", env.getValue("x").ToString());
			Assert.Equal("Evaluation error #3005: Wrong type of parameter in (reset-user-environment! 5): 5.", Kablok.Eval("(reset-user-environment! 5)"));
		}

		[Fact]
		public void SegmentMends()
		{
			// sub is (1 2 3 4) minus the suffix (3 4), giving [segment 1 2], built in a separate
			// module.
			Module m = new Module().define("sub", new Module().evaluate("(segment-difference (segment 1 2 3 4) (segment 3 4))"));
			Assert.Contains("#3320", Assert.ThrowsAny<Exception>(() => m.Eval("(segment-ref 3 (segment a b c))")).Message);
			// Index 2 is out of range for the two elements of sub.
			Assert.Contains("#3320", Assert.ThrowsAny<Exception>(() => m.Eval("(segment-ref 2 sub)")).Message);
			// Taking two rests of a two-element segment leaves an empty one, whose first element
			// is nil; asking for five rests also gives [segment].
			Assert.Equal(new String[] { "nil", "[segment]", "[segment 9 1 2]", "[segment 9 1]\n[segment 9 2]" }, new String[] {
				m.Eval("(segment-first (segment-nth-rest 2 sub))"), m.Eval("(segment-nth-rest 5 sub)"), m.Eval("(segment-union (segment 9) sub)"),
				m.Eval("(map-segment fork (segment (list 9) (list 1 2)))").Replace("\r", "") });
			Assert.Equal("[segment 1 2]", ((SegmentAtom) m.evaluate("sub")).getCopy().ToString());
			Assert.Equal("(1 2)", SegmentFunctions.startOrList(new Compound((Sexp) m.evaluate("(list 1 2)"), Compound.nil)).ToString());
			// Unlike (3) against (1 2 3) above, (5) against (1 2) is rejected, and the error names
			// the second segment.
			Assert.Contains("Invalid value [segment 5]", Assert.ThrowsAny<Exception>(() => m.Eval("(segment-difference (segment 1 2) (segment 5))")).Message);
			// A step of 0.5 turns the values into floats 1.0, 1.5 and 2.0, and the end value 2 is
			// included.
			Assert.Equal("[segment [list 1.0] [list 1.5] [list 2.0]]", m.Eval("(segment-iterate list 1 2 0.5)"));
			Assert.Contains("The 2 segments given do not have the same length", Assert.ThrowsAny<Exception>(() => m.Eval("(map-segment list (segment 1 2) (segment 10))")).Message);
		}

		[Fact]
		public void StreamMends()
		{
			Module m = new Module().define("stream", new ListAtom(new IntegerAtom(1), new From(2, 3)));
			// Only the (5 6) alternative produces output; the nil alternative yields nothing.
			Assert.Equal("5\n6", m.Eval("((fork (list fork fork)) (fork (list nil (list 5 6))))").Replace("\r", ""));
			Assert.Equal("1\n2\n3", m.Eval("(fork stream)").Replace("\r", ""));
			Assert.Same(KStream.theEmptyStream, m.evaluate("((fork (list fork fork)) (fork (fork (list (list nil) nil))))"));
		}

		[Fact]
		public void FramesKeepTheNewestBinding()
		{
			Environment env = new Environment(null);
			// i from 0 to 10 cycles through x0, x1 and x2, and i = 11 binds x0 once more, so x0
			// must read 11 rather than 9, its last value from the cycle.
			for (int i = 0; i < 12; i++)
				env.addBinding(SymbolTable.getSymbol(i < 11 ? "x" + (i % 3) : "x0"), new IntegerAtom(i));
			Assert.Equal("11", env.getValue("x0").ToString());
			Environment shadowed = new Environment(null);
			shadowed.addBinding(SymbolTable.getSymbol("y"), new IntegerAtom(1));
			shadowed.addBinding(SymbolTable.getSymbol("y"), new IntegerAtom(2));
			// optimize keeps the newest binding for y.
			Assert.Equal("2", shadowed.optimize().getValue("y").ToString());
		}

		[Fact]
		public void PairFrames()
		{
			// addBinding returns a new frame with common as its tail, so mine and other both
			// extend common.
			PairFrame common = (PairFrame) PairFrame.nil.addBinding(new Binding(SymbolTable.getSymbol("c"), new IntegerAtom(3)));
			PairFrame mine = (PairFrame) common.addBinding(new Binding(SymbolTable.getSymbol("a"), new IntegerAtom(1)));
			PairFrame other = (PairFrame) common.addBinding(new Binding(SymbolTable.getSymbol("b"), new IntegerAtom(2)));
			Assert.Equal("1", mine.getValue(new SymbolAtom("a")).ToString());
			Assert.False(PairFrame.nil.equalp(mine));
			// Merging the alternate branches turns a, which is bound only in mine, into MAYBE,
			// while common keeps c = 3.
			Frame merged = mine.consolidateAlternateBindings(other);
			Assert.Equal("3", common.getValue("c").ToString());
			Assert.Same(SymbolTable.MAYBE, merged.getValue("a"));
		}
	}
}
