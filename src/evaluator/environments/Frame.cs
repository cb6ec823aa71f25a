using System;
using System.Collections;

namespace Zenletia.Kablok.Runtime.evaluator.environments
{
	/// <summary>
	/// A Frame is a mechanism for implementing the lexical scoping rules of Scheme.
	/// A Frame contains zero or more Bindings.  Each Binding consists of a symbol
	/// and a value.  The value may be either an Sexp, which is any value constructed
	/// except one constructed from a PrimitiveFunction (but may include CompoundFunctions),
	/// or it may be an UndefinedValue, which indicates that a value has not yet been 
	/// computed (in the interpreter as opposed to the language), but might have an 
	/// actual value in the future.
	/// </summary>
	[Serializable]
	public abstract class Frame : Zenletia.Kablok.Runtime.parser.sexpressions.Sexp
	{
		/// <summary>Returns a new Frame with a new binding inserted at the end.</summary>
		public abstract Frame addBinding(Binding b);
		/// <summary> Returns a Frame with a new binding inserted at the end.  The frame may be extended 
		/// rather than recreated under certain circumstances.</summary>
		public abstract Frame growFrame(Binding b);
		/// <summary>Returns a new Frame with a new binding inserted at the end.</summary>
		public Frame addBinding( Zenletia.Kablok.Runtime.parser.sexpressions.atoms.SymbolAtom symbol,
			Zenletia.Kablok.Runtime.evaluator.streams.Flowable theValue)  {
			// Wraps the pair in a Binding; as with the abstract overload, the returned frame must
			// replace the caller's reference.
			return addBinding(new Binding(symbol, theValue));
		}
		/// <summary>Lookup the binding to a specified SymbolAtom. Return null if no 
		/// Binding to the Symbol exists in this frame.</summary>
		public abstract Binding getBinding(Zenletia.Kablok.Runtime.parser.sexpressions.atoms.SymbolAtom s);
		/// <summary>Lookup the binding to a specified SymbolAtom. Return null if no 
		/// Binding to the Symbol exists in this frame.</summary>
		public abstract Binding getBinding(string s);
		/// <summary>Return the Evaluation type value of a given Symbol in this frame, 
		/// or null if there is no such symbol in this frame.</summary>
		public abstract Zenletia.Kablok.Runtime.evaluator.streams.Flowable getValue(Zenletia.Kablok.Runtime.parser.sexpressions.atoms.SymbolAtom s);
		/// <summary>Return the Evaluation type value of a given Symbol in this frame, 
		/// or null if there is no such symbol in this frame.</summary>
		public abstract Zenletia.Kablok.Runtime.evaluator.streams.Flowable getValue(string s);
		/// <summary>Return a Compound that consists of all the Bindings in the frame.</summary>
		public abstract Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound getElements();
		/// <summary>Return a Compound that consists of all the Symbol names in the frame.</summary>
		public abstract Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound getNamesOfElements();
		/// <summary>Return an ArrayList that contains all the Symbol names 
		/// in the frame.</summary>
		public abstract ArrayList getNamesList();
        /// <summary>Returns the Kablok symbol (SYMBOL_FRAME) naming the type of the Sexp.</summary>
		public override Zenletia.Kablok.Runtime.parser.sexpressions.atoms.Atom typeOf()
		{
			return Zenletia.Kablok.Runtime.parser.sexpressions.Sexp.SS_FRAME;
		}
        /// <summary>Returns FALSE.  Frames have no external representation or syntax.</summary>
		public override bool typedExpressionp()
		{
			return false;
		}
    }

	/// <summary> The HashFrame implementation of a Frame is not currently used.  It is
	/// possible that certain base environments like the user-initial-environment
	/// would benefit from the more efficient implementation of a HashFrame.</summary>
	[Serializable]
	public class HashFrame : Frame
	{
		/// <summary> For debugging, printing, and equals.
		/// The hash table keys
		/// need to be strings since hash tables don't give
		/// a guarantee that it'll use the same key for two
		/// different symbols that are apparently the same
		/// because we are currently not doing symbol-table
		/// work in Kablok. Too expensive, time- and memory-wise.
		/// </summary>
		private Hashtable bindings; // maps symbol names to bindings

