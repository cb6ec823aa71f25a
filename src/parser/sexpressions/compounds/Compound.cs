namespace Zenletia.Kablok.Runtime.parser.sexpressions.compounds
{

	using System;
	using System.Collections;
	using System.Text;
	using Zenletia.Kablok.Runtime.evaluator;
	using Zenletia.Kablok.Runtime.evaluator.environments;
	using Zenletia.Kablok.Runtime.evaluator.streams;
	using Zenletia.Kablok.Runtime.evaluator.streams.promises;
	using Zenletia.Kablok.Runtime.exceptions;
	using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;


	/////
	//// * Represents a pair composed by an S-Expression and another Compound
	//// * @see kablok.parser.sexpressions.Sexp Sexp
	//// */

	[Serializable]
	public class Compound : Sexp
	{															// !!! SINGLETON INSTANCE	
		/// <summary>
		/// The only empty list. End-of-list tests everywhere compare against it by reference.
		/// </summary>
		public static readonly NilCompound nil = new NilCompound();
		public static readonly LOACons consFunc = new LOACons();
		public static readonly LOAppend appendFunc = new LOAppend();
		public Sexp car;
		public Compound cdr;


		public class LOACons : InternalFunction
		{

			public override Flowable apply(Sexp aSexp, Sexp aCompound)
			{
				return new Compound(aSexp, (Compound) aCompound);
			}

		}

		public class LOAppend : InternalFunction
		{

			public override Flowable apply(Sexp aSexp, Sexp aCompound)
			{
				return Compound.append(aSexp, (Compound) aCompound);
			}

		}

		protected Compound()
		{
			this.car = null;
			this.cdr = null;
		}

		/// <summary>
		/// Builds a compound with a sexp and a giver compound </summary>
		/// <param name="car"> the sexp </param>
		/// <param name="cdr"> the compound </param>
		public Compound(Sexp car, Compound cdr)
		{
			this.car = car;
			this.cdr = cdr;
		}

		public virtual Sexp getCar()
		{
			return this.car;
		}

		public virtual Compound getCdr()
		{
			return this.cdr;
		}

		public virtual Sexp setCar(Sexp theCar)
		{
			return this.car = theCar;
		}

		public virtual Compound setCdr(Compound theCdr)
		{
			return this.cdr = theCdr;
		}

		public override bool symbolicP ()
		{
            return ((this.car != SymbolTable.QUOTE) && (this.car != SymbolTable.TERMINAL));
		}

		public override Atom typeOf()
		{
			return SS_COMPOUND;
		}

		/////
		//// * Adds the compound c at the end of this compound
		//// * Receiver IS modified!!
		//// * @param c compound to concat at the end
		//// * @return this compound concatenated with compound <tt>c</tt>
		//// */
		public virtual Compound Append(Compound c)
		{
			// Mutates the last cell of this list. NilCompound handles the empty receiver by
			// returning the argument.
			Compound back = this;
			while (back.cdr != Compound.nil)
			{
				back = back.cdr;
			}
			if (back != Compound.nil)
			{
				back.setCdr(c);
			}
			return this;
		}

		public override bool typedExpressionp()
		{
			return false;
		}

		/////
		//// * String representation
		//// * @return string of this compound
		//// */
		public override string ToString()
		{
			StringBuilder outsb;
			bool mustClose = true;
			outsb = new StringBuilder("(");

			outsb.Append(car.ToString());

			for (Compound itcdr = cdr; itcdr != Compound.nil; itcdr = itcdr.cdr)
			{
				outsb.Append(' ');
				outsb.Append(itcdr.car.ToString());
			}
			if (mustClose)
				return outsb.Append(')').ToString();
			return outsb.ToString();
		}

		public override void printObject(System.IO.TextWriter port)
		{
			bool mustClose = true;
			port.Write('(');
			car.printObject(port);
			for (Compound itcdr = cdr; itcdr != Compound.nil; itcdr = itcdr.cdr)
			{
				port.Write(' ');
				itcdr.car.printObject(port);
			}
			if (mustClose)
				port.Write(')');
		}



		/////
		//// * Compare for equality.
		//// * @return true iff <tt>other</tt> is a Compound whose car and cdr
		//// * are equal to the ones of this Compound
		//// */
		public override bool Equals(object other)
		{
			// Recurses on car and cdr. The recursion stops at nil, whose Equals accepts only nil
			// itself.
			return ((other is Compound) && other != Compound.nil && (this.car.Equals(((Compound) other).car) && this.cdr.Equals(((Compound) other).cdr)));
		}

		/////
		//// * Inverts this compound overriding all the previously
		//// * created.
		//// * WARNING!! all the sub-compounds are modified too!!
		//// * @return the inverse version of this compound
		//// */
		////
		public virtual Compound nreverse()
		{
			Compound front, rltr, back;
			front = this;
			//Then reverse this list InPlace.
			rltr = Compound.nil;
			// Works in place: (a b c) becomes (c b a) and the old head becomes the last cell, so
			// callers must use the returned list.
			back = this.cdr;
			while (back != Compound.nil)
			{
				front.cdr = rltr;
				rltr = front;
				front = back;
				back = front.cdr;
			}
			front.cdr = rltr;
			return front;
		}

		/////
		//// * Creates a new inverted compound from this one.
		//// * @param finalcomp the last compound to invert
		//// * @return the inverse version of this compound
		//// */
		public virtual Compound reverse()
		{
			return this.reverse(nil);
		}

		public virtual Compound reverse(Compound finalcomp)
		{
			Compound retval = Compound.nil;
			// finalcomp must be nil or a tail of this list. Cells before it are copied in reverse,
			// e.g. (a b c d) with finalcomp at (c d) gives (b a).
			for (Compound it = this; it != finalcomp; it = it.cdr)
			{
				retval = new Compound(it.car, retval);
			}
			return retval;
		}

		/////
		//// * Returns the length of this list
		//// * In <tt>O(n)</tt> time cost. Therefore must be used
		//// * wisely.
		//// * @return the amount of Compounds in this list
		//// */
		public virtual int Length()
		{
			int retval;
			Compound it = this;
			for (retval = 0; it != Compound.nil; retval++)
			{
				it = it.cdr;
			}
			return retval;
		}

		///// 
		//// * Returns the nth element (startingOrigen in zero)
		//// * from this list.
		//// */
		public virtual Sexp nth(int index)
		{
			int i = 0;
			Compound c = this;
			for (; i < index && c != Compound.nil; c = c.cdr, i++)
			{
			}
			// An index out of range, including a negative one, gives nil instead of throwing, e.g.
			// (a b).nth(5) is nil.
			if (i != index)
				return Compound.nil;
			else
			{

				if (c.car == null)
					return Compound.nil;
				return c.car;
			}
		}

		/////
		//// * Evaluates this compound
		//// * @param env the evaluation environment
		//// * @return the evaluation result, if there is any
		//// */
		public override Flowable evaluate(Zenletia.Kablok.Runtime.evaluator.environments.Environment env, Globals globals)
		{

			Flowable retval;
			// A TERMINAL head returns the second element without evaluating it.
			if (car == SymbolTable.TERMINAL)
			{
				retval = cdr.car;
			}
			else
			{
				retval = car.evaluate(env, globals);
				// When the operator evaluates to the empty stream, the arguments are never
				// evaluated.
				if (retval != KStream.theEmptyStream)
					retval = retval.apply(cdr.listOfArguments(env, globals), this, globals);
			}
			return retval;
		}

		public virtual Sexp getLast()
		{
			Compound fin = this;
			while (fin.cdr != Compound.nil)
			{
				fin = fin.cdr;
			}
			return fin.car;
		}

		public virtual Flowable listOfArguments(Zenletia.Kablok.Runtime.evaluator.environments.Environment env, Globals globals)
		{
			// Bug fix: a List with elements value of Nil is not allowed.
			//          e.g. "(,x)" x = ()
			Stack functionList = new Stack();
			// The two stacks stay in step. Each value is paired with the function that joins it to
			// the rest: cons for a plain argument, append for an @ splice.
			Stack valueList = new Stack();
			Flowable fin;

			for (Compound ptr = this; ptr != nil; ptr = ptr.cdr)
			{

				if (ptr.car == SymbolTable.AT)
				{
					// (..., @x, ...)
					// go ahead and evaluate what follows.
					ptr = ptr.cdr;
					// An @ must be followed by an expression.
					if (ptr == nil)
					{
						throw new Exception("Invalid end of argument list: nil");
					}
					// Evaluates @x
					fin = ptr.car.evaluate(env, globals);
					// A splice of nil or of an empty segment adds nothing, so no nil element ends
					// up in the result.
					if (fin != nil && (!(fin is SegmentAtom) || ((SegmentAtom) fin).getStart() != ((SegmentAtom) fin).getEnd()))
					{
						valueList.Push(fin);
						functionList.Push(appendFunc);
					}
				}
				else
				{
					valueList.Push(ptr.car.evaluate(env, globals));
					functionList.Push(consFunc);
				}
			}

			fin = nil;

			// Popping folds from the last argument to the first, building the list right to left.
			// For (a @b c) with b = (1 2) this gives (c), then (1 2 c), then (a 1 2 c).
			while (valueList.Count > 0)
			{
				fin = ((Flowable) valueList.Pop()).cross((InternalFunction) functionList.Pop(), fin);
			}

			return fin;
		}

		/////
		//// * Copies a compound based in this one.
		//// * This one DOESN'T suffer modifications.
		//// * @return a copy of this compound
		//// */
		public virtual Compound getCopy(Compound theFinal)
		{
			Compound itThis = this;
			Compound itRes;
			if (itThis != theFinal)
			{
				itRes = new Compound(itThis.car, Compound.nil);
				Compound pivot = itRes;

				itThis = itThis.cdr;
				// Copies cells up to but not including theFinal, and also stops at the end of the
				// list. Elements are shared, not copied.
				for (; itThis != theFinal && itThis != Compound.nil; itThis = itThis.cdr)
				{
					pivot.cdr = new Compound(itThis.car, Compound.nil);
					pivot = pivot.cdr;
				}
			}
			else
			{
				itRes = Compound.nil;
			}
			return itRes;
		}

		public virtual Compound getCopy()
		{
			return this.getCopy(Compound.nil);
		}

		public static Flowable append(Sexp aSexp, Compound aCompound)
		{
			if (aSexp is SegmentAtom)
			{
				SegmentAtom s = (SegmentAtom) aSexp;
				// If the segment already ends at the tail, its own cells are returned and shared,
				// with no copy.
				if (aCompound == s.getEnd())
				{
					return s.getStart();
				}
				if (s.getStart() == s.getEnd())
				{
					return aCompound;
				}
				else
				{
					Compound resSegment = s.getStart().getCopy(s.getEnd());
					Compound tmp = resSegment;
					while (tmp.getCdr() != Compound.nil)
					{
						tmp = tmp.getCdr();
					}
					tmp.setCdr(aCompound);
					return resSegment;
				}
			}
			else
			{
				if (aSexp is ListAtom)
				{
					Compound partL = Compound.nil;
					// For a dotted ListAtom chain, the final non-ListAtom cdr becomes an ordinary
					// last element before the tail is attached.
					while (aSexp != Compound.nil)
					{
						if (aSexp is ListAtom)
						{
							partL = new Compound(((ListAtom) aSexp).getCar(), partL);
							aSexp = ((ListAtom) aSexp).getCdr();
						}
						else
						{
							partL = new Compound(aSexp, partL);
							aSexp = Compound.nil;
						}
					}
					return partL.nreverse().Append(aCompound);
				}
				else
				{
					// nil as the item to append adds nothing.
					if (aSexp == Compound.nil)
						return aCompound;
					return new Compound(aSexp, aCompound);
				}
			}
		}

		public virtual KStream toStream()
		{
			return new KStream(car, new EvaluatedPromise(this));
		}

		public virtual Sexp withEndingAtomToKons()
		{
			// Turns the list into ListAtom pairs whose last element becomes the final cdr, e.g. (a
			// b c) becomes ListAtom(a, ListAtom(b, c)). A trailing FunctionAtom is called first.
			if (cdr == Compound.nil)
			{
				if (car is FunctionAtom)
					return (Sexp) ((FunctionAtom) car).funcall();
				else
					return car;
			}
			return new ListAtom(car, cdr.withEndingAtomToKons());
		}

		public override bool eq(Sexp eqto)
		{
			return this == eqto;
		}

		public override bool equal(Sexp eqto)
		{
			if (!(eqto is Compound))
				return false;
			bool cont = true;
			bool eq = true;
			Compound cthis = this;
			Compound aux = (Compound) eqto;
			while (cont && eq)
			{
				eq = cthis.car.equal(aux.car);
				cthis = cthis.cdr;
				aux = aux.cdr;
				//Now we need to know if the lists are the same length.
				if (cthis == Compound.nil || aux == Compound.nil)
				{
					cont = false;
					eq = eq && cthis == aux;
				}
			}
			return eq;
		}

		public override bool equalp(Sexp eqto)
		{
			if (this.eq(eqto))
				return true;
			Sexp eqtocmpd;
			if (eqto is Compound && eqto != Compound.nil)
			{
				eqtocmpd = eqto;
			}
			else
			{
				// A typed expression is compared through its inner expression, so a list can be
				// equalp to a typed expression of the same shape.
				if (eqto.typedExpressionp())
				{
					eqtocmpd = eqto.getExpression();
				}
				else
				{
					return false;
				}
			}

			bool cont = true;
			bool eq = true;
			Compound cthis = this;
			Compound aux = (Compound) eqtocmpd;
			while (cont && eq)
			{
				eq = cthis.car.equalp(aux.car);
				cthis = cthis.cdr;
				aux = aux.cdr;
				//Now we need to know if the lists are the same length.
				if (cthis == Compound.nil || aux == Compound.nil)
				{
					cont = false;
					eq = eq && cthis == aux;
				}
			}
			return eq;
		}

		public override Compound kablokLdiff(Sexp sublist)
		{
			// An atom cannot be a tail of this list, so the whole list is copied.
			if (sublist is Atom)
			{
				return this.getCopy();
			}
			return this.getCopy((Compound) sublist);
		}

		/////
		//// * if this IS a queue, this method returns the structure with this shape
		//// * (q1 q2 . yk) we need this method for evaluation
		//// */
		public override Compound segmentValue()
		{
			return this;
		}

		public virtual PairFrame toPairFrame()
		{
			if (car == nil)
			{
				return PairFrame.nil;
			}
			// Reversed so that prepending each binding keeps the original order in the frame. A
			// list whose first element is nil gives the empty frame.
			Compound this_ = this.reverse();
			PairFrame r = PairFrame.nil;
			for (; this_ != nil; this_ = this_.cdr)
			{
				// Each element must be a non-empty list. Otherwise error 3375 names the element
				// and the whole list.
				if (this_.car is Compound && (this_.car != nil))
				{
					r = new PairFrame(((Compound) this_.car).toBinding(), r);
				}
				else
				{
					string errorCode = "3375";
					object[] list = new object[2];
					list[0] = this_.car;
					list[1] = this.ToString();
					throw new PrimitiveFunctionException(errorCode, list, true);
				}
			}
			return r;
		}

		public virtual Binding toBinding()
		{
			// Only a two-element list headed by a symbol, such as (x 5), becomes a binding.
			if ((car is SymbolAtom) && (cdr != nil) && cdr.cdr == nil)
			{
				return new Binding((SymbolAtom) car, cdr.car);
			}
			this.ToString();
			string errorCode = "3375";
			object[] list1 = new object[2];
			list1[0] = this.ToString();
			list1[1] = "binding";
			throw new PrimitiveFunctionException(errorCode, list1, true);
		}

		public override int GetHashCode()
		{
			// Equal lists have equal length, so this hash stays consistent with Equals.
			return this.Length();
		}

		public override Flowable applyCallXFunctor(Flowable functor, Globals globals)
		{
			return functor.generateAllApplications(this, globals);
		}
	}


	//This trick prevents creating more than one instance for NilCompound.
	//Deserialization hands back the single [Compound.nil] instance through
	//[GetRealObject], so [Compound.nil] stays the only empty list in use.
	[Serializable]
	public sealed class NilCompound : Compound, System.Runtime.Serialization.IObjectReference
	{

		public Object GetRealObject(System.Runtime.Serialization.StreamingContext sc)
		{
			return Compound.nil;
		}

		public NilCompound()
		{
			// Throws once Compound.nil exists, so only the static field initialiser can create an
			// instance.
			if (Compound.nil != null)
			{
				string message = MessageStrings.getString("5070");
				throw new KablokSystemException(String.Format(message), new object[] {"NilCompound"});
			}
		}

		/// <summary>
		/// The car and cdr of nil are nil itself, so walking past the end stays on nil.
		/// </summary>
		public override Sexp getCar()
		{
			return this;
		}

		public override Compound getCdr()
		{
			return this;
		}

		public override Flowable evaluate(Zenletia.Kablok.Runtime.evaluator.environments.Environment env, Globals globals)
		{
			return this;
		}

		/////
		//// * LISP style
		//// * @return the stream
		//// */
		////
		public override KStream toStream()
		{
			return new KStream(this, KStream.theEmptyStream);
		}

		public override String ToString()
		{
			return "nil";
		}

		public override void printObject(System.IO.TextWriter port)
		{
			port.Write("nil");
		}

		public override Atom typeOf()
		{
			return SS_NULL;
		}

		public override Sexp withEndingAtomToKons()
		{
			return this;
		}

		public override bool symbolicP()
		{
			return false;
		}


		public override Compound nreverse()
		{
			return Compound.nil;
		}

		public override Sexp getLast()
		{
			return this;
		}

		/////
		//// * Appends this compound with the given one, overriding this one.
		//// * @param c the compound to add to the end of this one
		//// * @return the compound resulting on the appending
		//// */
		public override Compound Append(Compound args)
		{
			return args;
		}

		public override bool eq(Sexp eqto)
		{
			return eqto == Compound.nil;
		}

		public override bool equal(Sexp eqto)
		{
			return eqto == Compound.nil;
		}

		public override bool equalp(Sexp eqto)
		{
			return eqto == Compound.nil;
		}

		public override bool Equals(Object other)
		{
			return other == Compound.nil;
		}

		public override Compound kablokLdiff(Sexp sublist)
		{
			return this;
		}

		public override Binding toBinding()
		{
			string message = MessageStrings.getString("5080");
			throw new FatalErrorException(String.Format(message, "[toBinding] of class [NilCompound]"));
		}

		public override PairFrame toPairFrame()
		{
			return PairFrame.nil;
		}
	}

}
