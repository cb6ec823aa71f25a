/*
 * Provides the evaluator's stream primitives, where a stream cell is a ListAtom holding the
 * current element in its car and, in its cdr, either the rest or a FunctionAtom or ClosureAtom
 * that yields the rest when forced. The constructor fills functionTable with one instance of each
 * primitive and keeps the shared Globals, which the primitives that run closures also hold.
 * doForce is the shared step that turns a delayed cdr into its value; force uses it, and so do
 * both conversions that walk a stream to its end. Compound.nil ends a stream.
 */
using System;

using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.matcher;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.exceptions;

namespace Zenletia.Kablok.Runtime.evaluator.primitives
{
	[Serializable]
	public class StreamFunctions
		: FunctionGroup
	{
		public StreamFunctions(Globals globals) { 
			// Each primitive is built once here; only those that may call closures receive
			// globals.
			this.functionTable = new PrimitiveFunction[] {
				new SchematorFunc(globals),	
				new StreamToList(globals),	
				new Tail(globals),	
				new Force(globals),	 
				new Head(),	
				new StreamToSegment(globals),	
				new Fail(),	
				new Fork(globals),
				new Streamp(),
				new EmptyStreamp()
			};
			this.globals = globals;
		}

		/*
			doForce applies a function to its parameter if there is a parameter 

		    to pass, or applies it with no parameter otherwise.
		*/
		public static Flowable doForce(Sexp p, Globals globals) {
			// A FunctionAtom is called with no arguments, a ClosureAtom is applied to an empty
			// argument list with theEmptyStream, and any other value, nil included, comes back
			// unchanged, so a cdr already replaced by its value passes straight through.
			if (p is FunctionAtom) {
				FunctionAtom fatom=(FunctionAtom) p;
				return fatom.funcall();
			} else if (p is ClosureAtom) {
				ClosureAtom catom = (ClosureAtom)p;
				return catom.apply(Compound.nil,  KStream.theEmptyStream, globals);
			} else
				return p;
		}
	
		[Serializable]
		private class SchematorFunc :PrimitiveFunction {
			private Globals globals = null;
			
			public SchematorFunc(Globals globals) {
				this.globals = globals;
				this.parameters = 1;
				this.opParameters = ZERO_OR_MORE;
			}
	
			/// <summary>
			/// The Schemator's stored expression, arguments and environment go to keval together
			/// with the call's remaining arguments (args.getCdr()), so extra arguments after the
			/// first reach it; any other first argument raises error 3005 with the call expression
			/// and that value.
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp) {
				if (args.getCar() is Schemator){
					Schemator s = (Schemator) args.getCar();
					return s.keval(s.getExpression(), s.getArguments(), args.getCdr(), s.getEnvironment(), globals);
				} else {
					throw new PrimitiveFunctionException("3005", new object[]{exp, args.getCar()}, true);
				}
			}
	
			public override String ToString() { return "^"; } 
		}
	
		[Serializable]
		private class Force : PrimitiveFunction {
			private Globals globals = null;
	
			public Force(Globals globals) {
				this.globals = globals;
				this.parameters = 1;
				this.opParameters = 0;
			}
	
			/*
				doForce applies a function to its parameter if there is a parameter 
				    to pass, or applies it with no parameter otherwise.
			*/
			public override Flowable apply(Compound args, Flowable exp) {
				return doForce(args.getCar(),globals); 
			}

			public override String ToString() { return "force"; }
		}
		
		[Serializable]
		private class Tail : PrimitiveFunction {
			private Globals globals = null;

			public Tail(Globals globals){
				this.globals = globals;
				this.parameters = 1;
				this.opParameters = 0;
			}

			public override Flowable apply(Compound args, Flowable exp) {
				if (args.getCar() is ListAtom) {
					ListAtom list = (ListAtom)args.getCar();

					//Bug fix. The Car has to evaluate to a function. If the Car is 
					//either a symbol or a list, the cdr will not evaluate. In effect
					//the tail call contracts.

					if (list.getCdr() is FunctionAtom) {
						// The result is written back into the cell with setCdr, so later tail
						// calls on the same cell return the stored value without calling the
						// function again.
						FunctionAtom f = (FunctionAtom) list.getCdr();
						list.setCdr((Sexp)f.funcall());
						return list.getCdr();
					} else if (list.getCdr() is ClosureAtom) {
						// Unlike the FunctionAtom case, a closure's result is not stored, so each
						// tail call on this cell applies the closure again.
						ClosureAtom c = (ClosureAtom)list.getCdr();
						return c.apply(Compound.nil, KStream.theEmptyStream, globals);
					} else
						return list.getCdr();
				} else if (args.getCar() == Compound.nil) {
					// The tail of the empty stream nil is nil itself.
					return args.getCar();
				} else {
					throw new InvalidParameterTypeException(exp, args.getCar());
				}
			}

			public override String ToString() { return "tail"; }
		}

		[Serializable]
		private class Head : PrimitiveFunction {

			public Head(){
				this.parameters = 1;
				this.opParameters = 0;
			}

			public override Flowable apply(Compound args, Flowable exp) {
				if (args.getCar() is ListAtom) {
					ListAtom list = (ListAtom)args.getCar();
					// Returns the car only; the cdr is not forced.
					return list.getCar();
				} else {
					throw new InvalidParameterTypeException(exp, args.getCar());
				}
			}

			public override String ToString() { return "head";}
		}

		[Serializable]
		private class StreamToList : PrimitiveFunction {
			private Globals globals = null;