		/// <summary>
		/// Capacity hint for the parameterless and single-binding constructors. It is a mutable
		/// static, so a change affects only frames built afterwards, and it never caps the size.
		/// </summary>
		public static int INITIAL_SIZE = 30;

		/// <summary>Constructor:  Create a new Hashtable for bindings of symbols 
		/// to values.</summary>
		public HashFrame()
		{
			bindings = new Hashtable(INITIAL_SIZE);
		}

		/// <summary>Constructor:  Create a Hashtable for bindings of symbols to values.
		/// When the specified Binding is added to the table.</summary>
		public HashFrame(Binding binding)
		{
			bindings = new Hashtable(INITIAL_SIZE);
			// Keyed by the symbol's name, so distinct SymbolAtom objects with the same name share
			// one slot. Add cannot hit a duplicate here because the table is new.
			bindings.Add(binding.symbol.getName(),binding);
		}

		/// <summary> Create a Hashtable that will be populated over time.  Set its initial size
		/// to be the expectedSize</summary>
		public HashFrame(int expectedSize)
		{
			bindings = new Hashtable(expectedSize);
		}

		/// <summary>Create a Hashtable for bindings of symbols to values.
		/// When the specified Binding is added to the table</summary>
		public HashFrame(Binding binding, int expectedSize)
		{
			bindings = new Hashtable(expectedSize);
			bindings.Add(binding.symbol.getName(),binding);
		}
		
		/// <summary> Add a new Binding to the table. The new Binding
		/// will cover up any values for the Symbol in "embedded" frames. This implementation has
		/// the interesting side-effect that it will change the orginal Frame.</summary>
		public override Frame addBinding(Binding binding)
		{
			// The indexer replaces any binding with the same name and changes the table in place.
			// Every Environment holding this frame sees the new binding, unlike a PairFrame, which
			// leaves the old list untouched.
			bindings[binding.symbol.getName()] = binding;
			return this;
		}
		
		/// <summary> Add a new Binding to the table. The new Binding
		/// will cover up any values for the Symbol in "embedded" frames. This implementation has
		/// the interesting side-effect that it will change the orginal Frame.</summary>
		public override Frame growFrame(Binding b)
		{
			// Never converts the representation; a hash frame only grows.
			return addBinding(b);
		}
		
		/// <summary>Lookup the binding to a specified SymbolAtom. Return null if no 
		/// Binding to the Symbol exists in this frame.</summary>
		public override Binding getBinding(Zenletia.Kablok.Runtime.parser.sexpressions.atoms.SymbolAtom symbol)
		{
			// Hashtable returns null for a missing key, so the cast yields null rather than
			// throwing.
			return (Binding) bindings[symbol.getName()];
		}
		
		/// <summary> Returns null if the given symbol has no binding in this frame</summary>
		public override Binding getBinding(string symbol)
		{
			return (Binding) bindings[symbol];
		}

		/// <summary> Returns null if the given symbol has no binding 
		/// in this frame. Otherwise returns the value of the binding.</summary>
		public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable getValue(Zenletia.Kablok.Runtime.parser.sexpressions.atoms.SymbolAtom s)
		{
			// A binding whose value is null is reported the same as no binding, so Environment
			// lookups carry on to the parent frame.
			Object binding = bindings[s.getName()];
			if (binding == null)  {
				return null;
			}
			return ((Binding) binding).thevalue;
		}

		/// <summary> Returns null if the given symbol has no binding 
		/// in this frame. Otherwise returns the value of the binding.</summary>
		public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable getValue(string s)
		{
			Object binding = bindings[s];
			if (binding == null)
			{
				return null;
			}
			return ((Binding) binding).thevalue;
		}		
		public override Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound getNamesOfElements()
		{
			Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound temp = Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil;
			// Hashtable order is unspecified and prepending reverses it again, so callers must not
			// rely on the order of the result.
			for (IEnumerator e = bindings.Values.GetEnumerator(); e.MoveNext();)
			{
				temp = new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound(((Binding) e.Current).symbol,temp);
			}
			return temp;
		}

