/*
 * Double-precision float atom whose arithmetic with other number kinds gives FloatAtom results.
 * The exceptions are a complex operand, or a negative base raised to a non-integer power, which
 * lead to a ComplexAtom. Rational operands are folded in through their numerator and denominator
 * in double arithmetic. The value field is public and can be changed through setValue.
 */
using System;
using System.IO;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.primitives;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.streams;
using compounds = Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;
using System.Globalization;

namespace Zenletia.Kablok.Runtime.parser.sexpressions.atoms
{
	[System.Serializable]
	public class FloatAtom:RealNumberAtom
	{
		public double thevalue;
		

		public FloatAtom(double d)
		{
			 thevalue = d;
		}


		/// <summary>
		/// Integral values without an exponent get ".0" appended, so 3 prints as 3.0 and stays
		/// distinct from an integer. 1E+20 keeps its form, and NaN or infinity get no suffix
		/// because their subtraction yields NaN.
		/// </summary>
		public override String ToString()
		{			
			String returnS = thevalue.ToString(CultureInfo.InvariantCulture);
			if ((thevalue - Math.Round(thevalue)) == 0 && returnS.IndexOf("e") == -1 && returnS.IndexOf("E") == -1)
			{
				return returnS + ".0";
			}
			return returnS;
		}


		public override double doubleValue()
		{
			return thevalue;
		}


		public override Atom typeOf()
		{
			return SS_FLOAT;
		}
		

		public double getValue()
		{
			return thevalue;
		}
		

		public override bool Equals(IntegerAtom number)
		{
			return thevalue == number.thevalue;
		}


		public override bool Equals(FloatAtom number)
		{
			return thevalue == number.thevalue;
		}


		public override bool Equals(RationalAtom number)
		{
			return ((number.numerator / (double)number.denominator) == thevalue);
		}


		public override bool Equals(ComplexAtom number)
		{
			return number.imaginary.Equals(new IntegerAtom(0)) && Equals(number.real);
		}

		
		/// <summary>
		/// Hashes the double, which matches Equals(FloatAtom) comparing values.
		/// </summary>
		public override int GetHashCode()
		{
			return thevalue.GetHashCode();
		}


		public override NumberAtom abs()
		{
			return new FloatAtom(Math.Abs(thevalue));
		}


		public override NumberAtom add(IntegerAtom addend)
		{
			return new FloatAtom(thevalue + addend.thevalue);
		}


		public override NumberAtom add(FloatAtom addend)
		{
			return new FloatAtom(thevalue + addend.thevalue);
		}


		/// <summary>
		/// Computes (v·d + n)/d in double arithmetic, so 0.5 plus 1/4 gives (2 + 1)/4 = 0.75.
		/// </summary>
		public override NumberAtom add(RationalAtom addend)
		{
			return new FloatAtom((thevalue * addend.denominator + addend.numerator) /
			                     addend.denominator);
		}


		public override NumberAtom add(ComplexAtom addend)
		{
			return new ComplexAtom(add(addend.real), addend.imaginary).simplify();
		}


		public override NumberAtom sub(IntegerAtom term)
		{
			return new FloatAtom(thevalue - term.thevalue);
		}


		public override NumberAtom sub(FloatAtom term)
		{
			return new FloatAtom(thevalue - term.thevalue);
		}


		public override NumberAtom sub(RationalAtom term)
		{
			return new FloatAtom((thevalue * term.denominator - term.numerator) /
			                      term.denominator);
		}


		/// <summary>
		/// The real part is subtracted, and the complex's imaginary part is negated by multiplying
		/// it by −1.
		/// </summary>
		public override NumberAtom sub(ComplexAtom term)
		{
			return new ComplexAtom(sub(term.real),
			                       term.imaginary.mul(new IntegerAtom(-1))).simplify();
		}


		public override NumberAtom mul(IntegerAtom fact)
		{
			return new FloatAtom(thevalue * fact.thevalue);
		}


