using System;
using System.IO;
using System.Text;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.primitives;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;

namespace Zenletia.Kablok.Runtime.parser.sexpressions.atoms {
	/// <summary>
	/// <b>Title</b> SegmentAtom<p>
	/// <b>Description</b> Implements the Kablok Segment atom, which is a Compound
	/// with a different valid operation set and a different syntax representation.<p>
	/// </summary> 
	[System.Serializable]
	public class SegmentAtom : Atom
	{
		/// <summary>
		/// Empty segment: start and end are the same cell (nil).
		/// </summary>
		public SegmentAtom()
		{
			this.segStart = Compound.nil;
			this.segEnd = Compound.nil;
		}
		
		/// <summary>
		/// The segment covers the cells from segStart up to, but not including, segEnd. segEnd must
		/// be reachable from segStart by cdr, or the walks below never stop at it.
		/// </summary>
		public SegmentAtom(Compound segStart, Compound segEnd)
		{
			this.segStart = segStart;
			this.segEnd = segEnd;
		}

		public virtual Compound getStart()
		{
			return this.segStart;
		}

		public virtual Compound getEnd()
		{
			return this.segEnd;
		}
		
		public virtual void setEnd(Compound newEnd)
		{
			this.segEnd = newEnd;
		}

		public virtual bool isEmpty()
		{
			// Emptiness is reference identity of the two cells, not equal contents.
			return (this.segStart == this.segEnd);
		}

		public override Atom typeOf()
		{
			return Sexp.SS_SEGMENT;
		}

		public override bool typedExpressionp()
		{
			return true;
		}

		public override Sexp getExpression()
		{
			return this.reduceToSegmentFinalExpression();
		}

		public virtual Compound reduceToSegmentFinalExpression()
		{
			return new Compound(SymbolTable.SEGMENT, this.segStart.kablokLdiff(this.segEnd));
		}

		//Generic Evaluator
		public override Flowable evaluate(Environment env, Globals globals) {
			// Evaluation goes through the (segment ...) form, not the raw cells.
			return getExpression().evaluate(env, globals);
		}

		public virtual SegmentAtom getCopy()
		{
			// Needed because the do-while below reads at least one cell.
			if (this.segStart == this.segEnd)
			{
				return new SegmentAtom();
			}

			Compound from = this.segStart;
			Compound result = Compound.nil;

			do
			{
				result = new Compound(from.getCar(), result);
				from = from.getCdr();
			} while (from != this.segEnd);

			// Elements are consed in reverse and then nreversed. The copy ends at nil, so it no
			// longer shares the source list's tail.
			return new SegmentAtom(result.nreverse(), Compound.nil);
		}

		public override String ToString()
		{
			StringBuilder sb = new StringBuilder();

			for (Compound current = this.segStart; current != this.segEnd; current = current.getCdr())
			{
				sb.Append(" " + current.getCar().ToString());
			}
		
			return "[segment" + sb.ToString() + "]";
		}

		public override void printObject( TextWriter port) {
			port.Write("[segment");
			for (Compound p = this.segStart; p != this.segEnd; p = p.getCdr()) {
				port.Write(' ');
				p.getCar().printObject(port);
			}
			port.Write(']');
		}

		public override bool equal(Sexp eqto)
		{
			return equalp(eqto);
		}

		public override bool equalp(Sexp eqto)
		{
			bool matches = true; //So far so good.
			bool result = true; //But we still don't know if its Equal

			if (!eq(eqto))
			{
				// (not (equal? a b)) === (or (!equal? a#segment b) 
				//                            (!equal? a b#segment)
				//                            (not (equal? a b))
				if (! (eqto is SegmentAtom))
				{
					// A non-segment is compared through the typed-expression comparison instead of
					// element by element.
					result = GeneralFunctions.compareTypedExpressionsP(this, eqto);
				}
				else 
				{
					Compound hereCurPos = this.getStart();
					Compound hereEnd = this.getEnd();

					Compound thereCurPos = ((SegmentAtom)eqto).getStart();
					Compound thereEnd = ((SegmentAtom)eqto).getEnd();

					// Stops at the first element mismatch or when either side runs out. Segments
					// are equal only if both end together, so [segment 1 2] against [segment 1 2
					// 3] is false.
					while (matches && result )
					{
						if (hereCurPos == hereEnd || thereCurPos == thereEnd)
						{
							// For now, we don't want them to be not equal. 
							matches = false;
						
							if ((hereCurPos == hereEnd) && (thereCurPos == thereEnd))
							{
								// Well, at least if they have the same length, 
								// that means equals.
								result = result && true;
							}
							else
							{
								result = false;
							}
						}
						else
						{
							// No segment out of bounds, yet, but now we still need to consider
							// the possibility of them not being the same. Is true that they have
							// the same length, but the same length might not be equal by elements.
							result = hereCurPos.getCar().equalp(thereCurPos.getCar());
					
							hereCurPos = hereCurPos.getCdr();
							thereCurPos = thereCurPos.getCdr();
						}
					}
				}
			}

			return result;
		}

		// Properties
		private Compound segStart;
		private Compound segEnd;

		public override Compound segmentValue()
		{
			return getStart().kablokLdiff(getEnd());
		}
	}
}