		public override Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound getElements()
		{
			Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound temp = Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil;
			for (IEnumerator e = bindings.Values.GetEnumerator(); e.MoveNext();)
			{
				temp = new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound((Binding) e.Current,temp);
			}
			return temp;
		}
		
		/// <summary> Create a Kablok Boolean that indicates if this Sexp is identical to 
		/// its argument.</summary>
		public override bool equal( Zenletia.Kablok.Runtime.parser.sexpressions.Sexp eqto)
		{
			return eq(eqto);
		}
		
		/// <summary> Create a Kablok Boolean that indicates if this frame is structurally 
		/// identical to the argument (if they have the same number of bindings with the 
		/// same symbols).</summary>
		public override bool equalp( Zenletia.Kablok.Runtime.parser.sexpressions.Sexp eqto)
		{
			if (eq(eqto))
				return true;
			// Compares names only, never values. Equal counts, plus every name of the other being
			// present here, means the key sets match; e.g. {a,b} and {a,c} fail on c.
			if (eqto is HashFrame && ((HashFrame) eqto).bindings.Count == bindings.Count)  {
				// If one frame has a binding in the other, that is not in this one, they can't be eqvi
				for (IEnumerator e = ((HashFrame) eqto).bindings.Values.GetEnumerator();
					e.MoveNext();)
					if (bindings[((Binding) e.Current).symbol.getName()] == null)
						return false;
				return true;
			}
			else
				return false;
		}
		
		/// <summary> Returns the String representation of the frame: the string "#<hash table>".</summary>
		/// <returns> the String "#<hash table>"
		/// </returns>
		public override String ToString()
		{
			return "#<hash table>";
		}

		/// <summary> Prints the Frame onto a port.</summary>
		/// <param name="port">  The port to which a printed representation of the 
		/// Sexp will be sent.
		/// @throws IOException  if the port cannot be written.
		/// </param>
		public override void printObject(System.IO.TextWriter port)
		{
			port.Write("#<hash table>");
		}
		
		/// <summary> Return an Kablok Array List that indicates the names of the bindings 
		/// in this frame.</summary>
		/// <returns>  the elements of the Frame, in arbitrary order.
		/// </returns>
		public override ArrayList getNamesList()
		{
			ArrayList v = new ArrayList();
			for (IEnumerator e = bindings.Values.GetEnumerator(); e.MoveNext();)
			{
				v.Add(((Binding) e.Current).symbol.getName());
			}
			return v;
		}
	}

	/// <summary>
	/// A PairFrame is a linked list of Bindings.
	/// </summary>
	[Serializable]
	public class PairFrame : Zenletia.Kablok.Runtime.evaluator.environments.Frame 
	{
		/// <summary> Add a new Binding to the table. If the Binding's Symbol already appears in the list, the new Binding
		/// will be shadowed later in the list.</summary>
		public override Frame addBinding(Binding b)
		{
			// Prepends: the new node points at this one, so lookups meet it first and it shadows
			// older bindings of the same symbol. The existing list is never altered, so frames
			// sharing it as a tail are unaffected.
			return new PairFrame(b,this);
		}
        
		/// <summary>The empty binding list (to be non-null, that is)</summary>
		public static readonly NilFrame nil = new NilFrame();
		
		/// <summary> Used in supporting growFrame</summary>
		public const int CRITICAL_FRAME_SIZE = 10;
		
		/// The following fields describe a PairFrame

		/// <summary> The next field of the crc.cr.PairFrame is the tail part of this PairFrame, a crc.cr.PairFrame.
		/// </summary>
		private readonly PairFrame next; 
		
		/// <summary> The binding field of the crc.cr.Binding is the first element of the crc.cr.Binding of this crc.cr.PairFrame.</summary>
		private readonly Binding binding;
		
		/// <summary> Create a new unusable Pairframe</summary>
		protected PairFrame() {}
		