			public StreamToList(Globals globals){
				this.globals = globals;
				this.parameters = 1;
				this.opParameters = 0;
			}
			public override Flowable apply(Compound args, Flowable exp) {
				Sexp streamFirstElement = args.getCar();
			
				if (streamFirstElement is ListAtom){
					return convertStream((ListAtom) streamFirstElement);
				} else if (streamFirstElement == Compound.nil) { 
					return (Compound.nil);
				} else {
					throw new InvalidParameterTypeException(exp, streamFirstElement);
				}
			}	
			private Sexp convertStream(Flowable streamElement) {
				Flowable aux = streamElement;
				// The header cell is a placeholder so each element is appended through tail in the
				// same way; head.getCdr() is the real list, and nil when no element is added.
				ListAtom head = new ListAtom(Compound.nil, Compound.nil);
				ListAtom tail = head;
	
				while  (aux != Compound.nil){
					if (aux is ListAtom){
						tail.setCdr(new ListAtom(((ListAtom)aux).getCar(), Compound.nil));
						tail = (ListAtom)tail.getCdr();
						// Forcing the cdr gives the next cell; the loop ends when that yields nil,
						// and any other non-list value throws. For a stream (1 . f) where f
						// returns (2 . nil), the result is the list (1 2). Forced values are not
						// written back into the stream cells.
						aux = doForce(((ListAtom)aux).getCdr(), globals);
					} else {
						throw new UnknownErrorException("Non-list element input user level stream");
					}
				}
				return head.getCdr();
			}

			public override String ToString() { return "stream->list"; }
		}

		[Serializable]
		private class StreamToSegment : PrimitiveFunction {
			private Globals globals = null;

			public StreamToSegment(Globals globals){
				this.globals = globals;
				this.parameters = 1;
				this.opParameters = 0;
			}

			public override Flowable apply(Compound args, Flowable exp) {
				if (args.getCar() is ListAtom) {
					// The walk matches stream->list but builds plain Compound cells, wrapped in a
					// SegmentAtom whose second part is nil; an empty stream gives a segment over
					// nil.
					return new SegmentAtom(convertStream((ListAtom)args.getCar()), Compound.nil);
				} else if (args.getCar() == Compound.nil) { 
					return new SegmentAtom(Compound.nil, Compound.nil);
				} else {
					throw new InvalidParameterTypeException(exp, args.getCar());
				}
			}
			
			private Compound convertStream(Flowable streamElement) {
				Flowable aux = streamElement;
				Compound head = new Compound(Compound.nil, Compound.nil);
				Compound tail = head;
	
				while (aux != Compound.nil) {
					if (aux is ListAtom) {
						tail.setCdr(new Compound(((ListAtom)aux).getCar(), Compound.nil));
						tail = tail.getCdr();
						aux = doForce(((ListAtom)aux).getCdr(),globals);
					} else {
						throw new UnknownErrorException("Non-list element input user level stream");
					}
				}
				return head.getCdr();
			}
	

			public override String ToString() { return "stream->segment"; }
		}
	
		[Serializable]
		private class Fail : PrimitiveFunction {
	
			public Fail() {
				this.parameters = 0;
				this.opParameters = 0;
			}
	
			public override Flowable apply(Compound args,Flowable exp) {
				// Takes no arguments and always returns the shared empty stream object.
				return KStream.theEmptyStream;
			}
	
			public override String ToString() { return "fail"; }
		}

		[Serializable]
		private class Fork : PrimitiveFunction {
			private Globals globals = null;
	
			public Fork(Globals globals) {
				this.globals = globals;
				this.parameters = 1;
				this.opParameters = 0;
			}
	
			public override Flowable apply(Compound args, Flowable exp) {
				if (args.getCar() is ListAtom) {
					// Building the stream is left to ListAtom.toStream; nil maps to theEmptyStream
					// instead of nil.
					return ((ListAtom)args.getCar()).toStream(globals);
				} else if (args.getCar() == Compound.nil) { 
					return KStream.theEmptyStream;
				} else {
					throw new InvalidParameterTypeException(exp, args.getCar());
				}
			}
	
			public override String ToString() { return "fork"; }
		}

		[Serializable]
		private class Streamp : PrimitiveFunction {
	
			public Streamp() {
				this.parameters = 1;
				this.opParameters = 0;
			}
	
			public override Flowable apply(Compound args,Flowable exp) {
				Sexp argument = args.getCar();

				if ( !(argument is ListAtom)){
					return Globals.FALSE;
				}			
						
				Sexp p =  ((ListAtom)argument).getCdr();
				// Only a cell whose cdr is still unforced counts; a final cell with a nil cdr, or
				// one whose cdr tail has already replaced with its value, reports false. For
				// example, after tail stores (2 . g) into the cell (1 . f), stream? on that first
				// cell is false.
				if (p is ClosureAtom || p is FunctionAtom) { // it is a stream
					return Globals.TRUE;
				} else { 
					return Globals.FALSE; 
				}
			}
	
			public override String ToString() { return "stream?"; }
		}
	
		[Serializable]
		private class EmptyStreamp : PrimitiveFunction {
	
			public EmptyStreamp() {
				this.parameters = 1;
				this.opParameters = 0;
			}
	
			public override Flowable apply(Compound args, Flowable exp) {
				// Only identity with Compound.nil is checked; a non-empty stream cell, or any
				// other value, gives false.
				if (args.getCar() == Compound.nil) {
					return Globals.TRUE;
				} else {
					return Globals.FALSE;
				}
			}
	
			public override String ToString() { return "empty-stream?"; }
		}
	}
}
