/*
 * Checks list, association-list, vector, hash-table, quote and predicate primitives, either by
 * comparing REPL output lines or by reading a module's printed results, and checks type errors by
 * error number.
 */
using System;
using Xunit;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;

namespace Zenletia.Kablok.Runtime.Tests
{
	public class ListTests
	{
		/// <summary> A compiled (lambda (k v) ...) that collects what it is given </summary>
		class Collector : ClosureAtom
		{
			/// <summary>
			/// Appends each argument list it receives, so the calls maphash makes can be inspected
			/// after the run.
			/// </summary>
			public String seen = "";
			public Collector() : base("collector", null) { }
			public override Flowable apply(Compound args, Flowable exp, Globals globals)
			{
				seen += args.ToString();
				return Compound.nil;
			}
		}

		[Fact]
		public void Lists()
		{
			// list-ref takes the index first and counts from zero, memv returns the tail starting
			// at the match, set-car! returns the stored value, and substitute-equal? replaces 2
			// with 9.
			Assert.Equal(new String[] { "[list* 1 2]", "2", "[list 1 2 3]", "[list 3 2 1]", "3", "2", "[list 2 3]", "[list 1 2 3]", "[list 11 22]", "[list 3 1 2]", "[list 2]", "5", "(list 1 9 3)" },
				Kablok.Repl("(cons 1 2) (cadr (list 1 2 3)) (append (list 1) (list 2 3)) (reverse (list 1 2 3)) (length (list 1 2 3)) (list-ref 1 (list 1 2 3)) (memv 2 (list 1 2 3)) (sort (list 3 1 2) <) (map + (list 1 2) (list 10 20)) (union (list 1 2) (list 2 3)) (intersection (list 1 2) (list 2 3)) (set-car! (list 1 2) 5) (substitute-equal? (list (cons 2 9)) (list 1 2 3))"));
			Assert.Contains("#3005", Kablok.Eval("(length 5)"));
		}

		[Fact]
		public void AssociationLists()
		{
			// Each lookup returns the whole matching entry; no match prints nil.
			Assert.Equal(new String[] { "[list b 2]", "[list 2 a]", "[list [list 1] x]", "nil" },
				Kablok.Repl("(assq b (list (list a 1) (list b 2))) (assv 2 (list (list 1 a) (list 2 a))) (assoc (list 1) (list (list (list 1) x))) (assq c (list (list a 1)))"));
			// An entry that is not a list gives error 3005.
			Assert.Contains("#3005", Kablok.Eval("(assv 1 (list 1))"));
		}

		[Fact]
		public void Vectors()
		{
			Assert.Equal(new String[] { "#1A(1 2 3)", "2", "#1A(0 0)", "9", "#1A(1 2)" },
				Kablok.Repl("(vector 1 2 3) (vector-length (vector 1 2)) (make-vector 2 0) (vector-set! (vector 1 2) 0 9) (copy-vector (vector 1 2))"));
			Assert.Contains("#3320", Kablok.Eval("(vector-ref (vector 1 2) 5)"));
		}

		[Fact]
		public void HashTables()
		{
			Collector collector = new Collector();
			Module m = new Module().define("collect", collector);
			// hash-table-equal takes each list's head as the key and the rest as the value, so "k"
			// maps to (1); the lookup with "K" still finds it.
			m.define("h", m.evaluate("(makehash)")).define("e", m.evaluate("(hash-table-equal (list \"k\" 1) (list 2 b))"));
			Assert.Equal(new String[] { "x", "x", "1", "nil", "2", "[list 1]", "2", "#t", "0" }, new String[] {
				m.Eval("(puthash 1 h x)"), m.Eval("(gethash 1 h)"), m.Eval("(hash-table-count h)"), m.Eval("(gethash 3 h)"),
				m.Eval("(hash-table-count (hash-table-copy e))"), m.Eval("(gethash \"K\" e)"), m.Eval("(segment-length (hashtable->segment e))"),
				m.Eval("(remhash 1 h)"), m.Eval("(hash-table-count h)") });
			m.Eval("(maphash collect e)");
			Assert.Contains("\"k\" [list 1]", collector.seen);
			Assert.Contains("2 [list b]", collector.seen);
			KStoredHash stored = new KStoredHash(Khash.EQUAL);
			stored.put(new IntegerAtom(2), new IntegerAtom(20));
			// A stored hash converts to a segment of dotted key-value pairs.
			Assert.Equal("[segment [list* 2 20]]", m.define("s", stored).Eval("(hashtable->segment s)"));
			m.Eval("(maphash collect s)");
			Assert.Contains("2 20", collector.seen);
			stored.clear();
			// maphash with car fails with error 3005.
			Assert.Contains("#3005", Assert.ThrowsAny<Exception>(() => m.Eval("(maphash car e)")).Message);
		}

		[Fact]
		public void QuoteAndPredicates()
		{
			Assert.Equal(new String[] { "'[list 1 [list 2]]", "'x", "(list 1 [list 2])", "#t", "#t", "#t", "#f", "#t", "#t", "#t", "#t", "#f", "#t", "#f" },
				Kablok.Repl("(make-quote (list 1 (list 2))) (make-quote x) (disquote (make-quote (list 1 (list 2)))) (eq? a a) (eqv? 1.0 1.0) (equal? (list 1 2) (list 1 2)) (eq? (list 1) (list 1)) (boolean? #f) (procedure? car) (primitive? car) (symbolic? x) (symbolic? 1) (specialform? if) (typed? 1)"));
			Assert.Contains("#3010", Kablok.Eval("(make-quote)"));
		}

		[Fact]
		public void Mends()
		{
			Module m = new Module();
			// copy-vector makes an independent vector: setting an element of c leaves v at 1 2.
			m.define("v", m.evaluate("(vector 1 2)")).define("c", m.evaluate("(copy-vector v)"));
			m.Eval("(vector-set! c 0 100)");
			Assert.Equal("#1A(1 2)", m.Eval("v"));
			m.define("e", m.evaluate("(makehash-equal)"));
			m.Eval("(puthash (list 1 2) e x)");
			m.Eval("(puthash 7 e y)");
			Assert.Equal("x", m.Eval("(gethash (list 1 2) e)"));
			// The equal table finds list keys by structure and finds 7 under 7.0.
			Assert.Equal("y", m.Eval("(gethash 7.0 e)"));
			// Searching the improper list (cons 1 2) for 2 returns the final cdr, 2.
			Assert.Equal(new String[] { "(list 1 nil)", "2", "2" },
				Kablok.Repl("(disquote (make-quote (list 1 nil))) (memv 2 (cons 1 2)) (memq 2 (cons 1 2))"));
		}
	}
}