		public override NumberAtom mul(FloatAtom fact)
		{
			return new FloatAtom(thevalue * fact.thevalue);
		}


		public override NumberAtom mul(RationalAtom fact)
		{
			return new FloatAtom(thevalue * fact.numerator / fact.denominator);
		}


		public override NumberAtom mul(ComplexAtom fact)
		{
			return new ComplexAtom(mul(fact.real), mul(fact.imaginary)).simplify();
		}


		public override NumberAtom div(IntegerAtom fact)
		{
			return new FloatAtom(thevalue / fact.thevalue);
		}


		public override NumberAtom div(FloatAtom fact)
		{
			return new FloatAtom(thevalue / fact.thevalue);
		}


		public override NumberAtom div(RationalAtom fact)
		{
			return new FloatAtom(thevalue * fact.denominator / fact.numerator);
		}


		/// <summary>
		/// a/(c+di) = (ac − adi)/(c² + d²), where x is the squared modulus of the divisor.
		/// </summary>
		public override NumberAtom div(ComplexAtom fact)
		{
			NumberAtom x = fact.real.mul(fact.real).add(fact.imaginary.mul(fact.imaginary));
			return new ComplexAtom(mul(fact.real).div(x),
			                       new FloatAtom(-thevalue).mul(fact.imaginary).div(x)).simplify();
		}


		public override NumberAtom simplify()
		{
			return this;
		}


		/// <summary>
		/// Negative bases go to the full complex formula. Otherwise a^(c+di) = a^c·(cos(d·ln a) +
		/// i·sin(d·ln a)).
		/// </summary>
		public override NumberAtom pow(ComplexAtom power)
		{
			double realToM = doubleValue();
			if (realToM < 0)
				return complexToComplex(new ComplexAtom(new FloatAtom(realToM), new FloatAtom(0)), power);
			return new FloatAtom(Math.Pow(realToM, power.real.doubleValue())).mul(new ComplexAtom(new FloatAtom(Math.Cos(power.imaginary.doubleValue() * Math.Log(realToM))), new FloatAtom(Math.Sin(power.imaginary.doubleValue() * Math.Log(realToM)))));
		}


		/// <summary>
		/// The integer exponent is widened to double for Math.Pow, so the result is always a float.
		/// </summary>
		public override NumberAtom pow(IntegerAtom power)
		{
			long nexp = power.getValue();
			double thebase = getValue();
			return new FloatAtom(Math.Pow(thebase, nexp));
		}


		/// <summary>
		/// A negative base uses the polar form |b|^n·(cos πn + i·sin πn) and returns an
		/// unsimplified ComplexAtom. (−4)^0.5 gives about 2i, with a tiny nonzero real part from
		/// rounding in cos(π/2).
		/// </summary>
		public override NumberAtom pow(FloatAtom power)
		{
			NumberAtom z;
			double nexp = power.doubleValue();
			double thebase = doubleValue();
			if (thebase < 0)
			{
				double u = Math.Pow(Math.Abs(thebase), nexp);
				z = new ComplexAtom(new FloatAtom(u * Math.Cos(System.Math.PI * nexp)),
				                    new FloatAtom(u * Math.Sin(System.Math.PI * nexp)));
			}
			else
				z = new FloatAtom(Math.Pow(thebase, nexp));
			return z;
		}


		/// <summary>
		/// A rational exponent is converted to a float exponent, so negative bases take the polar
		/// path above.
		/// </summary>
		public override NumberAtom pow(RationalAtom power)
		{
			return pow(new FloatAtom(power.doubleValue()));
		}


		/// <summary>
		/// Returns a separate FloatAtom, so setValue on the copy leaves this one unchanged.
		/// </summary>
		public override RealNumberAtom getCopy()
		{
			return new FloatAtom(thevalue);
		}
		

		public override void setValue(double thevalue)
		{
			this.thevalue = thevalue;
		}
	}
}
