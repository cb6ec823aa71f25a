/*
 * Complex number atom that holds separate real and imaginary NumberAtom parts and supports
 * arithmetic, comparison, powers, logarithms and trigonometry on that pair. Arithmetic combines
 * the parts through their own typed operations and then calls simplify. A result whose imaginary
 * part equals integer zero therefore comes back as a plain real number rather than a ComplexAtom.
 * Powers, logs and trig go through the static helpers inherited from NumberAtom, which work on
 * doubles, so exact integer or rational parts become floats there. The inverse functions chain
 * pow, mul, add and log on intermediate results.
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
	public class ComplexAtom:NumberAtom
	{
		public NumberAtom real;
		public NumberAtom imaginary;

		/// <summary>
		/// Parts must be real, so nesting a complex inside a complex throws NumericException. A
		/// zero imaginary part is kept as given, and only simplify collapses it.
		/// </summary>
		public ComplexAtom(NumberAtom real, NumberAtom imaginary)
		{
			if (real is ComplexAtom || imaginary is ComplexAtom)
			{
				throw new NumericException("Cannot create complex with a complex with RE: " + real + " and IM: " + imaginary);
			}
			this.real=real;
			this.imaginary=imaginary;
		}


		public override String ToString()
		{
			return "#c(" + real.ToString() + ' ' + imaginary.ToString() + ')';
		}


		public override Atom typeOf()
		{
			return SS_COMPLEX;
		}


		/// <summary>
		/// Each part is compared with its own eql, and a non-complex argument always yields false.
		/// </summary>
		public override bool eql(Sexp eqto)
		{
			bool returnV = false;
			
			if (eqto is ComplexAtom)
			{
				ComplexAtom c = (ComplexAtom)eqto;
				returnV = real.eql(c.real) && imaginary.eql(c.imaginary);
			}

			return returnV;
		}


		/// <summary>
		/// True when both parts have the same type symbols as the other number's parts, whatever
		/// their values.
		/// </summary>
		public virtual bool equalInternalTypes(ComplexAtom number)
		{
			return real.typeOf() == number.real.typeOf() && imaginary.typeOf() == number.imaginary.typeOf();
		}


		/// <summary>
		/// A complex equals a real only when its imaginary part equals integer zero and its real
		/// part equals that number.
		/// </summary>
		public override bool Equals(IntegerAtom number)
		{
			return imaginary.Equals(new IntegerAtom(0)) && real.Equals(number);
		}


		public override bool Equals(FloatAtom number)
		{
			return imaginary.Equals(new IntegerAtom(0)) && real.Equals(number);
		}


		/// <summary>
		/// The rational is turned into a FloatAtom of numerator/denominator before the comparison,
		/// so the match is by double value.
		/// </summary>
		public override bool Equals(RationalAtom number)
		{
			return imaginary.Equals(new IntegerAtom(0)) && real.Equals(new FloatAtom(number.numerator / (double)number.denominator));
		}


		public override bool Equals(ComplexAtom number)
		{
			return real.Equals(number.real) && imaginary.Equals(number.imaginary);
		}


		/// <summary>
		/// Modulus sqrt(re² + im²) is computed through the parts' own mul and add and then taken as
		/// a double. For 3+4i, 9 + 16 = 25, which gives 5.0.
		/// </summary>
		public override NumberAtom abs()
		{
			NumberAtom sreal = real.mul(real);
			NumberAtom simaginary = imaginary.mul(imaginary);
			NumberAtom to_sqrt = sreal.add(simaginary);
			return new FloatAtom(Math.Sqrt(to_sqrt.doubleValue()));
		}


		public override NumberAtom add(IntegerAtom addend)
		{
			return new ComplexAtom(real.add(addend), imaginary).simplify();
		}


		public override NumberAtom add(FloatAtom addend)
		{
			return new ComplexAtom(real.add(addend), imaginary).simplify();
		}


		/// <summary>
		/// Rebuilds real + n/d as (real·d + n)/d and leaves the imaginary part unchanged. A real
		/// part of 1 plus 1/2 becomes (2 + 1)/2.
		/// </summary>
		public override NumberAtom add(RationalAtom addend)
		{
			return new ComplexAtom(real.mul(new IntegerAtom(addend.denominator)).add(new IntegerAtom(addend.numerator)).div(new IntegerAtom(addend.denominator)), imaginary).simplify();
		}


		public override NumberAtom add(ComplexAtom addend)
		{
			return new ComplexAtom(real.add(addend.real), imaginary.add(addend.imaginary)).simplify();
		}


		public override NumberAtom sub(IntegerAtom term)
		{
			return new ComplexAtom(real.sub(term),imaginary).simplify();
		}


		public override NumberAtom sub(FloatAtom term)
		{
			return new ComplexAtom(real.sub(term),imaginary).simplify();
		}


		/// <summary>
		/// Rebuilds real − n/d as (real·d − n)/d and leaves the imaginary part unchanged.
		/// </summary>
		public override NumberAtom sub(RationalAtom term)
		{
			return new ComplexAtom(real.mul(new IntegerAtom(term.denominator)).sub(new IntegerAtom(term.numerator)).div(new IntegerAtom(term.denominator)), imaginary).simplify();
		}


		public override NumberAtom sub(ComplexAtom term)
		{
			return new ComplexAtom(real.sub(term.real), imaginary.sub(term.imaginary)).simplify();
		}


		public override NumberAtom mul(IntegerAtom fact)
		{
			return new ComplexAtom(real.mul(fact), imaginary.mul(fact)).simplify();
		}


		public override NumberAtom mul(FloatAtom fact)
		{
			return new ComplexAtom(real.mul(fact), imaginary.mul(fact)).simplify();
		}


		/// <summary>
		/// Both parts are multiplied by the numerator and then divided by the denominator.
		/// </summary>
		public override NumberAtom mul(RationalAtom fact)
		{
			return new ComplexAtom(real.mul(new IntegerAtom(fact.numerator)).div(new IntegerAtom(fact.denominator)),
			                       imaginary.mul(new IntegerAtom(fact.numerator)).div(new IntegerAtom(fact.denominator))).simplify();
		}


		/// <summary>
		/// (a+bi)(c+di) = (ac − bd) + (ad + bc)i, so (1+2i)(3+4i) gives −5 + 10i.
		/// </summary>
		public override NumberAtom mul(ComplexAtom fact)
		{
			return new ComplexAtom(real.mul(fact.real).sub(imaginary.mul(fact.imaginary)), 
			                       real.mul(fact.imaginary).add(imaginary.mul(fact.real))).simplify();
		}


		public override NumberAtom div(IntegerAtom fact)
		{
			return new ComplexAtom(real.div(fact),imaginary.div(fact)).simplify();
		}


		public override NumberAtom div(FloatAtom fact)
		{
			return new ComplexAtom(real.div(fact),imaginary.div(fact)).simplify();
		}


		/// <summary>
		/// Dividing by n/d multiplies both parts by d and then divides them by n.
		/// </summary>
		public override NumberAtom div(RationalAtom fact)
		{
			return new ComplexAtom(real.mul(new IntegerAtom(fact.denominator)).div(new IntegerAtom(fact.numerator)),
			                       imaginary.mul(new IntegerAtom(fact.denominator)).div(new IntegerAtom(fact.numerator))).simplify();
		}


		/// <summary>
		/// Multiplies by the conjugate: x = c² + d², the real part is (ac + bd)/x and the imaginary
		/// part is (bc − ad)/x. For (1+2i)/(3+4i), x = 25, the real part is 11/25 and the imaginary
		/// part is 2/25.
		/// </summary>
		public override NumberAtom div(ComplexAtom fact)
		{
			NumberAtom x = fact.real.mul(fact.real).add(fact.imaginary.mul(fact.imaginary));
			return new ComplexAtom(real.mul(fact.real).add(imaginary.mul(fact.imaginary)).div(x),
			                       imaginary.mul(fact.real).sub(real.mul(fact.imaginary)).div(x)).simplify();
		}


		/// <summary>
		/// Called at the end of every arithmetic method here. When the imaginary part equals
		/// integer zero it returns the simplified real part, and otherwise it returns this same
		/// object.
		/// </summary>
		public override NumberAtom simplify()
		{
			if (imaginary.Equals(new IntegerAtom(0)))
				return real.simplify();
			else
				return this;
		}


		/// <summary>
		/// Always throws FatalErrorException. The base eql calls doubleValue, which is why eql is
		/// overridden above.
		/// </summary>
		public override double doubleValue()
		{
			throw new FatalErrorException("MethodInfo doubleValue() not implemented for complex numbers");
		}


		/// <summary>
		/// A complex exponent needs the full formula in complexToComplex. Real exponents use the
		/// polar form in exptComplex, which converts the exponent to a double.
		/// </summary>
		public override NumberAtom pow(ComplexAtom power)
		{
			return complexToComplex(this, power);
		}


		public override NumberAtom pow(IntegerAtom power)
		{
			return exptComplex(this, power);
		}


		public override NumberAtom pow(FloatAtom power)
		{
			return exptComplex(this, power);
		}


		public override NumberAtom pow(RationalAtom power)
		{
			return exptComplex(this, power);
		}


		/// <summary>
		/// Computes log base b as ln(z)/ln(b), where ln(z) comes from complexLog and the base's log
		/// is complex only when the base is. Log of i base e is (0 + (π/2)i) divided by 1.0, which
		/// stays complex.
		/// </summary>
		public override NumberAtom log(NumberAtom cBase)
		{
			NumberAtom t1, t2;
			if (cBase is ComplexAtom)
			{
				t2 = complexLog(((ComplexAtom)cBase).real.doubleValue(), ((ComplexAtom)cBase).imaginary.doubleValue());
			}
			else
			{
				t2 = new FloatAtom(Math.Log(cBase.doubleValue()));
			}
			t1 = complexLog(real.doubleValue(), imaginary.doubleValue());
			t1 = t1.div(t2);
			return t1.simplify();
		}


		public override NumberAtom cos()
		{
			return complexCos(real.doubleValue(), imaginary.doubleValue());
		}


		public override NumberAtom sin()
		{
			return complexSin(real.doubleValue(), imaginary.doubleValue());
		}


		/// <summary>
		/// tan is sin/cos, each computed from the parts as doubles and then divided with complex
		/// division.
		/// </summary>
		public override NumberAtom tan()
		{
			double _real = real.doubleValue();
			double _imaginary = imaginary.doubleValue();
			return complexSin(_real,_imaginary).div(complexCos(_real,_imaginary));
		}


		/// <summary>
		/// Computes −i·ln(z + i·sqrt(1 − z²)) step by step. Any step may return a simplified real,
		/// and the next operation then dispatches on that type.
		/// </summary>
		public override NumberAtom acos()
		{
			// This makes sense only for complex numbers!
			NumberAtom result = pow(new IntegerAtom(2));
			result = result.mul(new IntegerAtom(-1));
			result = result.add(new IntegerAtom(1));
			result = result.pow(new FloatAtom(.5));
			result = result.mul(new ComplexAtom(new IntegerAtom(0), new IntegerAtom(1)));
			result = result.add(this);
			result = result.log(new FloatAtom(Math.E));
			return result.mul(new ComplexAtom(new IntegerAtom(0), new IntegerAtom(-1)));
		}


		/// <summary>
		/// Computes −i·ln(iz + sqrt(1 − z²)), with theJ as the unit i.
		/// </summary>
		public override NumberAtom asin()
		{

			// This makes sense only for complex numbers!
			ComplexAtom theJ = new ComplexAtom(new IntegerAtom(0), new IntegerAtom(1));
			NumberAtom result = pow(new IntegerAtom(2)).mul(new IntegerAtom(-1));
			result = result.add(new IntegerAtom(1));
			result = result.pow(new FloatAtom(.5));
			result = result.add(theJ.mul(this));
			result = result.log(new FloatAtom(Math.E));
			result = result.mul(theJ.mul(new IntegerAtom(-1)));
			return result;
		}


		/// <summary>
		/// Computes (−i/2)·ln((i − z)/(i + z)).
		/// </summary>
		public override NumberAtom atan()
		{
			// This makes sense only for complex numbers!
			ComplexAtom theJ = new ComplexAtom(new IntegerAtom(0), new IntegerAtom(1));
			NumberAtom result = theJ.sub(this);
			result = result.div(theJ.add(this));
			result = result.log(new FloatAtom(Math.E));
			result = result.mul(theJ.mul(new RationalAtom(-1L, 2L)));
			return result;
		}


		/// <summary>
		/// Returns the argument in radians. Each explicit branch gives the same value as Math.Atan2
		/// for its quadrant. A negative real part with a zero imaginary part falls through to Atan2
		/// and gives π, and 0 + 0i gives 0.
		/// </summary>
		public virtual double angle()
		{
			double x = real.doubleValue();
			double y = imaginary.doubleValue();
			if (x < 0.0 && y < 0.0)
				return Math.Atan(y / x) - System.Math.PI;

			if (x == 0.0 && y > 0.0)
				return System.Math.PI / 2.0;

			if (x == 0.0 && y < 0.0)
				return -System.Math.PI / 2.0;
			
			if (x > 0.0 && y < 0.0)
				return Math.Atan(y / x);
			
			if (x < 0.0 && y > 0.0)
				return System.Math.PI + Math.Atan(y / x);
			
			else
				return Math.Atan2(y, x);
		}


		/// <summary>
		/// Checks for the same object first. Otherwise another complex matches when each of its
		/// parts is eq to the corresponding part here.
		/// </summary>
		public override bool equal(Sexp eqto)
		{
			if (eq(eqto))
				return true;
			if (eqto is ComplexAtom) {
				ComplexAtom o = (ComplexAtom)eqto;
				return o.real.eq(real) && o.imaginary.eq(imaginary);
			}
			return false;
		}
	}
}
