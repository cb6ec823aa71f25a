/*
 * Implements the runtime's segment primitives as one function group whose constructor registers
 * thirty PrimitiveFunction objects in functionTable. A segment is a SegmentAtom that views a chain
 * of Compound cells from a start cell up to, but not including, an end cell, so most loops test
 * scan != end rather than scan != nil. Some operations return new SegmentAtoms that share the
 * argument's cells, such as rest, nth-rest, cons and difference. Others copy elements into fresh
 * nil-terminated chains. Primitives that call user procedures (map, iterate, sort and the
 * substitute functions) keep the Globals given to the constructor and pass it to every apply.
 * Wrong argument types raise InvalidParameterTypeException, while range and shape problems raise
 * PrimitiveFunctionException with numeric message codes.
 */
namespace Zenletia.Kablok.Runtime.evaluator.primitives
{
	using System;
	using System.Collections;
	using System.Runtime.CompilerServices;
	using System.Text;
	using Zenletia.Kablok.Runtime.evaluator.streams;
	using Zenletia.Kablok.Runtime.exceptions;
	using Zenletia.Kablok.Runtime.parser;
	using Zenletia.Kablok.Runtime.parser.sexpressions;
	using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
	using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
	
	/// <summary>
	/// Function group for segment operations; the nested primitives reach the private static isIn
	/// helpers through the enclosing class.
	/// </summary>
	[Serializable]
	public class SegmentFunctions : FunctionGroup
	{
		public SegmentFunctions(Globals globals)
		{
			// The array length must equal the number of slots assigned below; a slot left
			// unassigned would leave a null entry in functionTable.
			PrimitiveFunction[] functions = new PrimitiveFunction[30];
			functions[0] = new Cons();
			functions[1] = new Append();
			functions[2] = new Ref(this);
			functions[3] = new First();
			functions[4] = new Rest();
			functions[5] = new EmptyP();
			functions[6] = new Length();
			functions[7] = new SegmentToList();
			functions[8] = new Unique();
			functions[9] = new Flatten();
			functions[10] = new ListToSegment();
			functions[11] = new SegmentP();
			functions[12] = new Map(globals);
			functions[13] = new NthRest();
			functions[14] = new NthFirst();
			functions[15] = new Reverse();
			functions[16] = new Iterate(globals);
			functions[17] = new Intersection();
			functions[18] = new IncludesP();
			functions[19] = new Union();
			functions[20] = new Minus();
			functions[21] = new Sort(globals);
			functions[22] = new Difference();
			functions[23] = new Segment();
			functions[24] = new SegmentToHasthtable();
			functions[25] = new SegmentToHasthtableEqual();
			functions[26] = new AtSymbol();
			functions[27] = new SegSubstituteEqP(globals);
			functions[28] = new SegSubstituteEqvP(globals);
			functions[29] = new SegSubstituteEqualP(globals);
			this.functionTable = functions;
		}
		
		/// <summary>
		/// Tests for a zero fractional part by subtracting the value truncated to long: 3.0 gives
		/// 3.0 - 3 = 0 and so true, while 2.5 gives 0.5 and so false.
		/// </summary>
		public virtual bool isInteger(double number)
		{
			return (number - ((long) number) == 0);
		}
		
		/// <summary>
		/// Membership in a nil-terminated chain using equalp; Unique uses it to check the elements
		/// it has already kept.
		/// </summary>
		private static bool isIn(Sexp obj, Compound comp)
		{
			for (; comp != Compound.nil; comp = comp.getCdr())
			{
				if (comp.getCar().equalp(obj))
					return true;
			}
			return false;
		}
		
		/// <summary>
		/// Membership within a segment's range only, stopping at the end cell instead of nil;
		/// Intersection, IncludesP, Union and Minus use it.
		/// </summary>
		private static bool isIn(Sexp obj, SegmentAtom comp)
		{
			for (Compound scan = comp.getStart(); scan != comp.getEnd(); scan = scan.getCdr())
			{
				if (scan.getCar().equalp(obj))
					return true;
			}
			return false;
		}
		
		//This one returns the start of our unique segment atom; it
		// will also catch the error if the list is not proper.
		public static Flowable startOrList(Compound args)
		{
			
			if (args.getCar() is SegmentAtom)
			{
				return ((SegmentAtom)args.getCar()).getStart();
			}
			else if (args.getCar() is ListAtom)
			{
				Compound thelist = ((ListAtom)args.getCar()).toCons();
				if (!((ListAtom)args.getCar()).isProper())
				{
					throw new PrimitiveFunctionException("3200", new System.Object[]{args.getCar()}, true);
				}
				return thelist;
			}
			else if (args.getCar() == Compound.nil)
			{
				// A bare nil argument counts as an empty sequence rather than a type error; any
				// other non-list, non-segment value raises 3205.
				return Compound.nil;
			}
			else
			{
				throw new PrimitiveFunctionException("3205", new System.Object[]{args.getCar()}, true);
			}
		}
				    
		/// <summary>
		/// Wraps a nil-terminated Compound as a segment ending at nil; Iterate maps its combined
		/// result through this so each outcome becomes a segment.
		/// </summary>
		[Serializable]
		private sealed class PMRFunction:InternalFunction
		{
			public override Flowable apply(Sexp aSexp)
            {
                return new SegmentAtom((Compound)aSexp, Compound.nil);
            }
		}
		
		/// <summary>
		/// Variadic constructor: the incoming argument chain itself becomes the segment's cells,
		/// ending at nil, and no copy is made here.
		/// </summary>
		[Serializable]
		private sealed class Segment : PrimitiveFunction
		{
			public Segment():base()
			{
				parameters = ZERO_OR_MORE;
				opParameters = ZERO_OR_MORE;
			}
						
			public override Flowable apply(Compound args, Flowable exp)
			{
				return new SegmentAtom(args, Compound.nil);
			}
			
			public override System.String ToString()
			{
				return "segment";
			}
		}
		
		[Serializable]
		private sealed class Cons : PrimitiveFunction
		{
			public Cons():base()
			{
				parameters = 2;
				opParameters = 0;
			}
			
			/// <summary>
			/// Prepends the first argument in O(1): the new head cell points at the segment's start
			/// and keeps the same end, so the result shares every remaining cell with the second
			/// argument. For example, 0 onto (1 2) gives (0 1 2).
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
                if (args.getCdr().getCar() is SegmentAtom)
                {
                    SegmentAtom s2 = (SegmentAtom)args.getCdr().getCar();
                    Compound resultBegin = new Compound(args.getCar(), s2.getStart());
                    return new SegmentAtom(resultBegin, s2.getEnd());
                }
                else 
                    throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
			}

