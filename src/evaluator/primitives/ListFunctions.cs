/*
 * Implements the pair and list primitives of the evaluator: construction, access, mutation,
 * predicates, searching, set-like merging, sorting, mapping and substitution over ListAtom cells
 * that end in the shared Compound.nil. Each nested class is a PrimitiveFunction that fixes its
 * argument counts in its constructor and computes its result in apply. apply reads a Compound
 * chain of arguments and passes the call expression exp only into the exceptions it raises. The
 * ListFunctions constructor puts one instance of each into functionTable, and the deeper c[ad]r
 * accessors check one level before delegating to a shorter accessor.
 */
namespace Zenletia.Kablok.Runtime.evaluator.primitives
{
	using System;
	using System.Collections;
	using Zenletia.Kablok.Runtime.evaluator.streams;
	using Zenletia.Kablok.Runtime.exceptions;
	using Zenletia.Kablok.Runtime.parser.sexpressions;
	using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
	using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
	/// <summary>
	/// Groups the list primitives. functionTable and globals are not declared in this class, so
	/// they come from FunctionGroup, and the constructor at the bottom sets both. Every nested
	/// primitive carries the same Serializable attribute, which binary serialization requires of
	/// each type it reaches through the table.
	/// </summary>
	[Serializable]
	public class ListFunctions : FunctionGroup
	{
		/// <summary>
		/// Answers pair?: TRUE exactly when the single argument is a ListAtom cell, whether it ends
		/// in nil or in some other value. Anything else, numbers and symbols included, gives FALSE.
		/// </summary>
		[Serializable]
		private class PairP : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			/// <summary>
			/// One required argument and no optional ones. Every fixed-arity primitive below sets
			/// these two fields the same way, with the required count in parameters.
			/// </summary>
			public PairP()
			{
				parameters = 1;
				opParameters = 0;
			}

			/// <summary>
			/// args is the chain of argument values and exp is the calling expression; exp goes
			/// unused here because the type test cannot fail.
			/// </summary>
			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (args.getCar() is ListAtom)
				{
					return Zenletia.Kablok.Runtime.evaluator.Globals.TRUE;
				}
				return Zenletia.Kablok.Runtime.evaluator.Globals.FALSE;
			}