		/// <summary> Creates a new crc.cr.Binding with a new first element and a new tail being th PairFrame.
		/// </summary>
		/// <param name="binding">The first element of the crc.cr.PairFrame.
		/// </param>
		/// <param name="next">The tail of the PairFrame.
		/// </param>
		public PairFrame(Binding binding, PairFrame next)
		{
			// The fields are readonly, so a node never changes after construction; only the value
			// inside its Binding can.
			this.binding = binding;
			this.next = next;
		}

		/// <summary> Add a new Binding to the table. If the Binding's Symbol already appears in the list, the new Binding
		/// will be shadowed later in the list, unless the list is too long, in which case the list will be
		/// converted into a  hash table frame implementation.</summary>
		public override Frame growFrame(Binding b)
		{
			// Counts every node on each call, so growth cost is linear in the frame length. The
			// NilFrame counts as zero.
			int count = 0;
			for (PairFrame pf = this; pf != nil; pf = pf.next)
				count++;
			// With fewer than 10 nodes the binding is prepended; e.g. 9 nodes become 10, and the
			// next call on those 10 converts the whole list to a HashFrame.
			if (count < CRITICAL_FRAME_SIZE)
				return addBinding(b);
			else
				return toHashFrame(b);
		}
		
		private Frame toHashFrame(Binding b)
		{
			PairFrame pf = this;
			// The new binding goes in first. The list is then walked newest to oldest, keeping
			// only the first binding seen per name, so newer bindings keep shadowing older ones.
			// Binding objects are shared, not copied.
			HashFrame hf = new HashFrame(b);
			while (pf != nil)
			{
				if (hf.getBinding(pf.binding.symbol) == null)
					hf.addBinding(pf.binding);
				pf = pf.next;
			}
			return hf;
		}

		/// <summary>Lookup the binding to a specified Symbol. Return null if no 
		/// Binding in this frame has a first field to eqv? the speficied Symbol.</summary>
		public override  Binding getBinding( Zenletia.Kablok.Runtime.parser.sexpressions.atoms.SymbolAtom s)
		{
			// Matching uses SymbolAtom.Equals, while HashFrame matches by name; the first match
			// from the head is the newest binding.
			for (PairFrame bl = this; bl != nil; bl = bl.next)
				if (bl.binding.symbol.Equals(s)) 
					return bl.binding;
			return null;
		}
		
		/// <summary>Lookup the binding to a specified Symbol. Return null if no 
		/// Binding in this frame has a first field to eqv? the speficied Symbol.</summary>
		public override Binding getBinding(string s)
		{
			for (PairFrame bl = this; bl != nil; bl = bl.next)
				if (bl.binding.symbol.Equals(s)) 
					return bl.binding;
			return null;
		}
		// Return the Evaluation type value of a given Symbol in this frame, 
		// or null if there is no such symbol in this frame.
		public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable getValue( string s)
		{
			for (PairFrame bl = this; bl != nil; bl = bl.next)
				if (bl.binding.symbol.Equals(s)) 
					return bl.binding.thevalue;
			return null;
		}
		
		/// <summary>Lookup the value bound to a specified SymbolAtom. Return null if no 
		/// Binding in this frame has a first field identical to the speficied Symbol.</summary>
		public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable getValue( Zenletia.Kablok.Runtime.parser.sexpressions.atoms.SymbolAtom s)
		{
			// Stops at the newest binding for the symbol; a null value comes back as null and
			// reads as unbound.
			for (PairFrame bl = this; bl != nil; bl = bl.next)
				if (bl.binding.symbol.Equals(s)) 
					return bl.binding.thevalue;
			return null;
		}
		
		/// <summary>Return a crc.cr.Pair that indicates the names of the bindings 
		/// in this frame.</summary>
		public override Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound getNamesOfElements()
		{
			Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound temp = Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil;
			// Prepending reverses the list, so names come out oldest first.
			for (PairFrame bl = this; bl != nil; bl = bl.next)
				temp = new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound(bl.binding.symbol, temp);
			return temp;
		}
		