			public override System.String ToString()
			{
				return "cons-segment";
			}
		}
		
		[Serializable]
		private sealed class Append : PrimitiveFunction
		{
			public Append():base()
			{
				parameters = 2;
				opParameters = 0;
			}
			
			public override Flowable apply(Compound args, Flowable exp)
			{
				if (!(args.getCdr().getCar() is SegmentAtom))
					throw new InvalidParameterTypeException(exp, args.getCdr().getCar());				
				if (!(args.getCar() is SegmentAtom))
					throw new InvalidParameterTypeException(exp, args.getCar());

				Compound resultBegin = Compound.nil;
				Compound scan;
				// The second segment is handled first because each element is pushed onto the
				// front of resultBegin; it must already be in place when the first segment's
				// elements go in front of it. The range comes reversed, so pushing restores its
				// order: for (1 2) and (3 4), pushing 4 then 3 gives (3 4), and pushing 2 then 1
				// gives (1 2 3 4).
				for (scan = ((SegmentAtom)args.getCdr().getCar()).getStart().reverse(((SegmentAtom)args.getCdr().getCar()).getEnd()); scan != Compound.nil; scan = scan.getCdr())
				{
					resultBegin = new Compound(scan.getCar(), resultBegin);
				}
				
				for (scan = ((SegmentAtom) args.getCar()).getStart().reverse(((SegmentAtom) args.getCar()).getEnd()); scan != Compound.nil; scan = scan.getCdr())
				{
					resultBegin = new Compound(scan.getCar(), resultBegin);
				}
								
				// Both inputs are copied cell by cell, so the result ends at nil and shares no
				// cells with either argument.
				return new SegmentAtom(resultBegin, Compound.nil);
			}
			
			public override System.String ToString()
			{
				return "append-segment";
			}
		}
		
		[Serializable]
		private sealed class Ref : PrimitiveFunction
		{
			private SegmentFunctions sf;
			
			public Ref(SegmentFunctions sf):base()
			{
				parameters = 2;
				opParameters = 0;
				this.sf = sf;
			}
			
			/// <summary>
			/// Returns the element at a zero-based position; both a negative index and an index
			/// past the end raise the same 3320 error.
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
				if (args.getCar() is IntegerAtom)
				{
					long pos = ((IntegerAtom) args.getCar()).thevalue;
					if (pos < 0)
						throw new PrimitiveFunctionException("3320", new System.Object[]{args.getCar(), exp}, true);					
					else
					{
						if (args.getCdr().getCar() is SegmentAtom)
						{
							Compound scan;
							Compound end;
							// Advances until the index is used up or the end is reached. The body
							// is empty because all the work is in the loop header.
							for (scan = ((SegmentAtom) args.getCdr().getCar()).getStart(), end = ((SegmentAtom) args.getCdr().getCar()).getEnd(); (pos != 0) && (scan != end); scan = scan.getCdr(), pos--)
							{
							}
							// Both conditions are needed. For (a b c), position 2 stops on c and
							// returns it. Position 3 leaves pos at 0 but scan equal to end, which
							// is out of range.
							if (pos == 0 && scan != end)
							{
								return scan.getCar();
							}
							else
							{
								throw new PrimitiveFunctionException("3320", new System.Object[]{args.getCar(), exp}, true);
							}
						}
						else
							throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
					}
				}
				else
					throw new InvalidParameterTypeException(exp, args.getCar());				
			}
			
