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
		/// <summary>
		/// The constructor leaves denominator positive, the sign on numerator and the pair reduced.
		/// Equals(RationalAtom), equal and GetHashCode compare the fields directly, so any code
		/// writing these public fields must keep that form.
		/// </summary>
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
				// A zero denominator raises 3400 with the numerator as its argument, whatever the
				// numerator's sign.
				throw new PrimitiveFunctionException("3400", new Object[]{numerator + ""}, true);
			}

			// Zero is not reduced: 0/-6 is stored as 0/6. simplify turns it into IntegerAtom 0.
			if (numerator == 0)
			{
				this.numerator = 0;
				this.denominator = System.Math.Abs(denominator);
				return;
			}

			bool negativeRational = false;
		    
			// Normalises signs so both parts are positive before reduction. -3/-6 becomes 3/6, and
			// 3/-6 becomes 3/6 with the negative flag set.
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
			// gcd expects the larger value first. For 6/4, gcd(6,4) goes 6%4=2, then 4%2=0, giving
			// 2, so the result is 3/2.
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
				
			// The sign is restored on the numerator only: -4/6 becomes -2/3.
			this.numerator = ((negativeRational) ? -1 : 1) * (numerator / gcd);
			this.denominator = denominator / gcd;
		}

		//Calculus of greatest common divisor. Using euclid's algorithm. (Dividend an
		//Divisor respectively).
		private long gcd(long m, long n)
		{			  
			// Both arguments are positive here, and the loop returns n at the first zero
			// remainder.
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
			return numerator / (double)denominator;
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
			// Compared through a double, so very large numerators and denominators are compared
			// after rounding.
			return numerator / (double)denominator == number.thevalue;
		}
		public override bool Equals(FloatAtom number)
		{
			return numerator / (double)denominator == number.thevalue;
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
			// Built from the reduced fields, matching field-wise equality: 1/2 and 2/4 both hash
			// as "1/2".
			return (numerator + "/" + denominator).GetHashCode();
		}

		/// <summary>
		/// Obtains the absolute value of the number.
		/// This value obtained is strictly positive.
		/// @return NumberAtom representing absolute value of this.
		/// </summary>
		public override NumberAtom abs()
		{
			// simplify may return an IntegerAtom, for example abs(-4/1) gives 4.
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
			// n/d + k = (n + k*d)/d, so 1/2 + 3 = 7/2.
			return new RationalAtom(numerator + addend.thevalue * denominator, denominator).simplify();
		}
	
		/// <summary>
		/// @see #add(IntegerAtom)
		/// </summary>
		public override NumberAtom add(FloatAtom addend)
		{
			// Mixing with a float always yields a FloatAtom.
			return new FloatAtom((numerator + addend.thevalue * denominator) / denominator);
		}
	
		/// <summary>
		/// @see #add(IntegerAtom)
		/// </summary>
		public override NumberAtom add(RationalAtom addend)
		{
			// Cross-multiplies: 1/2 + 1/3 = (3 + 2)/6 = 5/6.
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
			// Real part is (n - re*d)/d. The imaginary part is negated.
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
			// Dividing by integer 0 makes the denominator 0 and raises 3400.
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
			// Multiplies by the reciprocal, so a zero divisor raises 3400.
			return new RationalAtom(numerator * fact.denominator, denominator * fact.numerator).simplify();
		}

		/// <summary>
		/// @see #div(IntegerAtom)
		/// </summary>
		public override NumberAtom div(ComplexAtom fact)
		{							
			NumberAtom num = new IntegerAtom(numerator);
			NumberAtom den = new IntegerAtom(denominator);
			// (n/d)/(a+bi) = n(a - bi) / (d(a² + b²)). distance holds a² + b².
			NumberAtom distance = fact.real.mul(fact.real).add(fact.imaginary.mul(fact.imaginary));
			return new ComplexAtom(num.mul(fact.real).div(distance.mul(den)),
								   new IntegerAtom(-numerator).mul(fact.imaginary).div(distance.mul(den))).simplify();
		}

		/// <summary>
		/// Simplifies the number contained in this object to the simplest form.
		/// If the numerator is 0, returns an IntegerAtom 0.
		/// If the denominator is 1, returns an IntegerAtom representing the numerator
		/// </summary>
		public override NumberAtom simplify()
		{
			// Returns this, not a copy, when the value is not integral.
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
			// A negative base goes through the complex path. Real Math.Log of a negative value is
			// NaN.
			if (localdouble < 0)
				return complexToComplex(new ComplexAtom(new FloatAtom(localdouble), new FloatAtom(0)), power);
			// x^(a+bi) = x^a * (cos(b ln x) + i sin(b ln x)).
			return new FloatAtom(System.Math.Pow(localdouble, power.real.doubleValue())).mul(
				new ComplexAtom(new FloatAtom(System.Math.Cos(power.imaginary.doubleValue() * System.Math.Log(localdouble))), 
				new FloatAtom(System.Math.Sin(power.imaginary.doubleValue() * System.Math.Log(localdouble)))));
		}
		
		public override NumberAtom pow(IntegerAtom power)
		{
			NumberAtom result;
			long lpower = power.getValue();
			// A negative exponent swaps the parts: (2/3)^-2 = 9/4.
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
			// Math.Pow of a negative base with a non-integer exponent is NaN, hence the complex
			// route.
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
			// A rational exponent is applied as a double.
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
			// Scales by 10 until the value is integral, then reduces through the constructor: 0.25
			// becomes 25/100, then 1/4.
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
}