		/// <summary>Create a crc.cr.Pair that holds the bindings 
		/// in this frame.</summary>
		public override Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound getElements()
		{
			Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound temp = Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound.nil;
			for (PairFrame bl = this; bl != nil; bl = bl.next)
				temp = new Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound(bl.binding, temp);
			return temp;
		}
		
		/// <summary> Returns the binding that is the first element of the list of bindings in this frame.</summary>
		public virtual Binding getFirst() { return binding; }

		/// <summary> Returns the rest of the bindings of the frame.</summary>
		public virtual PairFrame getNext() { return next; }
		
		/// <summary> Create a new Frame that holds the symbols from the first Frame, followed by the new bindings of the second frame, in the order
		/// discovered in the second frame, as long as there is a binding in the first frame that is bound to the 
		/// Symbol </summary>
		public virtual Frame consolidateAlternateBindings(Frame f2)
		{
			// Throws InvalidCastException when f2 is not a PairFrame. If both frames hold pairwise
			// equalp bindings in the same order, this frame is returned unchanged and no value is
			// touched.
			if (sameOrderVariablesp((PairFrame) f2))
				return this;
			// Shared tail, found by node identity at equal depth in both lists; nil when there is
			// none.
			PairFrame common = commonTrunk((PairFrame) f2);  // by eqv
			// Bindings of this frame outside the shared tail, compared by Binding identity. Their
			// values are overwritten in place, so every frame sharing these Binding objects also
			// sees MAYBE.
			PairFrame pf1 = setDiference(common);
			for (; pf1 != nil; pf1 = pf1.next)
				pf1.binding.thevalue = Zenletia.Kablok.Runtime.parser.SymbolTable.MAYBE;
			
			System.Collections.Stack s = new System.Collections.Stack();
			// Bindings of this frame whose Binding object is not in f2; only these are placed in
			// the result.
			pf1 = setDiference((PairFrame) f2);
			for (; pf1 != nil; pf1 = pf1.next)
			{
				pf1.binding.thevalue = Zenletia.Kablok.Runtime.parser.SymbolTable.MAYBE;
				s.Push(pf1.binding);
			}
			
			// setDiference returns its result reversed, and pushing, popping and prepending keeps
			// that order; e.g. this (a b c) with nothing in f2 yields (c b a).
			PairFrame pf = nil; 
			while (s.Count > 0)
				pf = (PairFrame) pf.addBinding((Binding) s.Pop());
			return pf;
		}
		
		private bool sameOrderVariablesp(PairFrame f)
		{
			PairFrame pf2 = f;
			PairFrame pf1 = this;
			// True only when both lists have the same length and each pair of bindings is equalp.
			while (pf1 != nil)
			{
				if (pf2 == nil || !pf1.binding.equalp(pf2.binding))
					return false;
				pf1 = pf1.next;
				pf2 = pf2.next;
			}
			return pf2 == nil;
		}
		
		private PairFrame commonTrunk(PairFrame f)
		{
			PairFrame pf1 = this;
			PairFrame pf2 = f;
			while (pf1 != nil)
			{
				// Identity test: a shared tail is the same PairFrame object, not an equal one.
				if (pf1.eq(pf2))
					return pf1;
				pf1 = pf1.next;
				pf2 = (pf2 == nil)?nil:pf2.next;
			}
			return nil;
		}
		private PairFrame setDiference(PairFrame f)
		{
			PairFrame res = nil;
			// Each binding of this frame scans all of f, so the cost is the product of the two
			// lengths. Membership is by Binding identity, and prepending leaves the result in
			// reverse order.
			for (PairFrame pf1 = this; pf1 != nil; pf1 = pf1.next)
			{
				PairFrame pf2 = f;
				while (pf2 != nil && !pf1.binding.eq(pf2.binding))
					pf2 = pf2.next;
				if (pf2 == nil)
					res = (PairFrame) res.addBinding(pf1.binding);
			}
			return res;
		}

		/// <summary> Returns the String representation of the frame: the string "#<pair-frame>".</summary>
		/// <returns> the String "#<pair-frame>"
		/// </returns>
		public override String ToString()
		{
			return "#<pair-frame>";
		}

