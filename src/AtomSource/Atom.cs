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
	/// <b>Title</b> RationalAtom<p>
	/// <b>Description</b> Implements rational number numerics. Allows represetation and
	/// manipulation and propagation of rational numbers without conversion
	/// into FloatAtom (double presentation).
	/// </p>
	/// </summary>
	[System.Serializable]
	public class RationalAtom : RealNumberAtom
	{
		public long numerator;
		public long denominator;

		/// <summary>
		/// Creates a new instance of this class. Argument restriction:  denominator != 0
		/// The number created is reduced to the simplest form.
		/// Creates a RationalAtom from a rational number, a pair of integers, where 
		/// the 1st is the numerator and the 2nd the denominator.
		/// Pair of the form (num 0) where num is the number of any sign 
		/// should get error 3400, as the number given is out of the allowable 
		/// domain E : R x Z - Z0 --> R {(num denom) /(denom = 0) }.
		/// @param	numerator	numerator of this rational number
		/// @param	denominator	denominator of this rational number
		/// </summary>
		public RationalAtom(long numerator, long denominator)
		{
			if (denominator == 0)
			{
				throw new PrimitiveFunctionException("3400", new Object[]{numerator + ""}, true);
			}

			if (numerator == 0)
			{
				this.numerator = 0;
				this.denominator = System.Math.Abs(denominator);
				return;
			}

			bool negativeRational = false;
		    
			if (numerator > 0)
			{
				if (denominator < 0)
				{
					negativeRational = true;
					denominator = -denominator;
				}
			}
			else
			{
				numerator = -numerator;
				if (denominator > 0)
				{
					negativeRational = true;
				}
				else
				{
					denominator = -denominator;
				}
			}

			// Implementation of co-prime algorithm to get the simplest form for the rational.
			long gcd = 1;
			if (numerator == denominator)
			{
				gcd = denominator;
			}
			else if (numerator > denominator)
			{
				gcd = this.gcd(numerator, denominator);
			}
			else if (denominator > numerator)
			{
				gcd = this.gcd(denominator, numerator);
			}
				
			this.numerator = ((negativeRational) ? -1 : 1) * (numerator / gcd);
			this.denominator = denominator / gcd;
		}

		//Calculus of greatest common divisor. Using euclid's algorithm. (Dividend an
		//Divisor respectively).
		private long gcd(long m, long n)
		{			  
			while (m > 0)
			{
				long remainder = m % n;
				if (remainder == 0)
				{
					return n;
				}
				else
				{
					m = n;
					n = remainder;
				}
			}
			return 1;
		}

		/// <summary> 
		/// Gets a double representation of the value of this rational number 
		/// @return	double falue of this rational number as double, 
		/// (can lead to significant loss in precision)
		/// </summary>
		public override double doubleValue()
		{
			return (double)numerator/(double)denominator;
		}

		/// <summary> 
		/// Returns the String representation of this rational number.
		/// </summary>
		public override String ToString()
		{
			return numerator.ToString() + '/' + denominator.ToString();
		}

		/// <summary> 
		/// Implementation of the sexpresstion interface
		/// @return Atom, sexpression representing the type of this object
		/// </summary>
		public override Atom typeOf()
		{
			return  SS_RATIONAL;
		}


		public long num()
		{
			return this.numerator;
		}
	
		public long denom()
		{
			return this.denominator;			
		}

		// Number overrides
		public override bool Equals(IntegerAtom number)
		{
			return (double)numerator/(double)denominator == number.thevalue;
		}
		public override bool Equals(FloatAtom number)
		{
			return (double)numerator/(double)denominator == number.thevalue;
		}
		public override bool Equals(RationalAtom number)
		{
			return numerator == number.numerator && denominator == number.denominator;
		}
		public override bool Equals(ComplexAtom number)
		{
			return number.Equals(this);
		}

		public override bool equal(Sexp eqto) 
		{
			// Same real number
			if (eq(eqto)) return true;
			return eqto is RationalAtom && (numerator == ((RationalAtom)eqto).numerator && denominator == ((RationalAtom)eqto).denominator);
		}

		public override int GetHashCode()
		{
			return (numerator + "/" + denominator).GetHashCode();
		}

		/// <summary>
		/// Obtains the absolute value of the number.
		/// This value obtained is strictly positive.
		/// @return NumberAtom representing absolute value of this.
		/// </summary>
		public override NumberAtom abs()
		{
			return new RationalAtom(System.Math.Abs(numerator), System.Math.Abs(denominator)).simplify();			
		}

		/// <summary> 
		/// Takes a NumberAtom, Sum its actual value to this, and returns the
		/// result of type NumberAtom. This source deals with different types of NumberAtom. 
		/// The resulting number is promoted to the higher numeric precision
		/// possible to get in order to avoid desired or undesired errors caused by round off or 
		/// other limitations.
		/// @param NumberAtom term to add to this 
		/// @return NumberAtom representing result of summation
		/// </summary>
		public override NumberAtom add(IntegerAtom addend)
		{	
			return new RationalAtom(numerator + addend.thevalue * denominator, denominator).simplify();
		}
	
		/// <summary>
		/// @see #add(IntegerAtom)
		/// </summary>
		public override NumberAtom add(FloatAtom addend)
		{
			return new FloatAtom((numerator + addend.thevalue * denominator) / denominator);
		}
	
		/// <summary>
		/// @see #add(IntegerAtom)
		/// </summary>
		public override NumberAtom add(RationalAtom addend)
		{
			return new RationalAtom(numerator * addend.denominator + addend.numerator * denominator, denominator * addend.denominator).simplify();
		}

		/// <summary>
		/// @see #add(IntegerAtom)
		/// </summary>
		public override NumberAtom add(ComplexAtom addend)
		{
			return addend.add(this);
		}

		/// <summary> 
		/// Takes a NumberAtom, substract its actual value from this, and returns the
		/// result of type NumberAtom. This source deals with different types of NumberAtom. 
		/// The resulting number is promoted to the higher numeric precision
		/// possible to get in order to avoid desired or undesired errors caused by round off or 
		/// other limitations.
		/// @param term NumberAtom  to substract from this
		/// @return NumberAtom representing result of substraction.
		/// </summary>
		public override NumberAtom sub(IntegerAtom term)
		{
			return new RationalAtom(numerator - term.thevalue * denominator, denominator).simplify();			
		}
	
		/// <summary>
		/// @see #sub(IntegerAtom)
		/// </summary>
		public override NumberAtom sub(FloatAtom term)
		{
			return new FloatAtom((numerator - term.thevalue * denominator) / denominator);
		}
	
		/// <summary>
		/// @see #sub(IntegerAtom)
		/// </summary>
		public override NumberAtom sub(RationalAtom term)
		{
			return new RationalAtom(numerator * term.denominator - term.numerator * denominator, denominator * term.denominator).simplify();
		}

		/// <summary>
		/// @see sub(IntegerAtom)
		/// </summary>
		public override NumberAtom sub(ComplexAtom term)
		{
			NumberAtom num = new IntegerAtom(this.numerator);
			NumberAtom den = new IntegerAtom(this.denominator);
			return new ComplexAtom(num.sub(term.real.mul(den)).div(den), term.imaginary.mul(new IntegerAtom(-1))).simplify();
		}

		/// <summary> 
		/// Takes a NumberAtom, factor its actual value to this, and returns the
		/// result of type NumberAtom. This source deals with different types of NumberAtom. 
		/// The resulting number is promoted to the higher numeric precision
		/// possible to get in order to avoid desired or undesired errors caused by round off or 
		/// other limitations.
		/// @param fact NumberAtom factor to multiply
		/// @return NumberAtom representing result of multiplication.
		/// </summary>
		public override NumberAtom mul(IntegerAtom fact)
		{
			return new RationalAtom(numerator * fact.thevalue, denominator).simplify();
		}
	
		/// <summary>
		/// @see #mul(IntegerAtom)
		/// </summary>
		public override NumberAtom mul(FloatAtom fact)
		{
			return new FloatAtom(numerator * fact.thevalue / denominator);
		}
	
		/// <summary>
		/// @see #mul(IntegerAtom)
		/// </summary>
		public override NumberAtom mul(RationalAtom fact)
		{				
			return new RationalAtom(numerator * fact.numerator, denominator * fact.denominator).simplify();
		}

		/// <summary>
		/// @see #mul(IntegerAtom)
		/// </summary>
		public override NumberAtom mul(ComplexAtom fact)
		{				
			NumberAtom num = new IntegerAtom(numerator);
			NumberAtom den = new IntegerAtom(denominator);
			return new ComplexAtom(num.mul(fact.real).div(den), num.mul(fact.imaginary).div(den)).simplify();
		}

		/// <summary> 
		/// Takes a NumberAtom, divisor and returns the
		/// result of type NumberAtom. This source deals with different types of NumberAtom. 
		/// The resulting number is promoted to the higher numeric precision
		/// possible to get in order to avoid desired or undesired errors caused by round off or 
		/// other limitations.
		/// @param divisor NumberAtom to divise this by
		/// @return NumberAtom representing result of division.
		/// </summary> 
		public override NumberAtom div(IntegerAtom fact)
		{							
			return new RationalAtom(numerator, denominator * fact.thevalue).simplify();		
		}
	
		/// <summary>
		/// @see #div(IntegerAtom)
		/// </summary>
		public override NumberAtom div(FloatAtom fact)
		{									   
			return new FloatAtom(numerator / (denominator * fact.thevalue));		   
		}
	
		/// <summary>
		/// @see #div(IntegerAtom)
		/// </summary>
		public override NumberAtom div(RationalAtom fact)
		{							
			return new RationalAtom(numerator * fact.denominator, denominator * fact.numerator).simplify();
		}

		/// <summary>
		/// @see #div(IntegerAtom)
		/// </summary>
		public override NumberAtom div(ComplexAtom fact)
		{							
			NumberAtom num = new IntegerAtom(numerator);
			NumberAtom den = new IntegerAtom(denominator);
			NumberAtom distance = fact.real.mul(fact.real).add(fact.imaginary.mul(fact.imaginary));
			return new ComplexAtom(num.mul(fact.real).div(distance.mul(den)),
								   ((NumberAtom)new IntegerAtom(-numerator)).mul(fact.imaginary).div(distance.mul(den))).simplify();
		}

		/// <summary>
		/// Simplifies the number contained in this object to the simplest form.
		/// If the numerator is 0, returns an IntegerAtom 0.
		/// If the denominator is 1, returns an IntegerAtom representing the numerator
		/// </summary>
		public override NumberAtom simplify()
		{
			if (this.numerator == 0)
			{
				return new IntegerAtom(0);
			}

			if (this.denominator == 1)
			{
				return new IntegerAtom(this.numerator);
			}
		  
			return this;			
		}

		public override NumberAtom pow(ComplexAtom power)
		{
			double localdouble = doubleValue();
			if (localdouble < 0)
				return complexToComplex(new ComplexAtom(new FloatAtom(localdouble), new FloatAtom(0)), power);
			return new FloatAtom(System.Math.Pow(localdouble, power.real.doubleValue())).mul(
				new ComplexAtom(new FloatAtom(System.Math.Cos(power.imaginary.doubleValue() * System.Math.Log(localdouble))), 
				new FloatAtom(System.Math.Sin(power.imaginary.doubleValue() * System.Math.Log(localdouble)))));
		}
		
		public override NumberAtom pow(IntegerAtom power)
		{
			NumberAtom result;
			long lpower = power.getValue();
			if (lpower < 0)
			{
				lpower *= -1;
				result = new RationalAtom(intPower(denominator, lpower), intPower(numerator, lpower)).simplify();
			}
			else
			{
				result = new RationalAtom(intPower(numerator, lpower), intPower(denominator, lpower)).simplify();
			}

			return result;
		}
	  
		public override NumberAtom pow(FloatAtom power)
		{
			NumberAtom result;
			double dpower = power.doubleValue();
			double localdouble = doubleValue();
			if (localdouble < 0)
			{
				result = exptComplex(new ComplexAtom(new FloatAtom(localdouble), new FloatAtom(0)), power);
			}
			else
			{
				result = new FloatAtom(System.Math.Pow(localdouble, dpower));
			}

			return result;
		}

		public override NumberAtom pow(RationalAtom power)
		{
			return pow(new FloatAtom(power.doubleValue()));
		}

		public override RealNumberAtom getCopy()
		{
			return new RationalAtom(numerator, denominator);
		}
	 
		public override void setValue(double value)
		{
			double localdouble = value;
			long denom = 1;
			while (localdouble != (long)localdouble)
			{
				localdouble *= 10;
				denom *= 10;
			}
			RationalAtom reduced = new RationalAtom((long) localdouble, denom);
			this.denominator = reduced.denominator;
			this.numerator = reduced.numerator;
		}  
	}

	/// <summary>
	/// <b>Title</b> SegmentAtom<p>
	/// <b>Description</b> Implements the Kablok Segment atom, which is a Compound
	/// with a different valid operation set and a different syntax representation.<p>
	/// </summary> 
	[System.Serializable]
	public class SegmentAtom : Atom
	{
		public SegmentAtom()
		{
			this.segStart = (Compound) Compound.nil;
			this.segEnd = (Compound) Compound.nil;
		}
		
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
			return getExpression().evaluate(env, globals);
		}

		public virtual SegmentAtom getCopy()
		{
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

			return new SegmentAtom(result.nreverse(), (Compound) Compound.nil);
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
					result = GeneralFunctions.compareTypedExpressionsP(this, eqto);
				}
				else 
				{
					Compound hereCurPos = this.getStart();
					Compound hereEnd = this.getEnd();

					Compound thereCurPos = ((SegmentAtom)eqto).getStart();
					Compound thereEnd = ((SegmentAtom)eqto).getEnd();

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

	/// <summary>
	/// <b>Title</b> StringAtom<p>
	/// <b>Description</b> Implements strings as atoms<p>
	/// </summary>
	[System.Serializable]
	public class StringAtom : Atom
	{
		public StringAtom(String thevalue)
		{
			this.thevalue = thevalue;
		}

		public override Atom typeOf()
		{
			return Sexp.SS_STRING;
		}

		public override String ToString()
		{
			StringBuilder sb = new StringBuilder("\"");
			for (int i = 0; i < thevalue.Length; i++)
			{
				char c = thevalue[i];
				if (c == '\"' || c == '\\')
				{
					sb.Append('\\');
				}
				sb.Append(c);
			}
			sb.Append('\"');
			return sb.ToString();
		}

		public int Length()
		{
			return thevalue.Length;
		}

		public virtual char charAt(int index)
		{
			return thevalue[index];
		}

		public override void printObject( TextWriter port) {
			port.Write('\"');
			for (int i = 0; i < thevalue.Length; i++) {	      
				char c = thevalue[i];
				if (c == '\"' || c == '\\')  {
					port.Write('\\');	
				}
				port.Write(c);
			}
			port.Write('\"');
		}


		public virtual String getValue()
		{
			return thevalue.ToString();
		}

		public override String toUnquotedString()
		{
			return thevalue.ToString();
		}

		public virtual Compound toCharList()
		{
			Compound result = (Compound) Compound.nil;		
			for (int i = thevalue.Length-1; i >= 0; i--) {
				result = new Compound(new CharacterAtom(thevalue[i]), result);
			}
			return result;
		}

		public virtual void setChar(int index, char c) 
		{
			char[] newvalue = thevalue.ToCharArray();
			newvalue[index] = c;
			thevalue = new String(newvalue);
		}

		public override bool Equals(Object s)
		{
			return (s is StringAtom) && thevalue.Equals(((StringAtom)s).thevalue);
		}

		public override bool equal(Sexp eqto) 
		{
			// If we're comparing with another string, we can do a straight comparison.
		    if (eqto is StringAtom)
			{
				return this.thevalue.Equals(((StringAtom)eqto).thevalue);
			}

			// Else... bad luck, we'd have to compare their string representations.
			return this.ToString().Equals(eqto.ToString());
		}

		public override bool equalp(Sexp eqto) 
		{			
			bool result = true;			

			// Desired input :)
			if (!eq(eqto)) {
				// Is other also a string? Ok, lets try a (interesting progress for us) comparison.
				if (eqto is StringAtom) 
				{
					result = String.Compare(thevalue, ((StringAtom)eqto).thevalue, true) == 0;
				} 
				// Nope, ok, lets get the string representation of the atom... and compare.
				else 
				{
					result = String.Compare(ToString(), eqto.ToString(), true) == 0;
				}
			}

			return result;
		}

		public  override int GetHashCode() {
			return this.thevalue.ToLower().GetHashCode();
		}
	  
		private String thevalue;

	}

	/// <summary>
	/// <b>Title</b> SymbolAtom<p>
	/// <b>Description</b> Representation of a symbol<p>
	/// </summary>
	[System.Serializable]
	public class SymbolAtom : Atom, System.Runtime.Serialization.IObjectReference 
	{
		private String name;

		// Hack to eliminate referencial switching when serializing
		public Object GetRealObject( System.Runtime.Serialization.StreamingContext sc)  {
			return SymbolTable.getSymbol(name);
		}

		public SymbolAtom(String name)
		{
			this.name = name;
		}

		public virtual String getName() {
			return this.name;
		}
		
		public override Atom typeOf() {
			return Sexp.SS_SYMBOL;
		}
				
		public override String ToString() {
			return this.name;
		}

		public override void printObject( TextWriter port) {
			port.Write(name);
		}

		public override bool Equals(Object s) {
			if (s == this) return true;
			if (s is SymbolAtom) {
				return name.Equals(((SymbolAtom)s).name);
			}
			return s is String && name.Equals(((String)s).ToLower()); 
		}
		
		public virtual bool Equals(SymbolAtom s) {
			return name.Equals(s.name);
		}

		public virtual bool Equals(String s) {
			return name.Equals(s.ToLower()); 
		}
		
		public override Flowable evaluate(Environment env, Globals globals) {
			Binding binder = env.getBinding(this);
			if (binder != null) 
				// The environment should be passed not to the binding but the value attribute
				// in the Binding class to be compliant with CheckedBinding class
				return binder.thevalue;
			return this;
		}
		
		
		public override bool equal(Sexp eqto) {
			return this == eqto;
		}
		
		
		public override bool equalp(Sexp eqto) {
			return this == eqto;
		}
		
		public override bool constantAtomP() {
			return false;
		}

		public virtual Flowable xectorize(Environment env) { 
			Binding b = env.getBinding(this);
			if (b != null) {
				b.thevalue = new XectorAtom(b.thevalue, this);
				return b.thevalue;
			} else {
				throw new UnknownErrorException("Symbol " + this + " not found in environment.");	
			}

		}

		public virtual Flowable unxectorize(Environment env) {
			Binding b = env.getBinding(this);
			if (b != null) {
				if (b.thevalue is XectorAtom) {
					b.thevalue = ((XectorAtom)b.thevalue).getValue();
					return b.thevalue;
				} else {
					throw new UnknownErrorException("Error 3170");	
				}
			} else {
				throw new UnknownErrorException("Error 3170");	
			}
		}

	}

	/// <summary>
	/// <b>Title</b> XectorAtom<p>
	/// </summary>
	[System.Serializable]
	public class XectorAtom : Atom
	{
		class CallXLambda : InternalFunction {
			Compound args;
			Globals globals;
			public CallXLambda(Compound args, Globals globals) {
				this.args = args;
				this.globals = globals;
			}
			public override Flowable apply(Sexp func) {
				return func.callXOperator(args,globals);
			}
		}
		private Flowable thevalue;
		private SymbolAtom name;

		public XectorAtom(Flowable thevalue, SymbolAtom name) {
			this.thevalue = thevalue;
			this.name = name;
		}
		public override Flowable apply(Flowable args, Flowable exp, Globals globals)
		{
			if (args == KStream.theEmptyStream)
			{
				return KStream.theEmptyStream;
			}
			else if (args is KStream)
			{
				return args.flatmap(new ApplyLambda(this, exp, globals) );
			}
			else if (args is Compound)
			{
				return apply((Compound) args, exp, globals);
			}
			
			throw new SpecialFormException("5100", new Object[]{args,"Compound/KStream", this.GetType().FullName,"[apply]"},true);
		}

		// To solve the double dispatching problem.
		public override Flowable apply(Compound args, Flowable exp, Globals globals) {
			return this.thevalue.flatmap( new CallXLambda(args,globals));
		}
		public virtual Flowable getValue() {
			return this.thevalue;
		}
		public override String ToString() {
			return "[Xector " + this.name.ToString() + "]";
		}
		public override void printObject( TextWriter port) {
			port.Write("[Xector! ");
			this.name.printObject(port);
			port.Write(']');
		}
		public override Atom typeOf() {
			return Sexp.SS_XECTOR;
		}
		public override bool equal(Sexp eqto)
		{
			return this == eqto;
		}
		public override bool equalp(Sexp eqto)
		{
			return this == eqto;
		}
	}
}