			public override string ToString()
			{
				return "pair?";
			}
		}

		/// <summary>
		/// Answers cons by allocating one new ListAtom whose car is the first argument and whose
		/// cdr is the second. The second need not be a list, so (cons 1 2) yields the dotted pair
		/// (1 . 2), while (cons 1 '(2)) yields (1 2) sharing the existing (2) cell.
		/// </summary>
		[Serializable]
		private class Cons : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Cons()
			{
				parameters = 2;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				return new ListAtom(args.getCar(), args.getCdr().getCar());
			}

			public override string ToString()
			{
				return "cons";
			}
		}

		/// <summary>
		/// Answers car. A non-ListAtom value and the empty list are both rejected with
		/// InvalidParameterTypeException naming the offending value, so (car '()) is an error
		/// rather than nil.
		/// </summary>
		[Serializable]
		private class Car : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Car()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				// The type test runs first so that the cast on the next line cannot fail; the nil
				// test is a reference comparison against the shared empty-list instance.
				if (!(args.getCar() is ListAtom) || args.getCar() == Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil) throw new InvalidParameterTypeException(exp, args.getCar());
				return ((ListAtom)args.getCar()).getCar();
			}

			public override string ToString()
			{
				return "car";
			}
		}

		/// <summary>
		/// Answers cdr and returns the rest of the cell as is: a list, nil, or, for a dotted pair
		/// such as (1 . 2), the bare value 2.
		/// </summary>
		[Serializable]
		private class Cdr : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Cdr()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				Zenletia.Kablok.Runtime.parser.sexpressions.Sexp elem = args.getCar();
				// isList is only a ListAtom type test. A value that fails it is reported together
				// with exp before the cast below can run.
				if (!isList(elem)) throw new InvalidParameterTypeException(exp, elem);
				return ((ListAtom)elem).getCdr();
			}

			public override string ToString()
			{
				return "cdr";
			}
		}

		/// <summary>
		/// Answers set-car! by overwriting the car of an existing cell in place, so every list
		/// sharing that cell sees the new value. The result is whatever ListAtom.setCar returns.
		/// </summary>
		[Serializable]
		private class SetCarBan : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public SetCarBan()
			{
				parameters = 2;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (!isList(args.getCar())) throw new InvalidParameterTypeException(exp, args.getCar());
				return ((ListAtom)args.getCar()).setCar(args.getCdr().getCar());
			}

			public override string ToString()
			{
				return "set-car!";
			}
		}

		/// <summary>
		/// Answers set-cdr! by replacing the tail of a cell in place. This can cut a list short,
		/// splice in another list or make it dotted, and every holder of the cell sees the change.
		/// </summary>
		[Serializable]
		private class SetCdrBan : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public SetCdrBan()
			{
				parameters = 2;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				Zenletia.Kablok.Runtime.parser.sexpressions.Sexp elem = args.getCar();
				// Rejects non-cells and the empty list, as Car does, so the cast on the next line
				// only ever sees a real cell.
				if ((!(elem is ListAtom)) || (elem == Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil)) throw new InvalidParameterTypeException(exp, elem);
				return ((ListAtom)elem).setCdr(args.getCdr().getCar());
			}

			public override string ToString()
			{
				return "set-cdr!";
			}
		}

		/// <summary>
		/// Answers null?: TRUE only when the argument is the Compound.nil instance itself, compared
		/// by reference; every other value gives FALSE.
		/// </summary>
		[Serializable]
		private class NullP : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public NullP()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (args.getCar() != Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil) return Zenletia.Kablok.Runtime.evaluator.Globals.FALSE;
				return Zenletia.Kablok.Runtime.evaluator.Globals.TRUE;
			}

			public override string ToString()
			{
				return "null?";
			}
		}

		/// <summary>
		/// Answers list?: TRUE for the empty list or for any ListAtom. Only the first cell's type
		/// is checked and the tail is never walked, so a dotted pair such as (1 . 2) also gives
		/// TRUE.
		/// </summary>
		[Serializable]
		private class ListP : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public ListP()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				Zenletia.Kablok.Runtime.parser.sexpressions.Sexp elem = args.getCar();
				if ((!(elem is ListAtom)) && (elem != Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil)) return Zenletia.Kablok.Runtime.evaluator.Globals.FALSE;
				return Zenletia.Kablok.Runtime.evaluator.Globals.TRUE;
			}

			public override string ToString()
			{
				return "list?";
			}
		}

		/// <summary>
		/// Answers list by copying its arguments, in the same order, into a fresh chain of ListAtom
		/// cells.
		/// </summary>
		[Serializable]
		private class List : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public List()
			{
				parameters = 0;
				// No required arguments and any number of optional ones, so (list) is allowed.
				opParameters = ZERO_OR_MORE;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				Zenletia.Kablok.Runtime.parser.sexpressions.Sexp result = Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil;
				// Each argument is pushed onto the front, which builds the list backwards. For
				// (list 1 2 3), result grows as (1), (2 1), (3 2 1) and is then reversed to (1 2
				// 3).
				for (; args != Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil; args = args.getCdr())
				{
					result = new ListAtom(args.getCar(), result);
				}
				// With no arguments, result is still nil and is returned directly, because reverse
				// can only be called through a ListAtom cast.
				if (result != Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil)
				{
					return ((ListAtom) result).reverse();
				}
				return Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil;
			}

			public override string ToString()
			{
				return "list";
			}
		}

		/// <summary>
		/// Answers list*: every argument except the last becomes an element of a fresh list, and
		/// the last argument itself, not a copy, becomes that list's final cdr. (list* 1 2 '(3 4))
		/// gives (1 2 3 4), and (list* 1 2) gives the dotted pair (1 . 2).
		/// </summary>
		[Serializable]
		private class ListSta : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public ListSta()
			{
				parameters = 2;
				// At least two arguments, then any number more.
				opParameters = ZERO_OR_MORE;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				Zenletia.Kablok.Runtime.parser.sexpressions.Sexp result;
				// An empty argument chain yields nil.
				if (args == Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil) result = Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil;
				else
				{
					// result holds the head of the chain being built and cell holds its current
					// last cell. Both start as null and are set by the first argument that is not
					// the last.
					result = null;
					ListAtom cell = null;
					for (; args != Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil; args = args.getCdr())
					{
						// The last argument is attached as the cdr of the last built cell instead
						// of being wrapped in a new cell.
						if (args.getCdr() == Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil)
						{
							cell.setCdr(args.getCar());
						}
						else
						{
							if (result == null)
							{
								// Cells are created empty and filled by the setCar just below, so
								// the first argument and later ones share one assignment path.
								result = new ListAtom(null,null);
								cell = (ListAtom) result;
							}
							else
							{
								// Each later cell is linked from the current tail, and cell then
								// moves forward onto the new cell.
								cell.setCdr(new ListAtom(null,null));
								cell = (ListAtom) cell.getCdr();
							}
							cell.setCar(args.getCar());
						}
					}
				}
				return result;
			}

			public override string ToString()
			{
				return "list*";
			}
		}

		/// <summary>
		/// Answers length by counting cells along the cdr links until it reaches a value that is
		/// not a cell.
		/// </summary>
		[Serializable]
		private class Length : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Length()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				long length = 0;
				Zenletia.Kablok.Runtime.parser.sexpressions.Sexp obj = args.getCar();
				// Each step follows one cdr. For (1 2 3), walker passes through three cells and
				// stops at nil, giving a length of 3.
				if (obj is ListAtom)
				{
					Zenletia.Kablok.Runtime.parser.sexpressions.Sexp walker = obj;
					for (; (walker is ListAtom); length++)
					{
						walker = ((ListAtom) walker).getCdr();
					}
					// A dotted terminator counts as one more element: (1 2 . 3) walks two cells,
					// ends at 3 and gives 3.
					if (walker != Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil)
					{
						length++;
					}
				}
				else if (obj != Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil)
				{
					// The empty list skips both branches and yields 0; any other non-list is a
					// type error.
					throw new InvalidParameterTypeException(exp, obj);
				}
				// The count is a long and is wrapped in an IntegerAtom.
				return new Zenletia.Kablok.Runtime.parser.sexpressions.atoms.IntegerAtom(length);
			}

			public override string ToString()
			{
				return "length";
			}
		}

		/// <summary>
		/// Answers append, joining any number of lists. Every argument except the last is copied
		/// cell by cell. The last argument becomes the shared tail of the result unchanged and may
		/// be any value.
		/// </summary>
		[Serializable]
		private class Append : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Append()
			{
				parameters = 0;
				opParameters = ZERO_OR_MORE;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				// Reversing the argument chain lets the code start from the last argument and
				// prepend the earlier ones from right to left, so each copied list lands in front
				// of the ones after it.
				args = args.reverse();
				// The last argument is taken as is, with no list or properness check.
				Zenletia.Kablok.Runtime.parser.sexpressions.Sexp result = args.getCar();
				Zenletia.Kablok.Runtime.parser.sexpressions.Sexp arg;
                // Trace for (append '(1 2) '(3) '(4 5)): result starts as (4 5), and (3) turns it
                // into (3 4 5). (1 2) is then reversed to (2 1), and pushing 2 and then 1 gives (1
                // 2 3 4 5).
                for (args = args.getCdr(); args != Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil; args = args.getCdr())
				{
					arg = args.getCar();
					// Only proper lists are copied. Walking the reversed copy and pushing each car
					// puts the original elements, in their original order, in front of result.
					if (arg is ListAtom && ((ListAtom) arg).isProper())
					{
						for (Zenletia.Kablok.Runtime.parser.sexpressions.Sexp al = ((ListAtom) arg).reverse(); al != Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil; al = ((ListAtom) al).getCdr())
						{
							result = new ListAtom(((ListAtom) al).getCar(), result);
						}
					}
					else if (arg != Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil)
					{
                        // An earlier argument that is neither a proper list nor nil raises
                        // PrimitiveFunctionException with code 3140, the offending value and the
                        // call expression. A nil argument is skipped and adds nothing.
                        throw new PrimitiveFunctionException("3140", new object[] { arg, exp }, true);
					}
				}
				return result;
			}

			public override string ToString()
			{
				return "append";
			}
		}

		/// <summary>
		/// Answers reverse, and only for nil and proper lists.
		/// </summary>
		[Serializable]
		private class Reverse : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Reverse()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				// A non-nil value that is not a ListAtom, or an improper list such as (1 . 2), is
				// rejected before any reversal is attempted.
				if ((args.getCar() != Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil) && ((!(args.getCar() is ListAtom)) || (!((ListAtom) args.getCar()).isProper()))) throw new InvalidParameterTypeException(exp, args.getCar());
				// Once that check has passed, only nil can fail the ListAtom test, and the empty
				// list is returned as its own reverse.
				if (!(args.getCar() is ListAtom)) return args.getCar();
				return ((ListAtom) args.getCar()).reverse();
			}

			public override string ToString()
			{
				return "reverse";
			}
		}

		/// <summary>
		/// Answers sort, taking the list first and the ordering function second. The elements are
		/// copied into an ArrayList, sorted with a comparator that calls the function, and rebuilt
		/// into new cells, so the input list's cells are left as they were.
		/// </summary>
		[Serializable]
		private class Sort : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			/// <summary>
			/// Passed on to the ordering function at every comparison.
			/// </summary>
			private Globals globals;

			public Sort(Globals globals)
			{
				this.globals = globals;
				parameters = 2;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				Zenletia.Kablok.Runtime.parser.sexpressions.Sexp l = args.getCar();
				Zenletia.Kablok.Runtime.parser.sexpressions.Sexp fun = args.getCdr().getCar();
				// The function is validated before the list, so a bad function is reported even
				// when the list is empty.
				if ((!(fun is ClosureAtom)) && (!(fun is PrimitiveFunctionAtom))) throw new InvalidParameterTypeException(exp, fun);
				// An empty list is returned at once, and the function is never called.
				if (l == Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil) return l;
				if (!(l is ListAtom)) throw new InvalidParameterTypeException(exp, l);
				// Improper lists are rejected, so the copy loop below can stop at nil.
				if (!((ListAtom) l).isProper()) throw new InvalidParameterTypeException(exp, l);
				Zenletia.Kablok.Runtime.parser.sexpressions.Sexp walker = l;
				System.Collections.ArrayList elements = new System.Collections.ArrayList();
				for (; walker != Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil; walker = ((ListAtom) walker).getCdr())
				{
					elements.Add(((ListAtom) walker).getCar());
				}
				// The comparator has one constructor for each callable type, and the cast here
				// picks which of its fields gets filled.
				if (fun is ClosureAtom)
				{
					elements.Sort(new Zenletia.Kablok.Runtime.evaluator.primitives.ListFunctions.Sort.sortFun((ClosureAtom) fun, exp, globals));
				}
				else
				{
					elements.Sort(new Zenletia.Kablok.Runtime.evaluator.primitives.ListFunctions.Sort.sortFun((Zenletia.Kablok.Runtime.parser.sexpressions.atoms.PrimitiveFunctionAtom) fun, exp, globals));
				}
				// Rebuilding from the last element to the first lets each new cell go in front of
				// the cells already built, so the list ends up in sorted order.
				walker = Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil;
				for (int i = elements.Count - 1; i >= 0; i--)
				{
					walker = new ListAtom((Zenletia.Kablok.Runtime.parser.sexpressions.Sexp) elements[i],walker);
				}
				return walker;
			}

			public override string ToString()
			{
				return "sort";
			}

			/// <summary>
			/// Adapts the ordering function to IComparer. Exactly one of funCA and funPFA is set,
			/// chosen by the constructor used, and exp and globals are kept for the calls. The
			/// function acts as a less-than test: a TRUE answer for (a b) puts a before b.
			/// </summary>
			[Serializable]
			private class sortFun : System.Collections.IComparer
			{
				private Globals globals;
				/// <summary>
				/// Left null when the primitive-function constructor is used; Compare uses that
				/// null to choose funPFA.
				/// </summary>
				private Zenletia.Kablok.Runtime.parser.sexpressions.atoms.ClosureAtom funCA = null;
				private Zenletia.Kablok.Runtime.parser.sexpressions.atoms.PrimitiveFunctionAtom funPFA = null;
				private Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp;

				public sortFun(Zenletia.Kablok.Runtime.parser.sexpressions.atoms.ClosureAtom fun, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp, Globals globals)
				{
					this.globals = globals;
					funCA = fun;
					this.exp = exp;
				}

				public sortFun(Zenletia.Kablok.Runtime.parser.sexpressions.atoms.PrimitiveFunctionAtom fun, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp, Globals globals)
				{
					this.globals = globals;
					funPFA = fun;
					this.exp = exp;
				}

				/// <summary>
				/// Returns 0 only when both arguments are the same reference. Otherwise it returns
				/// -1 when the function answers Globals.TRUE for (sexp1 sexp2) and 1 for any other
				/// answer. With a numeric less-than, comparing 2 with 5 gives -1 and comparing 5
				/// with 2 gives 1.
				/// </summary>
				public virtual int Compare(object sexp1, object sexp2)
				{
					Zenletia.Kablok.Runtime.evaluator.streams.Flowable result = null;
					if (sexp1 == sexp2) return 0;
					// When exactly one side is null, the null side counts as smaller and the
					// function is not called. A null sexp1 gives TRUE and so -1; a null sexp2
					// gives FALSE and so 1.
					if ((sexp1 == null) || (sexp2 == null))
					{
						result = (sexp1 != null)?Zenletia.Kablok.Runtime.evaluator.Globals.FALSE:Zenletia.Kablok.Runtime.evaluator.Globals.TRUE;
					}
					else if (funCA == null)
					{
						// The two elements are passed as a freshly built two-element argument
						// chain (sexp1 sexp2).
						result = funPFA.apply(new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound((Zenletia.Kablok.Runtime.parser.sexpressions.Sexp) sexp1,new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound((Zenletia.Kablok.Runtime.parser.sexpressions.Sexp) sexp2,Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil)),exp,globals);
					}
					else
					{
						result = funCA.apply(new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound((Zenletia.Kablok.Runtime.parser.sexpressions.Sexp) sexp1,new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound((Zenletia.Kablok.Runtime.parser.sexpressions.Sexp) sexp2,Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil)),exp,globals);
					}
					// Only the Globals.TRUE instance counts as true here; any other returned value
					// gives 1.
					if (result == Zenletia.Kablok.Runtime.evaluator.Globals.TRUE)
					{
						return -1;
					}
					return 1;
				}
			}
		}

		/// <summary>
		/// Answers list-ref, with the index as the first argument and the list as the second. The
		/// index must be a non-negative IntegerAtom.
		/// </summary>
		[Serializable]
		private class ListRef : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public ListRef()
			{
				parameters = 2;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (!(args.getCar() is Zenletia.Kablok.Runtime.parser.sexpressions.atoms.IntegerAtom)) throw new InvalidParameterTypeException(exp, args.getCar());
				long n = ((Zenletia.Kablok.Runtime.parser.sexpressions.atoms.IntegerAtom) args.getCar()).getValue();
				// A negative index is a value error, raised before the list is examined.
				if (n < 0) throw new InvalidParameterValueException(args.getCar(), exp);
				if (!isList(args.getCdr().getCar())) throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
				Zenletia.Kablok.Runtime.parser.sexpressions.Sexp result = args.getCdr().getCar();
				long i = 0;
				// Advances up to n cdrs while cells remain. The body is empty because the loop
				// header does all the stepping.
				for (; (i < n) && (result is ListAtom); i++, result = ((ListAtom) result).getCdr())
				{
				}
				// Succeeds only if all n steps were taken and something other than nil remains. A
				// remaining cell yields its car, so index 1 of (a b c) yields b. A remaining
				// dotted terminator is returned itself, so index 2 of (a b . c) yields c.
				if ((i == n) && (result != Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil))
				{
					if (result is ListAtom)
					{
						return ((ListAtom) result).getCar();
					}
					return result;
				}
                // Otherwise the index ran past the end. For example, index 3 of (a b) stops at nil
                // after two steps. This raises code 3320 with the index and the call expression.
                throw new PrimitiveFunctionException("3320", new object[] { args.getCar(), exp }, true);
			}

			public override string ToString()
			{
				return "list-ref";
			}
		}

		/// <summary>
		/// Answers memq. It returns the tail of the list that starts at the first element eq to the
		/// key, or nil when there is no match or the second argument is not a list.
		/// </summary>
		[Serializable]
		private class Memq : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Memq()
			{
				parameters = 2;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				Zenletia.Kablok.Runtime.parser.sexpressions.Sexp result = null;
				if (isList(args.getCdr().getCar()))
				{
					result = args.getCdr().getCar();
					// Each step compares the key with the current cell's car, so a match returns
					// the remaining list including that element: (memq 'b '(a b c)) gives (b c).
					for (; result is ListAtom; result = ((ListAtom) result).getCdr())
					{
						if (args.getCar().eq(((ListAtom) result).getCar()))
						{
							return result;
						}
					}
					// After the walk, result is the terminator, which is nil for a proper list. A
					// dotted terminator that is eq to the key is returned itself, so (memq 'c '(a
					// b . c)) gives c.
					if (args.getCar().eq(result))
					{
						return result;
					}
				}
				return Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil;
			}

			public override string ToString()
			{
				return "memq";
			}
		}

		/// <summary>
		/// Answers memv. It walks the list exactly as Memq does but compares with eql instead of
		/// eq.
		/// </summary>
		[Serializable]
		private class Memv : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Memv()
			{
				parameters = 2;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				Zenletia.Kablok.Runtime.parser.sexpressions.Sexp result = null;
				if (isList(args.getCdr().getCar()))
				{
					// The cast cannot fail, because isList has just confirmed a ListAtom.
					result = (ListAtom) args.getCdr().getCar();
					for (; result is ListAtom; result = ((ListAtom) result).getCdr())
					{
						if (args.getCar().eql(((ListAtom) result).getCar()))
						{
							return result;
						}
					}
					if (args.getCar().eql(result))
					{
						return result;
					}
				}
				return Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil;
			}

			public override string ToString()
			{
				return "memv";
			}
		}

		/// <summary>
		/// Answers member. It walks the list like Memq but compares with equalp, and a non-list
		/// second argument yields nil at once.
		/// </summary>
		[Serializable]
		private class Member : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Member()
			{
				parameters = 2;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (!(args.getCdr().getCar() is ListAtom)) return Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil;
				Zenletia.Kablok.Runtime.parser.sexpressions.Sexp result = args.getCdr().getCar();
				for (; result is ListAtom; result = ((ListAtom) result).getCdr())
				{
					if (args.getCar().equalp(((ListAtom) result).getCar()))
					{
						return result;
					}
				}
				// The terminator left after the walk is compared too. A match returns it unless it
				// is nil, so a proper list that lacks the key gives nil either way.
				if (!args.getCar().equalp(result))
				{
					return Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil;
				}
				if (result != Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil)
				{
					return result;
				}
				return Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil;
			}

			public override string ToString()
			{
				return "member";
			}
		}

		/// <summary>
		/// Answers union of two lists, each of which must be nil or proper. The first list is kept
		/// as is, shared and never copied. Each element of the second list that equalp cannot find
		/// anywhere in the growing result is pushed onto the front of that result.
		/// </summary>
		[Serializable]
		private class Union : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Union()
			{
				parameters = 2;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				// Nil passes these checks; any other non-list, or an improper list, is a type
				// error for that argument.
				if ((!(args.getCar() is ListAtom) || !((ListAtom) args.getCar()).isProper()) && (args.getCar() != Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil)) throw new InvalidParameterTypeException(exp, args.getCar());
				if ((!(args.getCdr().getCar() is ListAtom) || !((ListAtom) args.getCdr().getCar()).isProper()) && (args.getCdr().getCar() != Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil)) throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
				Zenletia.Kablok.Runtime.parser.sexpressions.Sexp result = args.getCar();
				Zenletia.Kablok.Runtime.parser.sexpressions.Sexp scndList = args.getCdr().getCar();
				for (; scndList != Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil; scndList = ((ListAtom) scndList).getCdr())
				{
					// Membership is tested against result, which already holds the earlier
					// additions, so an element repeated in the second list is added only once.
					// (union '(1 2) '(2 3 3 4)) gives (4 3 1 2), and any duplicates already in the
					// first list stay.
					if (!isIn(((ListAtom) scndList).getCar(),result))
					{
						result = new ListAtom(((ListAtom) scndList).getCar(),result);
					}
				}
				return result;
			}

			public override string ToString()
			{
				return "union";
			}
		}

		/// <summary>
		/// Answers intersection: the elements of the second list that equalp finds in the first,
		/// kept in the second list's order.
		/// </summary>
		[Serializable]
		private class Intersection : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Intersection()
			{
				parameters = 2;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				// If either argument is not a cell, the empty list included, the answer is nil
				// with no type error. Only cells go on to the properness checks.
				if (!(args.getCar() is ListAtom) || !(args.getCdr().getCar() is ListAtom))
				{
					return Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil;
				}
				if (!((ListAtom) args.getCar()).isProper()) throw new InvalidParameterTypeException(exp, args.getCar());
				if (!((ListAtom) args.getCdr().getCar()).isProper()) throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
				Zenletia.Kablok.Runtime.parser.sexpressions.Sexp result = Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil;
				Zenletia.Kablok.Runtime.parser.sexpressions.Sexp scndList = args.getCdr().getCar();
				// Trace for (intersection '(1 2 3) '(3 1 5)): 3 and 1 are found and pushed, giving
				// (1 3), and 5 is not found; the final reverse yields (3 1). Repeats in the second
				// list are kept, so '(1) with '(1 1) gives (1 1).
				for (; scndList != Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil; scndList = ((ListAtom) scndList).getCdr())
				{
					if (isIn(((ListAtom) scndList).getCar(),args.getCar()))
					{
						result = new ListAtom(((ListAtom) scndList).getCar(),result);
					}
				}
				// When nothing matched, result is nil and is returned without the ListAtom cast.
				if (result == Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil) return result;
				return ((ListAtom) result).reverse();
			}

			public override string ToString()
			{
				return "intersection";
			}
		}

		/// <summary>
		/// Answers caar through getRepeatedCar with two car steps.
		/// </summary>
		[Serializable]
		private class Caar : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Caar()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				return getRepeatedCar(args, 2, exp);
			}

			public override string ToString()
			{
				return "caar";
			}
		}

		/// <summary>
		/// Answers cadr, the second element: one cdr and then one car. Before each step it checks
		/// that it still has a cell, and it reports the value that failed.
		/// </summary>
		[Serializable]
		private class Cadr : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Cadr()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				Zenletia.Kablok.Runtime.parser.sexpressions.Sexp x = args.getCar();
				if (!(x is ListAtom)) throw new InvalidParameterTypeException(exp, x);
				x = ((ListAtom) x).getCdr();
				if (!(x is ListAtom)) throw new InvalidParameterTypeException(exp, x);
				return ((ListAtom) x).getCar();
			}

			public override string ToString()
			{
				return "cadr";
			}
		}

		/// <summary>
		/// Answers cdar, the cdr of the first element; the car step comes first, then the cdr step.
		/// </summary>
		[Serializable]
		private class Cdar : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Cdar()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				Zenletia.Kablok.Runtime.parser.sexpressions.Sexp x = args.getCar();
				if (!(x is ListAtom)) throw new InvalidParameterTypeException(exp, x);
				x = ((ListAtom) x).getCar();
				if (!(x is ListAtom)) throw new InvalidParameterTypeException(exp, x);
				return ((ListAtom) x).getCdr();
			}

			public override string ToString()
			{
				return "cdar";
			}
		}

		/// <summary>
		/// Answers cddr, the list after its first two cells. For (1 2) the result is nil, and for
		/// (1 2 . 3) it is 3.
		/// </summary>
		[Serializable]
		private class Cddr : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Cddr()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				Zenletia.Kablok.Runtime.parser.sexpressions.Sexp l = args.getCar();
				if (!(l is ListAtom)) throw new InvalidParameterTypeException(exp, l);
				l = ((ListAtom) l).getCdr();
				if (!(l is ListAtom)) throw new InvalidParameterTypeException(exp, l);
				return ((ListAtom) l).getCdr();
			}

			public override string ToString()
			{
				return "cddr";
			}
		}

		/// <summary>
		/// Answers caaar through getRepeatedCar with three car steps.
		/// </summary>
		[Serializable]
		private class Caaar : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Caaar()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				return getRepeatedCar(args, 3, exp);
			}

			public override string ToString()
			{
				return "caaar";
			}
		}

		/// <summary>
		/// Answers caadr as caar of the argument's cdr. After checking the outer cell, it wraps the
		/// cdr in a one-element argument chain and calls a fresh Caar. Caar holds no state of its
		/// own and reports its own failures with the same exp.
		/// </summary>
		[Serializable]
		private class Caadr : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Caadr()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (!(args.getCar() is ListAtom)) throw new InvalidParameterTypeException(exp, args.getCar());
				return (new Caar().apply(new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound(((ListAtom) args.getCar()).getCdr(), Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil), exp));
			}

			public override string ToString()
			{
				return "caadr";
			}
		}

		/// <summary>
		/// Answers cadar as cadr of the argument's car, delegating in the same way.
		/// </summary>
		[Serializable]
		private class Cadar : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Cadar()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (!(args.getCar() is ListAtom)) throw new InvalidParameterTypeException(exp, args.getCar());
				return (new Cadr().apply(new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound(((ListAtom) args.getCar()).getCar(), Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil), exp));
			}

			public override string ToString()
			{
				return "cadar";
			}
		}

		/// <summary>
		/// Answers caddr, the third element, as cadr of the cdr: (caddr '(1 2 3)) takes the cdr (2
		/// 3), and cadr of that gives 3.
		/// </summary>
		[Serializable]
		private class Caddr : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Caddr()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (!(args.getCar() is ListAtom)) throw new InvalidParameterTypeException(exp, args.getCar());
				return (new Cadr().apply(new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound(((ListAtom) args.getCar()).getCdr(), Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil), exp));
			}

			public override string ToString()
			{
				return "caddr";
			}
		}

		/// <summary>
		/// Answers cdaar as cdar of the car; a failure deeper down is reported against the inner
		/// value that lacked a cell.
		/// </summary>
		[Serializable]
		private class Cdaar : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Cdaar()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (!(args.getCar() is ListAtom)) throw new InvalidParameterTypeException(exp, args.getCar());
				return (new Cdar().apply(new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound(((ListAtom) args.getCar()).getCar(), Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil), exp));
			}

			public override string ToString()
			{
				return "cdaar";
			}
		}

		/// <summary>
		/// Answers cdadr as cdar of the cdr.
		/// </summary>
		[Serializable]
		private class Cdadr : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Cdadr()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (!(args.getCar() is ListAtom)) throw new InvalidParameterTypeException(exp, args.getCar());
				return (new Cdar().apply(new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound(((ListAtom) args.getCar()).getCdr(), Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil), exp));
			}

			public override string ToString()
			{
				return "cdadr";
			}
		}

		/// <summary>
		/// Answers cddar as cddr of the car.
		/// </summary>
		[Serializable]
		private class Cddar : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Cddar()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (!(args.getCar() is ListAtom)) throw new InvalidParameterTypeException(exp, args.getCar());
				return (new Cddr().apply(new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound(((ListAtom) args.getCar()).getCar(), Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil), exp));
			}

			public override string ToString()
			{
				return "cddar";
			}
		}

		/// <summary>
		/// Answers cdddr as cddr of the cdr, so (cdddr '(1 2 3 4)) gives (4).
		/// </summary>
		[Serializable]
		private class Cdddr : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Cdddr()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (!(args.getCar() is ListAtom)) throw new InvalidParameterTypeException(exp, args.getCar());
				return (new Cddr().apply(new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound(((ListAtom) args.getCar()).getCdr(), Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil), exp));
			}

			public override string ToString()
			{
				return "cdddr";
			}
		}

		/// <summary>
		/// Answers caaaar through getRepeatedCar with four car steps.
		/// </summary>
		[Serializable]
		private class Caaaar : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Caaaar()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				return getRepeatedCar(args, 4, exp);
			}

			public override string ToString()
			{
				return "caaaar";
			}
		}

		/// <summary>
		/// Answers caaadr as caaar of the cdr. Each four-letter accessor checks the outer cell with
		/// isList and delegates to the matching three-letter accessor, which goes further down in
		/// turn.
		/// </summary>
		[Serializable]
		private class Caaadr : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Caaadr()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (!isList(args.getCar())) throw new InvalidParameterTypeException(exp, args.getCar());
				return (new Caaar().apply(new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound(((ListAtom) args.getCar()).getCdr(), Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil), exp));
			}

			public override string ToString()
			{
				return "caaadr";
			}
		}

		/// <summary>
		/// Answers caadar as caadr of the car.
		/// </summary>
		[Serializable]
		private class Caadar : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Caadar()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (!isList(args.getCar())) throw new InvalidParameterTypeException(exp, args.getCar());
				return (new Caadr().apply(new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound(((ListAtom) args.getCar()).getCar(), Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil), exp));
			}

			public override string ToString()
			{
				return "caadar";
			}
		}

		/// <summary>
		/// Answers caaddr as caadr of the cdr.
		/// </summary>
		[Serializable]
		private class Caaddr : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Caaddr()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (!isList(args.getCar())) throw new InvalidParameterTypeException(exp, args.getCar());
				return (new Caadr().apply(new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound(((ListAtom) args.getCar()).getCdr(), Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil), exp));
			}

			public override string ToString()
			{
				return "caaddr";
			}
		}

		/// <summary>
		/// Answers cadaar as cadar of the car.
		/// </summary>
		[Serializable]
		private class Cadaar : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Cadaar()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (!isList(args.getCar())) throw new InvalidParameterTypeException(exp, args.getCar());
				return (new Cadar().apply(new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound(((ListAtom) args.getCar()).getCar(), Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil), exp));
			}

			public override string ToString()
			{
				return "cadaar";
			}
		}

		/// <summary>
		/// Answers cadadr as cadar of the cdr.
		/// </summary>
		[Serializable]
		private class Cadadr : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Cadadr()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (!isList(args.getCar())) throw new InvalidParameterTypeException(exp, args.getCar());
				return (new Cadar().apply(new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound(((ListAtom) args.getCar()).getCdr(), Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil), exp));
			}

			public override string ToString()
			{
				return "cadadr";
			}
		}

		/// <summary>
		/// Answers caddar as caddr of the car.
		/// </summary>
		[Serializable]
		private class Caddar : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Caddar()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (!isList(args.getCar())) throw new InvalidParameterTypeException(exp, args.getCar());
				return (new Caddr().apply(new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound(((ListAtom) args.getCar()).getCar(), Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil), exp));
			}

			public override string ToString()
			{
				return "caddar";
			}
		}

		/// <summary>
		/// Answers cadddr, the fourth element, as caddr of the cdr: (cadddr '(1 2 3 4)) takes caddr
		/// of (2 3 4) and yields 4.
		/// </summary>
		[Serializable]
		private class Cadddr : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Cadddr()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (!isList(args.getCar())) throw new InvalidParameterTypeException(exp, args.getCar());
				return (new Caddr().apply(new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound(((ListAtom) args.getCar()).getCdr(), Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil), exp));
			}

			public override string ToString()
			{
				return "cadddr";
			}
		}

		/// <summary>
		/// Answers cdaaar as cdaar of the car.
		/// </summary>
		[Serializable]
		private class Cdaaar : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Cdaaar()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (!isList(args.getCar())) throw new InvalidParameterTypeException(exp, args.getCar());
				return (new Cdaar().apply(new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound(((ListAtom) args.getCar()).getCar(), Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil), exp));
			}

			public override string ToString()
			{
				return "cdaaar";
			}
		}

		/// <summary>
		/// Answers cdaadr as cdaar of the cdr.
		/// </summary>
		[Serializable]
		private class Cdaadr : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Cdaadr()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (!isList(args.getCar())) throw new InvalidParameterTypeException(exp, args.getCar());
				return (new Cdaar().apply(new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound(((ListAtom) args.getCar()).getCdr(), Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil), exp));
			}

			public override string ToString()
			{
				return "cdaadr";
			}
		}

		/// <summary>
		/// Answers cdadar as cdadr of the car.
		/// </summary>
		[Serializable]
		private class Cdadar : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Cdadar()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (!isList(args.getCar())) throw new InvalidParameterTypeException(exp, args.getCar());
				return (new Cdadr().apply(new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound(((ListAtom) args.getCar()).getCar(), Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil), exp));
			}

			public override string ToString()
			{
				return "cdadar";
			}
		}

		/// <summary>
		/// Answers cdaddr as cdadr of the cdr.
		/// </summary>
		[Serializable]
		private class Cdaddr : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Cdaddr()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (!isList(args.getCar())) throw new InvalidParameterTypeException(exp, args.getCar());
				return (new Cdadr().apply(new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound(((ListAtom) args.getCar()).getCdr(), Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil), exp));
			}

			public override string ToString()
			{
				return "cdaddr";
			}
		}

		/// <summary>
		/// Answers cddaar as cddar of the car.
		/// </summary>
		[Serializable]
		private class Cddaar : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Cddaar()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (!isList(args.getCar())) throw new InvalidParameterTypeException(exp, args.getCar());
				return (new Cddar().apply(new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound(((ListAtom) args.getCar()).getCar(), Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil), exp));
			}

			public override string ToString()
			{
				return "cddaar";
			}
		}

		/// <summary>
		/// Answers cddadr as cddar of the cdr.
		/// </summary>
		[Serializable]
		private class Cddadr : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Cddadr()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (!isList(args.getCar())) throw new InvalidParameterTypeException(exp, args.getCar());
				return (new Cddar().apply(new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound(((ListAtom) args.getCar()).getCdr(), Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil), exp));
			}

			public override string ToString()
			{
				return "cddadr";
			}
		}

		/// <summary>
		/// Answers cdddar as cdddr of the car.
		/// </summary>
		[Serializable]
		private class Cdddar : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Cdddar()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (!isList(args.getCar())) throw new InvalidParameterTypeException(exp, args.getCar());
				return (new Cdddr().apply(new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound(((ListAtom) args.getCar()).getCar(), Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil), exp));
			}

			public override string ToString()
			{
				return "cdddar";
			}
		}

		/// <summary>
		/// Answers cddddr as cdddr of the cdr, so (cddddr '(1 2 3 4 5)) gives (5).
		/// </summary>
		[Serializable]
		private class Cddddr : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			public Cddddr()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (!isList(args.getCar())) throw new InvalidParameterTypeException(exp, args.getCar());
				return (new Cdddr().apply(new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound(((ListAtom) args.getCar()).getCdr(), Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil), exp));
			}

			public override string ToString()
			{
				return "cddddr";
			}
		}

		/// <summary>
		/// Answers map. It applies the first argument to the first elements of all the list
		/// arguments, then to their second elements, and so on, collecting the results in a new
		/// list. The lists must be proper and of equal length.
		/// </summary>
		[Serializable]
		private class Map : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			/// <summary>
			/// Passed on to each call of the mapped function.
			/// </summary>
			private Globals globals;
			/// <summary>
			/// A single stateless combiner shared by every call; it pairs one head result with the
			/// mapped rest.
			/// </summary>
			private readonly MF1 mf1 = new MF1();

			public Map(Globals globals)
			{
				this.globals = globals;
				parameters = 2;
				// The function and at least one list are required, and more lists may follow.
				opParameters = ZERO_OR_MORE;
			}
			
			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				// The function is split off, and the remaining arguments, which are the lists, are
				// mapped recursively.
				return loopForMap(args.getCar(), args.getCdr(), exp);
			}

			/// <summary>
			/// Handles one position per call and recurses on the tails, so the recursion depth
			/// grows with list length. Trace for (map f '(1 2) '(3 4)): the cars are (1 3) and the
			/// cdrs ((2) (4)); next the cars are (2 4) and the cdrs (() ()). Then every list is nil
			/// and the recursion ends with nil, giving a two-element list of f applied to 1 and 3,
			/// then to 2 and 4.
			/// </summary>
			private Zenletia.Kablok.Runtime.evaluator.streams.Flowable loopForMap(Zenletia.Kablok.Runtime.evaluator.streams.Flowable function, Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				// This is the stop condition: once any list is no longer a cell, all of them must
				// be nil at the same time. If one list is longer, or one ends in a dotted
				// terminator, PrimitiveFunctionException with code 3140 is raised with the lists
				// and exp.
				if (someKAtom(args))
				{
					if (everyNull(args))
					{
						return Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil;
					}
                    throw new PrimitiveFunctionException("3140", new object[] { args, exp }, true);
				}
				// theCars and theCdrs collect the current heads and tails of the lists. They are
				// built back to front by pushing.
				Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound walker = args, theCars = Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil, theCdrs = Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil;
				for (; walker != Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil; walker = walker.getCdr())
				{
					theCars = new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound(((ListAtom) walker.getCar()).getCar(), theCars);
				}
				for (walker = args; walker != Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil; walker = walker.getCdr())
				{
					theCdrs = new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound(((ListAtom) walker.getCar()).getCdr(), theCdrs);
				}
				// nreverse puts the heads and tails back in the order of the list arguments.
				// function.apply for the current heads is called before the recursive call runs,
				// since a receiver is evaluated before its argument. cross then joins that result
				// with the mapped rest through mf1.
				return function.apply(theCars.nreverse(), exp, globals).cross(mf1, loopForMap(function, theCdrs.nreverse(), exp));
			}

			/// <summary>
			/// Returns true as soon as one element of args fails the ListAtom test. It returns
			/// false when every element is a cell or args is empty.
			/// </summary>
			private bool someKAtom(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args)
			{
				while (args != Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil)
				{
					if (args.getCar() is ListAtom)
					{
						args = args.getCdr();
					}
					else
					{
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Returns true when every element of args is Compound.nil by reference. args is walked
			/// as a Compound chain, which is what loopForMap, its only caller, passes in.
			/// </summary>
			private bool everyNull(Zenletia.Kablok.Runtime.parser.sexpressions.Sexp args)
			{
				while (args != Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil)
				{
					if (((Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound) args).getCar() == Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil)
					{
						args = ((Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound) args).getCdr();
					}
					else
					{
						return false;
					}
				}
				return true;
			}

			public override string ToString()
			{
				return "map";
			}
			
			/// <summary>
			/// The combiner handed to cross: it conses the head result onto the mapped rest, just
			/// as Cons does.
			/// </summary>
			[Serializable]
			private class MF1 : Zenletia.Kablok.Runtime.evaluator.streams.InternalFunction
			{
				public override Flowable apply(Sexp exp, Sexp exp2)
				{
					return new ListAtom(exp, exp2);
				}
			}
		}

		/// <summary>
		/// Answers substitute-eq?. When the first argument is nil, the second is returned
		/// unchanged. Otherwise the list and the second argument go to GeneralFunctions.ksubstitute
		/// together with the value bound to eq? in the system environment.
		/// </summary>
		[Serializable]
		private class SubstituteEqP : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			private Globals globals;

			public SubstituteEqP(Globals globals)
			{
				this.globals = globals;
				parameters = 2;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (args.getCar() == Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil) return args.getCdr().getCar();
				if (!(args.getCar() is ListAtom)) throw new InvalidParameterTypeException(exp, args.getCar());
				// The predicate is looked up by name on every call rather than fixed when the
				// primitive is built. The cast requires the bound value to be a Sexp; any other
				// value throws InvalidCastException.
				return GeneralFunctions.ksubstitute((ListAtom) args.getCar(), args.getCdr().getCar(), (Sexp) globals.THE_SYSTEM_ENVIRONMENT.getValue("eq?"), exp, globals);
			}

			public override string ToString()
			{
				return "substitute-eq?";
			}
		}

		/// <summary>
		/// Answers substitute-eqv?. It works like SubstituteEqP, except that ksubstitute receives
		/// the value bound to eqv?.
		/// </summary>
		[Serializable]
		private class SubstituteEqvP : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			private Globals globals;

			public SubstituteEqvP(Globals globals)
			{
				this.globals = globals;
				parameters = 2;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (args.getCar() == Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil) return args.getCdr().getCar();
				if (!(args.getCar() is ListAtom)) throw new InvalidParameterTypeException(exp, args.getCar());
				return GeneralFunctions.ksubstitute((ListAtom) args.getCar(), args.getCdr().getCar(), (Sexp) globals.THE_SYSTEM_ENVIRONMENT.getValue("eqv?"), exp, globals);
			}

			public override string ToString()
			{
				return "substitute-eqv?";
			}
		}

		/// <summary>
		/// Answers substitute-equal?, the same again but with the value bound to equal?.
		/// </summary>
		[Serializable]
		private class SubstituteEqualP : Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction
		{
			private Globals globals;

			public SubstituteEqualP(Globals globals)
			{
				this.globals = globals;
				parameters = 2;
				opParameters = 0;
			}

			public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
			{
				if (args.getCar() == Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil) return args.getCdr().getCar();
				if (!(args.getCar() is ListAtom)) throw new InvalidParameterTypeException(exp,args.getCar());
				return GeneralFunctions.ksubstitute((ListAtom) args.getCar(),args.getCdr().getCar(),(Sexp) globals.THE_SYSTEM_ENVIRONMENT.getValue("equal?"),exp,globals);
			}

			public override string ToString()
			{
				return "substitute-equal?";
			}
		}

		/// <summary>
		/// Builds one instance of each primitive. Only Sort, Map and the three substitute
		/// primitives receive globals, since they call functions or read the system environment.
		/// </summary>
		public ListFunctions(Globals globals)
		{
			functionTable = new Zenletia.Kablok.Runtime.evaluator.primitives.PrimitiveFunction[] {
				new PairP(),
				new Cons(),
				new Car(),
				new Cdr(),
				new SetCarBan(),
				new SetCdrBan(),
				new NullP(),
				new ListP(),
				new List(),
				new ListSta(),
				new Length(),
				new Append(),
				new Reverse(),
				new Sort(globals),
				new ListRef(),
				new Memq(),
				new Memv(),
				new Member(),
				new Union(),
				new Intersection(),
				new Caar(),
				new Cadr(),
				new Cdar(),
				new Cddr(),
				new Caaar(),
				new Caadr(),
				new Cadar(),
				new Caddr(),
				new Cdaar(),
				new Cdadr(),
				new Cddar(),
				new Cdddr(),
				new Caaaar(),
				new Caaadr(),
				new Caadar(),
				new Caaddr(),
				new Cadaar(),
				new Cadadr(),
				new Caddar(),
				new Cadddr(),
				new Cdaaar(),
				new Cdaadr(),
				new Cdadar(),
				new Cdaddr(),
				new Cddaar(),
				new Cddadr(),
				new Cdddar(),
				new Cddddr(),
				new Map(globals),
				new SubstituteEqP(globals),
				new SubstituteEqvP(globals),
				new SubstituteEqualP(globals)};
			// The group keeps its own reference to globals as well.
			this.globals = globals;
		}

		/// <summary>
		/// Only a type test. Callers that must also reject the empty list compare against
		/// Compound.nil themselves.
		/// </summary>
		private static bool isList(Zenletia.Kablok.Runtime.parser.sexpressions.Sexp arg)
		{
			return arg is ListAtom;
		}

		/// <summary>
		/// Takes the car nth times, starting from the first argument. For caar on ((a b) c), the
		/// first step yields (a b) and the second yields a. Whenever the current value is not a
		/// cell, InvalidParameterTypeException reports that inner value rather than the original
		/// argument.
		/// </summary>
		private static Zenletia.Kablok.Runtime.parser.sexpressions.Sexp getRepeatedCar(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound args, int nth, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp)
		{
			Zenletia.Kablok.Runtime.parser.sexpressions.Sexp retVal;
			retVal = args.getCar();
			for (int i = 0; i < nth; i++)
			{
				if (retVal is ListAtom)
				{
					retVal = ((ListAtom) retVal).getCar();
				}
				else
				{
					throw new InvalidParameterTypeException(exp, retVal);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Membership test with equalp, used by Union and Intersection. nil gives false, and a
		/// value that is not a list is compared directly. For a list only the cars are compared, so
		/// a dotted terminator is never matched.
		/// </summary>
		private static bool isIn(Zenletia.Kablok.Runtime.parser.sexpressions.Sexp obj, Zenletia.Kablok.Runtime.parser.sexpressions.Sexp list)
		{
			if (list == Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil) return false;
			if (!(list is ListAtom)) return list.equalp(obj);
			for (; list is ListAtom; list = ((ListAtom) list).getCdr())
			{
				if (((ListAtom) list).getCar().equalp(obj))
				{
					return true;
				}
			}
			return false;
		}
	}
}