		/// <summary> Prints the Frame onto a port.</summary>
		/// <param name="port">  The port to which a printed representation of the 
		/// Sexp will be sent.
		/// @throws IOException  if the port cannot be written.
		/// </param>
		public override void printObject(System.IO.TextWriter port)
		{
			port.Write("#<pair-frame>");
		}
		
		/// <summary> Create a Kablok Boolean that indicates if this Sexp is identical to 
		/// its argument.</summary>
		public override bool equal( Zenletia.Kablok.Runtime.parser.sexpressions.Sexp eqto)
		{
			return eq(eqto);
		}
		
		/// <summary> Create a Kablok Boolean that indicates if this frame is structurally
		/// identical to the argument.</summary>
		public override bool equalp( Zenletia.Kablok.Runtime.parser.sexpressions.Sexp eqto)
		{
			if (eqto is PairFrame)
			{
				if (equal(eqto)) return true;
				// Compare the bindings in the two frames
				PairFrame pf1 = this;
				PairFrame pf2 = (PairFrame) eqto;
				// nil is one shared object, so two empty frames were already caught by equal; one
				// empty frame and one non-empty frame are unequal.
				if (pf1 == nil || pf2 == nil) return false;
				bool same = true;
				bool sameValue = true;
				// Walks both lists pairwise, stopping at the first binding that is not equalp or
				// when either list ends. The result is true only if every pair matched and both
				// lists ended together.
				while (same && sameValue != false)
				{
					sameValue = pf1.binding.equalp(pf2.binding);
					pf1 = pf1.next;
					pf2 = pf2.next;
					if (pf1 == nil || pf2 == nil)
					{
						same = false;
						sameValue = sameValue && (pf1 == pf2);
					}
				}
				return sameValue;
			}
			else
				return false;
		}
		
		/// <summary> Return an Kablok Array List that indicates the names of the bindings
		/// in this frame.\\
		/// @return  the elements of the Frame, in arbitrary order.
		/// </summary>
		public override ArrayList getNamesList()
		{
			ArrayList v = new ArrayList();
			for (PairFrame bl = this; bl != nil; bl = bl.next)
			{
				// Head first, so the newest names come first, and a shadowed name appears once per
				// binding.
				if (bl.binding != null)
					v.Add(bl.binding.symbol.getName());
			}
			return v;
		}
	}
    
	/// <summary>
	/// The NilFrame is a clever trick that serves to indicate the end of a list of Bindings.  There is never
	/// a need to construct a new NilClass, since one has been created in the PairFrame that can
	/// be used by all clients.
	/// </summary>
	[Serializable]
	public class NilFrame : PairFrame, System.Runtime.Serialization.IObjectReference
	{
		/// <summary> Create an empty binding Frame.</summary>
		public NilFrame() : base() {}
		
		/// <summary>Lookup the binding to a specified String. Return null since no 
		/// Binding in this frame can match a String.</summary>
		public override Binding getBinding(string s)
		{
			// The empty frame never touches its null binding field. getValue needs no override
			// because the base loop stops at nil at once.
			return null;
		}

		/// <summary>Lookup the binding to a specified Symbol. Return null since no 
		/// Binding in this frame can match a Symbol.</summary>
		public override Binding getBinding( Zenletia.Kablok.Runtime.parser.sexpressions.atoms.SymbolAtom s)
		{
			return null;
		}

		/// <summary> Returns the binding that is the first element of the list of bindings in this frame.</summary>
		public override Binding getFirst()
		{
			// The empty frame has no first binding or tail; list walks must stop at nil before
			// calling these.
			throw new Exception("This method should never be called");
		}

		/// <summary> Returns the continuation of the rest of the bindings of the frame.</summary>
		public override PairFrame getNext()
		{
			throw new Exception("This method should never be called");
		}

		/// <summary> Replaces a deserialized NilFrame by the shared empty frame.</summary>
		public Object GetRealObject(System.Runtime.Serialization.StreamingContext sc) 
		{
		  // Deserialization hands back the shared nil, so the reference comparisons with nil
		  // throughout this file keep holding for restored frames.
		  return nil;
		}

	}
}