			public override System.String ToString()
			{
				return "segment-ref";
			}
		}
		
		[Serializable]
		private sealed class First : PrimitiveFunction
		{
			public First():base()
			{
				parameters = 1;
				opParameters = 0;
			}
			
			public override Flowable apply(Compound args, Flowable exp)
			{
                // An empty segment yields nil here rather than an error, unlike segment-rest.
                if (args.getCar() is SegmentAtom)
                    return ((SegmentAtom)args.getCar()).isEmpty() ? Compound.nil : ((SegmentAtom)args.getCar()).getStart().getCar();
                else
                    throw new InvalidParameterTypeException(exp, args.getCar());
			}

			public override System.String ToString()
			{
				return "segment-first";
			}
		}
		
		[Serializable]
		private sealed class Rest : PrimitiveFunction
		{
			public Rest():base()
			{
				parameters = 1;
				opParameters = 0;
			}

			/// <summary>
			/// Drops the first element in O(1) by starting one cell later with the same end, so the
			/// result shares cells with the argument; an empty segment raises 3140.
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
				if (args.getCar() is SegmentAtom)
				{
					if (((SegmentAtom) args.getCar()).isEmpty())
					{
						throw new PrimitiveFunctionException("3140", new System.Object[]{args.getCar(), exp}, true);
					}
					else
						return new SegmentAtom(((SegmentAtom) args.getCar()).getStart().getCdr(), ((SegmentAtom) args.getCar()).getEnd());
				}
				else
					throw new InvalidParameterTypeException(exp, args.getCar());
			}

			public override System.String ToString()
			{
				return "segment-rest";
			}
		}
		
		[Serializable]
		private sealed class EmptyP : PrimitiveFunction
		{
			public EmptyP():base()
			{
				parameters = 1;
				opParameters = 0;
			}
			
			public override Flowable apply(Compound args, Flowable exp)
			{
                if (args.getCar() is SegmentAtom)
                {
                    // Emptiness is reference identity of the start and end cells, with no walk
                    // over the elements.
                    if (((SegmentAtom)args.getCar()).getStart() != (((SegmentAtom) args.getCar()).getEnd()))
                        return Globals.FALSE;
                    return Globals.TRUE;
                }
                else
                    throw new InvalidParameterTypeException(exp, args.getCar());
			}

			public override System.String ToString()
			{
				return "empty-segment?";
			}
		}
		
		[Serializable]
		private sealed class Length:PrimitiveFunction
		{
			public Length():base()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Flowable apply(Compound args, Flowable exp)
			{
				if (args.getCar() is SegmentAtom)
				{
					long acc = 0;
					Compound scanning = ((SegmentAtom) args.getCar()).getStart();
					Compound endarray = ((SegmentAtom) args.getCar()).getEnd();
					// A segment whose start is nil is counted as 0 without walking; otherwise the
					// loop counts cells until the end cell, so (a b) gives 2.
					if (scanning != Compound.nil)
					{
						for (; scanning != endarray; scanning = scanning.getCdr(), acc++)
						{
						}
					}
					return new IntegerAtom(acc);
				}
				else
					throw new InvalidParameterTypeException(exp, args.getCar());
			}

			public override System.String ToString()
			{
				return "segment-length";
			}
		}
		
		[Serializable]
		private sealed class SegmentToList : PrimitiveFunction
		{
			public SegmentToList():base()
			{
				parameters = 1;
				opParameters = 0;
			}
			
			public override Flowable apply(Compound args, Flowable exp)
			{
				Sexp seg = args.getCar();
				if (seg is SegmentAtom)
				{
					Compound scan = ((SegmentAtom) seg).getStart();
					Compound end = ((SegmentAtom) seg).getEnd();
					Sexp acc = Compound.nil;
					for (; scan != end; scan = scan.getCdr())
					{                       
						acc = new ListAtom(scan.getCar(), acc);
					}
					// When the segment is empty, acc is still the nil Compound and cannot be cast
					// to ListAtom, so it is returned directly; otherwise the list, built back to
					// front, is reversed into segment order.
					if (acc == Compound.nil)					
						return acc;
					else                     
						return ((ListAtom)acc).reverse();
				}
				else
					throw new InvalidParameterTypeException(exp, seg);
			}

			public override System.String ToString()
			{
				return "segment->list";
			}
		}
		
		[Serializable]
		private sealed class Unique : PrimitiveFunction
		{
			public Unique():base()
			{
				parameters = 1;
				opParameters = 0;
			}
			
			/// <summary>
			/// Keeps the first occurrence of each equalp-equal element in its original order. acc
			/// is built reversed and searched on each step, then nreversed, so (a b a c) gives (a b
			/// c). The cost is quadratic in the length.
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
				Sexp ths = args.getCar();
				if (ths is SegmentAtom)
				{
					Compound it = ((SegmentAtom) ths).getStart();
					Compound itend = ((SegmentAtom) ths).getEnd();
					Compound acc = Compound.nil;
					for (; it != itend; it = it.getCdr())
					{
						Sexp curr = it.getCar();
						if (!isIn(curr, acc))
						{
							acc = new Compound(curr, acc);
						}
					}
					return new SegmentAtom(acc.nreverse(), Compound.nil);
				}
				else
					throw new InvalidParameterTypeException(exp, ths);
			}

			public override System.String ToString()
			{
				return "segment-unique";
			}
		}
		
		[Serializable]
		private sealed class Flatten:PrimitiveFunction
		{
			public Flatten():base()
			{
				parameters = 1;
				opParameters = 0;
			}
			
			/// <summary>
			/// Flattens nested segments to any depth. Elements that are not segments, including
			/// lists, are kept as single elements: (1 [2 [3]] 4) gives (1 2 3 4).
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
				if (args.getCar() is SegmentAtom)
				{
					Compound seg = ((SegmentAtom) args.getCar()).getStart();
					Compound end = ((SegmentAtom) args.getCar()).getEnd();
					Compound acc = Compound.nil;
					SegmentAtom tempSeg = null;
					Compound mini = null, tempEnd = null;
					// An empty segment is returned as the same object rather than as a fresh empty
					// segment.
					if (seg == end)
					{
						return (SegmentAtom) args.getCar();
					}
					for (; seg != end; seg = seg.getCdr())
					{
						if (seg.getCar() is SegmentAtom)
						{
							// Recursion goes through apply with a one-element argument chain, so
							// an inner segment is fully flattened before its elements are pushed
							// onto acc.
							tempSeg = (SegmentAtom) apply(new Compound(seg.getCar(), Compound.nil), exp);
							mini = tempSeg.getStart();
							tempEnd = tempSeg.getEnd();
							tempSeg = null;
							for (; mini != tempEnd; mini = mini.getCdr())
							{
								acc = new Compound(mini.getCar(), acc);
							}
						}
						else
						{
							acc = new Compound(seg.getCar(), acc);
						}
					}
					return new SegmentAtom(acc.nreverse(), Compound.nil);
				}
				else
					throw new InvalidParameterTypeException(exp, args.getCar());
			}
			
			public override System.String ToString()
			{
				return "segment-flatten";
			}
		}
		
		[Serializable]
		private sealed class ListToSegment : PrimitiveFunction
		{
			public ListToSegment():base()
			{
				parameters = 1;
				opParameters = 0;
			}
			
			/// <summary>
			/// Copies the elements of a proper list into a fresh segment ending at nil. A nil
			/// argument gives an empty segment whose start and end are both nil.
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
				Sexp ths = args.getCar();
				if (ths is ListAtom)
				{
					Sexp scan = ths;
					Compound result = Compound.nil;
					do 
					{
						// A dotted tail is found when the cdr is neither a ListAtom nor nil; the
						// error then reports that tail value.
						if (scan is ListAtom)
						{
							result = new Compound(((ListAtom) scan).getCar(), result);
							scan = ((ListAtom) scan).getCdr();
						}
						else
							throw new InvalidParameterTypeException(exp, scan);
					}
					while (scan != Compound.nil);
					return new SegmentAtom(result.nreverse(), Compound.nil);
				}
				else if (ths == Compound.nil)
				{
					return new SegmentAtom(Compound.nil, Compound.nil);
				}
				else
					throw new InvalidParameterTypeException(exp, ths);
			}

			public override System.String ToString()
			{
				return "list->segment";
			}
		}
		
		[Serializable]
		private sealed class SegmentP : PrimitiveFunction
		{
			public SegmentP():base()
			{
				parameters = 1;
				opParameters = 0;
			}
			
			public override Flowable apply(Compound args, Flowable exp)
			{
				return (!(args.getCar() is SegmentAtom)?Globals.FALSE:Globals.TRUE);
			}

			public override System.String ToString()
			{
				return "segment?";
			}
		}
		
		/// <summary>
		/// Applies a procedure element-wise across one or more segments (first argument is the
		/// procedure) and returns the combined outcomes as segments.
		/// </summary>
		[Serializable]
		private sealed class Map:PrimitiveFunction
		{
			private Globals globals;
			
			public Map(Globals globals):base()
			{
				parameters = 2;
				opParameters = ZERO_OR_MORE;
				this.globals = globals;
			}
			
			/// <summary>
			/// Compares corresponding cars by reference along both chains. It returns 1 if every
			/// pair matches, 0 if none do and -1 if they are mixed, so cars (a b) against (a x)
			/// give -1.
			/// </summary>
			private int firstElementsMatch(Compound start, Compound end)
			{
				bool truth = start.getCar() == end.getCar();
				start = start.getCdr();
				end = end.getCdr();
				while (start != Compound.nil)
				{
					if ((start.getCar() == end.getCar()) != truth)
						return - 1;
					start = start.getCdr();
					end = end.getCdr();					
				}
				return ((!(truth))?0:1);
			}
			
			public override Flowable apply(Compound args, Flowable exp)
			{
                // With exactly one segment argument, fmap is used; it applies the procedure to
                // each element of the segment's value.
                if (args.getCdr().getCdr() == Compound.nil && args.getCdr().getCar() is SegmentAtom)
                {
                    return fmap(args.getCar(), ((SegmentAtom)args.getCdr().getCar()).segmentValue());
                }
				
				Compound dimension = Compound.nil;
				Compound fs = Compound.nil;
				Compound segments = args.getCdr();
                                
                // Builds two parallel chains: dimension holds each segment's current cursor and fs
                // holds its end cell. A nil argument counts as an empty segment whose cursor and
                // end are both nil.
                while (segments != Compound.nil)
                {
                    //else, we will use the mapS loop.
                    if (segments.getCar() is SegmentAtom)
                    {
                        //segments were not in the map functions at first, 
                        // but this should work for other dimensions also
                        dimension = new Compound(((SegmentAtom) segments.getCar()).getStart(), dimension);
                        fs = new Compound(((SegmentAtom) segments.getCar()).getEnd(), fs);
                    }
                    else if (segments.getCar() == Compound.nil)
                    {
                        dimension = new Compound(Compound.nil, dimension);
                        fs = new Compound(Compound.nil, fs);
                    }
                    else
                        throw new InvalidParameterTypeException(exp, segments.getCar());
                    segments = segments.getCdr();
                }
				
				// Both chains were built by prepending, so they are nreversed back to argument
				// order before the loop; MSF then wraps each combined outcome chain as a segment.
				return mapSegmentLoop(args.getCar(), dimension.nreverse(), fs.nreverse()).map(new MSF());               				
			}
					
			/// <summary>
			/// input is the fresh cursor chain from apply, so advancing cursors with setCar changes
			/// only that chain, never the segments' own cells.
			/// </summary>
			private Flowable mapSegmentLoop(Sexp fun, Compound input, Compound fs)
			{
				Stack acc = new Stack();
                Compound scan;
                object[] args;
				while (true)
				{
					// Stops when any cursor has reached its end. If only some have, the segments
					// differ in length and 3225 is raised; if all have, the loop ends normally.
					if ((this.some(input, fs) == true) && (this.every(input, fs) == false))
					{
						args = new System.Object[]{input.Length().ToString(), fs.Length().ToString()};
						throw new PrimitiveFunctionException("3225", args, true);
					}
					else if (this.some(input, fs) == true)
						break;
					//for the new progress notification system, no tick here.
					scan = Compound.nil;
					// Gathers the current car of each segment into one argument chain, built
					// reversed and nreversed before the call.
					for (Compound scanning = input; scanning != Compound.nil; scanning = scanning.getCdr())
					{
						scan = new Compound(((Compound) scanning.getCar()).getCar(), scan);
					}
					// The system indicator is passed as the expression; if it comes back as the
					// value, the call produced no value and 4020 reports the procedure and its
					// arguments.
					object value = fun.apply(scan.nreverse(), SymbolTable.KABLOK_SYSTEM_INDICATOR, globals);
					if (value == SymbolTable.KABLOK_SYSTEM_INDICATOR)
					{
                        args = new String[1];
						args[0] = new StringBuilder().Append(fun.ToString()).Append(' ').Append(scan.ToString()).ToString();
						throw new ExpressionException("4020", args, true);
					}
					acc.Push(value);
					// Advances every cursor one cell, keeping all segments in step.
					for (Compound scanning = input; scanning != Compound.nil; scanning = scanning.getCdr())
					{
						scanning.setCar(((Compound) scanning.getCar()).getCdr());
					}
				}
				// Values are popped last first and each is crossed with consFunc onto the result
				// built so far, so the final chain lists outcomes in the original element order.
				Flowable result = Compound.nil;
				while (acc.Count > 0)
				{
					result = ((Flowable) acc.Pop()).cross(Compound.consFunc, result);
				}
				return result;
			}
			
			/// <summary>
			/// True when any cursor is eq to its matching end. Empty chains give false.
			/// </summary>
			private bool some(Compound s1, Compound s2)
			{
				for (; s1 != Compound.nil && s2 != Compound.nil; s1 = s1.getCdr(), s2 = s2.getCdr())
				{
					if (s1.getCar().eq(s2.getCar()))
						return true;
				}				
				return false;
			} // end of some
			
			/// <summary>
			/// True when every cursor is eq to its matching end. Empty chains give true.
			/// </summary>
			private bool every(Compound s1, Compound s2)
			{
				for (; s1 != Compound.nil && s2 != Compound.nil; s1 = s1.getCdr(), s2 = s2.getCdr())
				{
					if (!s1.getCar().eq(s2.getCar()))
						return false;
				}
				return true;
			}
			
			/// <summary>
			/// Maps over a nil-terminated element chain. Singleton results are collected in reverse
			/// in result; the first multi-valued result switches to crossing it with the mapped
			/// remainder, and that branch returns.
			/// </summary>
			private Flowable fmap(Flowable funct, Compound l)
			{
                //Probably the fastest way to return an empty list.
                if (l == Compound.nil)
                { return new SegmentAtom(l, l); }
                bool last = false;
                Sexp result = Compound.nil;
                do
                {
                    Compound argl = new Compound(l.getCar(), Compound.nil);
                    Flowable result2 = funct.apply(argl, null, globals);
                    // A singleton value is stored directly; anything else needs the cross path
                    // below so that each of its values combines with the rest of the mapping.
                    if (result2.isSingletonStream())
                    {
                        result = new Compound((Sexp) result2, (Compound) result);
                    }
                    else
                    {
                        
                        //If this method returned a segment (which is what we would expect,
                        // given that it often returns a segment), we should cross the initial result with the 
                        // mapleft/observe recursion.
                        
                        Flowable crossed = result2.cross(new MapInternalFunc(), this.fmap(funct, l.getCdr()));
                        // result holds earlier values nearest first, so crossing them on front one
                        // at a time puts them back in their original order ahead of crossed.
                        for (; result != Compound.nil; result = ((Compound) result).getCdr())
                            crossed = ((Compound) result).getCar().cross(new MapInternalFunc(), crossed);
                        return crossed;

                    }
                    if (l.getCdr() == Compound.nil)
                    { last = true; }
                    else
                    { l = l.getCdr(); }
                }
                while (!last);
                // Reached only when every result was a singleton; nreverse restores element order.
                return new SegmentAtom(((Compound)result).nreverse(), Compound.nil);
			}
			
			public override System.String ToString()
			{
				return "map-segment";
			}

            /// <summary>
            /// Turns each nil-terminated outcome chain from mapSegmentLoop into a segment ending at
            /// nil.
            /// </summary>
            [Serializable]
            private sealed class MSF : InternalFunction
            {
                public override Flowable apply(Sexp v)
                {
                    return new SegmentAtom((Compound)v, Compound.nil);
                }
            }

            [Serializable]
            private class MapInternalFunc : InternalFunction
            {
                /// <summary>
                /// Prepends sp1 to the tail. A segment tail contributes its start and the new
                /// segment ends at nil, as every segment fmap builds does; any other tail is used
                /// as a plain Compound.
                /// </summary>
                public override Flowable apply(Sexp sp1, Sexp sp2)
                {
                    if (sp2 is SegmentAtom)
                    {
                        return new SegmentAtom(new Compound(sp1, ((SegmentAtom)sp2).getStart()), Compound.nil);
                    }
                    else
                    {
                        return new SegmentAtom(new Compound(sp1, (Compound)sp2), Compound.nil);
                    }
                }
            }
		}
		
		[Serializable]
		private sealed class NthRest:PrimitiveFunction
		{
			public NthRest():base()
			{
				parameters = 2;
				opParameters = 0;
			}

			/// <summary>
			/// Skips up to p elements and shares the remaining cells. An index past the end gives
			/// an empty segment rather than an error: 5 on (a b c) yields ().
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
				Sexp pos = args.getCar();
				if (pos is IntegerAtom)
				{
					long p = ((IntegerAtom) pos).thevalue;
					if (p >= 0)
					{
						Sexp seg = args.getCdr().getCar();
						if (seg is SegmentAtom)
						{
							Compound scan = ((SegmentAtom) seg).getStart();
							for (; p > 0 && scan != ((SegmentAtom) seg).getEnd(); p--, scan = scan.getCdr())
							{
							}
							return new SegmentAtom(scan, ((SegmentAtom) seg).getEnd());
						}
						else
							throw new InvalidParameterTypeException(exp, seg);
					}
					else
						throw new PrimitiveFunctionException("3320", new System.Object[]{pos, exp}, true);
				}
				else
					throw new InvalidParameterTypeException(exp, pos);
			}

			public override System.String ToString()
			{
				return "segment-nth-rest";
			}
		}
		
		[Serializable]
		private sealed class NthFirst : PrimitiveFunction
		{
			public NthFirst():base()
			{
				parameters = 2;
				opParameters = 0;
			}

			/// <summary>
			/// Copies at most the first p elements into a fresh segment. 0 gives an empty segment
			/// and p past the length copies the whole segment, so 2 on (a b c) yields (a b).
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
				Sexp pos = args.getCar();
				if (pos is IntegerAtom)
				{
					long p = ((IntegerAtom) pos).thevalue;
					if (p >= 0)
					{
						Sexp seg = args.getCdr().getCar();
						if (seg is SegmentAtom)
						{
							Compound scan = ((SegmentAtom) seg).getStart();
							Compound end = ((SegmentAtom) seg).getEnd();
							Compound acc = Compound.nil;
							for (; p > 0 && scan != end; p--, scan = scan.getCdr())
							{
								acc = new Compound(scan.getCar(), acc);
							}
							return new SegmentAtom(acc.nreverse(), Compound.nil);
						}
						else
							throw new InvalidParameterTypeException(exp, seg);
					}
					else
						throw new PrimitiveFunctionException("3320", new System.Object[]{pos, exp}, true);
				}
				else
					throw new InvalidParameterTypeException(exp, pos);
			}

			public override System.String ToString()
			{
				return "segment-nth-first";
			}
		}
		
		[Serializable]
		private sealed class Reverse : PrimitiveFunction
		{
			public Reverse():base()
			{
				parameters = 1;
				opParameters = 0;
			}
			
			public override Flowable apply(Compound args, Flowable exp)
			{
				Sexp seg = args.getCar();
				if (seg is SegmentAtom)
				{
					Compound start = ((SegmentAtom) seg).getStart();
					// The range up to the end cell is reversed into a chain that the new segment
					// treats as ending at nil.
					return new SegmentAtom(start.reverse(((SegmentAtom) seg).getEnd()), Compound.nil);
				}
				else
					throw new InvalidParameterTypeException(exp, seg);
			}

			public override System.String ToString()
			{
				return "segment-reverse";
			}
		}
		
		[Serializable]
		private sealed class Iterate:PrimitiveFunction
		{
			private Globals globals;
			
			public Iterate(Globals globals):base()
			{
				parameters = 3;
				opParameters = 1;
				this.globals = globals;
			}

			/// <summary>
			/// Arguments are the procedure, the first value, the last value and an optional step.
			/// The procedure is called on each value from first up to and including last, and each
			/// outcome becomes a segment.
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
				if (args.getCdr().getCar() is RealNumberAtom)
				{
					if (args.getCdr().getCdr().getCar() is RealNumberAtom)
					{
						RealNumberAtom step;
						// A supplied step must be a number greater than zero; without one the step
						// is the integer 1.
						if (args.getCdr().getCdr().getCdr() != Compound.nil)
						{
							if (args.getCdr().getCdr().getCdr().getCar() is RealNumberAtom)
							{
								step = (RealNumberAtom) args.getCdr().getCdr().getCdr().getCar();
								if (step.doubleValue() <= 0)
									throw new InvalidParameterValueException(args.getCdr().getCdr().getCdr().getCar(), exp);
							}
							else 
								throw new InvalidParameterValueException(args.getCdr().getCdr().getCdr().getCar(), exp);
						}
						else
						{
							step = new IntegerAtom(1);
						}
						Sexp proc = args.getCar();
						// A copy is taken because the counter is changed in place with setValue on
						// each pass.
						RealNumberAtom first = ((RealNumberAtom) args.getCdr().getCar()).getCopy();
						// With a non-integer step the counter becomes a FloatAtom so it can hold
						// the fractional sums that such a step produces.
						if (first is IntegerAtom && !(step is IntegerAtom))
							first = new FloatAtom(first.doubleValue());
						double last = ((RealNumberAtom) args.getCdr().getCdr().getCar()).doubleValue();
						// Caps the estimated call count at int.MaxValue. First 1, last 10 and step
						// 2 give 9/2 + 1 = 5.5, and the loop calls with 1, 3, 5, 7 and 9. When
						// last is below first, the loop never runs.
						if ((last - first.doubleValue()) / step.doubleValue() + 1 <= 2147483647)
						{
							Stack acc = new Stack();
							while (first.doubleValue() <= last)
							{
								//for the new progress notification system, no tick here
								acc.Push(proc.apply(new Compound(first.getCopy(), Compound.nil), exp, globals));
								first.setValue(first.doubleValue() + step.doubleValue());
							}
							Flowable result = Compound.nil;
							while (acc.Count > 0)
							{
								// Same stack and cross combination as in map, keeping outcomes in
								// call order.
								result = ((Flowable) acc.Pop()).cross(Compound.consFunc, result);
							}
							return result.map(new PMRFunction());
						}
						else
							throw new InvalidParameterValueException(new FloatAtom((last - first.doubleValue()) / step.doubleValue() + 1), exp);
					}
					else
						throw new InvalidParameterTypeException(exp, args.getCdr().getCdr().getCar());
				}
				else
					throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
			}
			
			public override System.String ToString()
			{
				return "segment-iterate";
			}
		}
		
		[Serializable]
		private sealed class Intersection:PrimitiveFunction
		{
			public Intersection():base()
			{
				parameters = 2;
				opParameters = 0;
			}

			/// <summary>
			/// Keeps the elements of the first segment found by equalp in the second, in the
			/// first's order and with the first's duplicates, so (a b a c) and (a c) give (a a c).
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
				if (args.getCar() is SegmentAtom)
				{
					if (args.getCdr().getCar() is SegmentAtom)
					{
						Compound seg1 = ((SegmentAtom) args.getCar()).getStart();
						Compound end = ((SegmentAtom) args.getCar()).getEnd();
						Compound acc = Compound.nil;
						SegmentAtom seg2 = (SegmentAtom) args.getCdr().getCar();
						for (; seg1 != end; seg1 = seg1.getCdr())
						{
							if (isIn(seg1.getCar(), seg2))
								acc = new Compound(seg1.getCar(), acc);
						}
						return new SegmentAtom(acc.nreverse(), Compound.nil);
					}
					else
						throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
				}
				else
					throw new InvalidParameterTypeException(exp, args.getCar());
			}
			
			public override System.String ToString()
			{
				return "segment-intersection";
			}
		}
		
		[Serializable]
		private sealed class IncludesP : PrimitiveFunction
		{
			public IncludesP():base()
			{
				parameters = 2;
				opParameters = 0;
			}
			
			public override Flowable apply(Compound args, Flowable exp)
			{
				Sexp s = args.getCar();
				Sexp se = args.getCdr().getCar();
				if (se is SegmentAtom)
				{
					// Membership uses equalp over the segment's range, not reference identity.
					if (isIn(s, (SegmentAtom) se))
						return Globals.TRUE;
					else
						return Globals.FALSE;
				}
				else
					throw new InvalidParameterTypeException(exp, se);
			}
			
			public override System.String ToString()
			{
				return "segment-includes?";
			}
		}
		
		[Serializable]
		private sealed class Union : PrimitiveFunction
		{
			public Union():base()
			{
				parameters = 2;
				opParameters = 0;
			}

			/// <summary>
			/// Starts from a copy of the second segment and prepends each first-segment element
			/// missing from the second. The new elements appear in reverse encounter order ahead of
			/// it, so (x y) with (z) gives (y x z). Duplicates within the first are not removed.
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
				if (args.getCar() is SegmentAtom)
				{
					if (args.getCdr().getCar() is SegmentAtom)
					{
						Compound acc = ((SegmentAtom) args.getCdr().getCar()).getCopy().getStart();
						Compound seg1 = ((SegmentAtom) args.getCar()).getStart();
						Compound end = ((SegmentAtom) args.getCar()).getEnd();
						SegmentAtom seg2 = (SegmentAtom) args.getCdr().getCar();
						for (; seg1 != end; seg1 = seg1.getCdr())
						{
							if (!isIn(seg1.getCar(), seg2))
								acc = new Compound(seg1.getCar(), acc);
						}
						return new SegmentAtom(acc, Compound.nil);
					}
					else
						throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
				}
				else
					throw new InvalidParameterTypeException(exp, args.getCar());
			}
			
			public override System.String ToString()
			{
				return "segment-union";
			}
		}

		[Serializable]
		private sealed class Minus:PrimitiveFunction
		{
			public Minus():base()
			{
				parameters = 2;
				opParameters = 0;
			}
			
			/// <summary>
			/// Keeps the elements of the first segment not found by equalp in the second,
			/// preserving order: (a b c) minus (b) gives (a c).
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
				Sexp seg1 = args.getCar();
				Sexp seg2 = args.getCdr().getCar();
				if (seg1 is SegmentAtom)
				{
					if (seg2 is SegmentAtom)
					{
						Compound seg1Start = ((SegmentAtom) seg1).getStart();
						Compound seg1End = ((SegmentAtom) seg1).getEnd();
						Compound acc = Compound.nil;
						SegmentAtom seg2Atom = (SegmentAtom) seg2;
						for (; seg1Start != seg1End; seg1Start = seg1Start.getCdr())
						{
							Sexp curr = seg1Start.getCar();
							if (!isIn(curr, seg2Atom))
								acc = new Compound(curr, acc);
						}
						return new SegmentAtom(acc.nreverse(), Compound.nil);
					}
					else
						throw new InvalidParameterTypeException(exp, seg2);
                }
                else
                    throw new InvalidParameterTypeException(exp, seg1);
			}

			public override System.String ToString()
			{
				return "segment-minus";
			}
		}
		
		[Serializable]
		private sealed class Sort:PrimitiveFunction
		{
            private Globals globals;
			
			public Sort(Globals globals):base()
			{
				parameters = 2;
				opParameters = 0;
                this.globals = globals;
			}

			/// <summary>
			/// Sorts with a user predicate that must be a closure or a primitive function. Elements
			/// are copied into an ArrayList, sorted there, then relinked into a fresh chain ending
			/// at nil.
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
				if (args.getCar() is SegmentAtom)
				{
					if ((args.getCdr().getCar() is ClosureAtom) || (args.getCdr().getCar() is PrimitiveFunctionAtom))
					{
						ArrayList toSort = new ArrayList();
						Compound scanA = ((SegmentAtom) args.getCar()).getStart();
						for (; scanA != ((SegmentAtom) args.getCar()).getEnd(); scanA = scanA.getCdr())
						{
							toSort.Add(scanA.getCar());
						}
						if (args.getCdr().getCar() is ClosureAtom)
						{
							toSort.Sort(new sortFun((ClosureAtom) args.getCdr().getCar(), exp, globals));
						}
						else
						{
							toSort.Sort(new sortFun((PrimitiveFunctionAtom) args.getCdr().getCar(), exp, globals));
						}
						scanA = Compound.nil;
						// Walking the sorted list from the back and prepending each item yields
						// ascending order with no final reversal.
						for (int i = toSort.Count - 1; i >= 0; i--)
						{
							scanA = new Compound((Sexp) toSort[i], scanA);
						}
						return new SegmentAtom(scanA, Compound.nil);	
					}
					else
						throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
				}
				else
					throw new InvalidParameterTypeException(exp, args.getCar());
			}
			
			public override System.String ToString()
			{
				return "segment-sort";
			}

            /// <summary>
            /// Adapts a two-argument Kablok predicate to IComparer. Exactly one of funCA and funPFA
            /// is set, depending on which constructor was used.
            /// </summary>
            [Serializable]
            private sealed class sortFun : System.Collections.IComparer
            {
                private Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp;
                private Zenletia.Kablok.Runtime.parser.sexpressions.atoms.ClosureAtom funCA = null;
                private Zenletia.Kablok.Runtime.parser.sexpressions.atoms.PrimitiveFunctionAtom funPFA = null;
                private Globals globals;

                public sortFun(Zenletia.Kablok.Runtime.parser.sexpressions.atoms.ClosureAtom fun, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp, Globals globals)
                    : base()
                {
                    funCA = fun;
                    this.exp = exp;
                    this.globals = globals;
                }

                public sortFun(Zenletia.Kablok.Runtime.parser.sexpressions.atoms.PrimitiveFunctionAtom fun, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp, Globals globals)
                    : base()
                {
                    funPFA = fun;
                    this.exp = exp;
                    this.globals = globals;
                }

                /// <summary>
                /// Identical references compare equal and null sorts first. Otherwise the predicate
                /// is called on (a b): a TRUE result puts a first, and any other value puts b
                /// first. Distinct elements never compare as 0, so the ArrayList sort is unstable.
                /// </summary>
                public int Compare(Object sexp1, Object sexp2)
                {
                    if (sexp1 == sexp2)
                    {
                        return 0;
                    }
                    else if (sexp1 == null)
                    {
                        return -1;
                    }
                    else if (sexp2 == null)
                    {
                        return 1;
                    }

                    Flowable value = null;

                    if (funCA == null)
                    {
                        value = funPFA.apply(new Compound((Sexp)sexp1, new Compound((Sexp)sexp2, Compound.nil)), exp, globals);
                    }
                    else
                    {
                        value = funCA.apply(new Compound((Sexp)sexp1, new Compound((Sexp)sexp2, Compound.nil)), exp, globals);
                    }

                    if (value == Globals.TRUE && value != Compound.nil)
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                }

            }
		}

		[Serializable]
		private sealed class Difference:PrimitiveFunction
		{
			public Difference():base()
			{
				parameters = 2;
				opParameters = 0;
			}
			
			/// <summary>
			/// Removes a trailing match: returns the part of the first segment before the point
			/// where its remainder equals the second segment element by element. (a b c d) less (c
			/// d) gives (a b) and shares cells with the first.
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
				if (args.getCar() is SegmentAtom)
				{
					if (args.getCdr().getCar() is SegmentAtom)
					{
						Compound minuend = ((SegmentAtom) args.getCar()).getStart();
						Compound minuendEnd = ((SegmentAtom) args.getCar()).getEnd();
						Compound subtrahend = ((SegmentAtom) args.getCdr().getCar()).getStart();
						Compound subtrahendEnd = ((SegmentAtom) args.getCdr().getCar()).getEnd();
						// Checks each position, including the end cell itself, where an empty
						// second segment matches. Reaching the end without a match raises
						// InvalidParameterValueException, so (a b) less (x) fails.
						for (; !isSegmentSuffix(minuend, minuendEnd, subtrahend, subtrahendEnd); minuend = minuend.getCdr())
						{
							if (minuend.eq(minuendEnd))
								throw new InvalidParameterValueException(args.getCdr().getCar(), exp);
						}
						return new SegmentAtom(((SegmentAtom) args.getCar()).getStart(), minuend);
					}
					else
						throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
				}
				else
					throw new InvalidParameterTypeException(exp, args.getCar());
			}
			
			/// <summary>
			/// True only when the remainder of the first range and the whole second range have the
			/// same length and equalp elements at every position.
			/// </summary>
			private bool isSegmentSuffix(Compound segment1Start, Compound segment1End, Compound segment2Start, Compound segment2End)
			{
				while (segment1Start != segment1End)
				{
					if (segment2Start == segment2End)
						return false;
					if (!segment1Start.getCar().equalp(segment2Start.getCar()))
						return false;
					segment1Start = segment1Start.getCdr();
					segment2Start = segment2Start.getCdr();					
				}
				return (segment2Start == segment2End);
			}
			
			public override System.String ToString()
			{
				return "segment-difference";
			}
		}
		
		[Serializable]
		private sealed class SegmentToHasthtable:PrimitiveFunction
		{
			public SegmentToHasthtable():base()
			{
				parameters = 1;
				opParameters = 0;
			}

			/// <summary>
			/// Each element must be a list; its car becomes the key and its cdr the value, so (k 1
			/// 2) stores key k with value (1 2). Any non-list element raises a type error.
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
				if (args.getCar() is SegmentAtom)
				{
					Compound scan = ((SegmentAtom) args.getCar()).getStart();
					Khash toret = new Khash(1);
					for (; scan != ((SegmentAtom) args.getCar()).getEnd(); scan = scan.getCdr())
					{
						if (scan.getCar() is ListAtom)
						{
							toret.put(((ListAtom) scan.getCar()).getCar(), ((ListAtom) scan.getCar()).getCdr());
						}
						else
							throw new InvalidParameterTypeException(exp, scan.getCar());
					}
					return toret;
				}
				else
					throw new InvalidParameterTypeException(exp, args.getCar());
			}

			public override System.String ToString()
			{
				return "segment->hashtable";
			}
		}
		
		[Serializable]
		private sealed class SegmentToHasthtableEqual:PrimitiveFunction
		{
			public SegmentToHasthtableEqual():base()
			{
				parameters = 1;
				opParameters = 0;
			}
			
			/// <summary>
			/// Builds a Khash with the same key and value rule as segment-&gt;hashtable but passes
			/// 2 to its constructor instead of 1.
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
				Sexp aux = args.getCar();
				if (aux is SegmentAtom)
				{
					Compound scan = ((SegmentAtom) aux).getStart();
					Compound end = ((SegmentAtom) aux).getEnd();
					Khash toret = new Khash(2);					
					for (; scan != end; scan = scan.getCdr())
					{
						Sexp scanCar = scan.getCar();
						if (scanCar is ListAtom)
						{
							toret.put(((ListAtom) scanCar).getCar(), ((ListAtom) scanCar).getCdr());
						}
						else
							throw new InvalidParameterTypeException(exp, scanCar);
					}
					return toret;
				}
				else
					throw new InvalidParameterTypeException(exp, aux);
			}
			
			public override System.String ToString()
			{
				return "segment->hashtable-equal";
			}
		}
		
		[Serializable]
		private sealed class AtSymbol:PrimitiveFunction
		{
			public AtSymbol():base()
			{
				parameters = ZERO_OR_MORE;
				opParameters = 0;
			}
			

			/// <summary>
			/// Splices its first argument in front of the remaining arguments. A segment or list
			/// contributes its elements, nil contributes nothing, and any other value is consed on
			/// as a single element.
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
				Sexp seg = args.getCar();
				Compound s2 = args.getCdr();
				if (seg is SegmentAtom)
					return appendSegment((SegmentAtom) seg, s2);
				else if (seg is ListAtom)
					return appendList((ListAtom) args.getCar(), s2);
				else if (seg == Compound.nil)
					return s2;
				else
					return new Compound(seg, s2);
			}
			
			/// <summary>
			/// Builds a fresh chain of the expression's elements after its first cell, followed by
			/// a copy of s2; both parts are reversed and then pushed on front to keep their order.
			/// </summary>
			public Compound appendList(ListAtom s1, Compound s2)
			{
				//We can't know what we'll find in each cell of the sexpression...
				Compound scan = ((Compound) s1.getExpression()).getCdr();
				Compound newS2, finalList;
				newS2 = s2.reverse();				
				finalList = Compound.nil;
				for (; newS2 != Compound.nil; newS2 = newS2.getCdr())
				{
					finalList = new Compound(newS2.getCar(), finalList);
				}
				newS2 = scan.reverse();
				for (; newS2 != Compound.nil; newS2 = newS2.getCdr())
				{
					finalList = new Compound(newS2.getCar(), finalList);
				}
				
				return finalList;
			}
			
			/// <summary>
			/// Copies the segment's elements front to back with a tail pointer and links the last
			/// copied cell to s2 itself, so s2 is shared, not copied: (a b) with (x) gives (a b x).
			/// An empty segment returns s2 unchanged.
			/// </summary>
			public Compound appendSegment(SegmentAtom s1, Compound s2)
			{
				if (s1.isEmpty())
					return s2;
				Compound scan;
				Compound acc = Compound.nil;
				Compound endarray = s1.getEnd();
				
				scan = s1.getStart();
				// A placeholder cell is filled on each pass. A new one is appended only when more
				// elements follow, so no empty cell is left at the tail.
				acc = new Compound(null, null);
				Compound acc2 = acc;
				for (; scan != endarray; scan = scan.getCdr())
				{
					acc2.setCar(scan.getCar());
					if (scan.getCdr() == endarray)
						acc2.setCdr(s2);
					else
					{
						acc2.setCdr(new Compound(null, null));
						acc2 = acc2.getCdr();
					}
				}
				
				return acc;
			}
			
			
			public override System.String ToString()
			{
				return "@";
			}
		}
		
		[Serializable]
		private sealed class SegSubstituteEqP : PrimitiveFunction
		{
			private Globals globals;
			
			public SegSubstituteEqP(Globals globals):base()
			{
				parameters = 2;
				opParameters = 0;
                this.globals = globals;
			}
			
			/// <summary>
			/// Delegates to GeneralFunctions.ksubstitute with the eq? procedure, looked up by name
			/// in the system environment on every call; the eqv? and equal? variants below differ
			/// only in that name.
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
				if (args.getCar() is SegmentAtom)
					return GeneralFunctions.ksubstitute((SegmentAtom) args.getCar(), args.getCdr().getCar(), (Sexp) globals.THE_SYSTEM_ENVIRONMENT.getValue("eq?"), exp, globals);
				else
					throw new InvalidParameterTypeException(exp, args.getCar());
			}

			public override System.String ToString()
			{
				return "segment-substitute-eq?";
			}
		}
		
		[Serializable]
		private sealed class SegSubstituteEqvP:PrimitiveFunction
		{
			private Globals globals;
			
			public SegSubstituteEqvP(Globals globals):base()
			{
				parameters = 2;
				opParameters = 0;
                this.globals = globals;
			}
			
			public override Flowable apply(Compound args, Flowable exp)
			{
				if (args.getCar() is SegmentAtom)
					return GeneralFunctions.ksubstitute((SegmentAtom) args.getCar(), args.getCdr().getCar(), (Sexp) globals.THE_SYSTEM_ENVIRONMENT.getValue("eqv?"), exp, globals);
				else
					throw new InvalidParameterTypeException(exp, args.getCar());
			}
			
			public override System.String ToString()
			{
				return "segment-substitute-eqv?";
			}
		}
		
		[Serializable]
		private sealed class SegSubstituteEqualP:PrimitiveFunction
		{
			private Globals globals;
			
			public SegSubstituteEqualP(Globals globals):base()
			{
				parameters = 2;
				opParameters = 0;
                this.globals = globals;
			}
			
			public override Flowable apply(Compound args, Flowable exp)
			{
				Sexp aux = args.getCar();
				if (aux is SegmentAtom)
					return GeneralFunctions.ksubstitute((SegmentAtom) aux, args.getCdr().getCar(), (Sexp) globals.THE_SYSTEM_ENVIRONMENT.getValue("equal?"), exp, globals);
				else
					throw new InvalidParameterTypeException(exp, aux);
			}
			
			public override System.String ToString()
			{
				return "segment-substitute-equal?";
			}
		}
	}
}
