/*
 * Abstract base for the numeric atoms that declares one typed overload per operand kind for each
 * arithmetic operation and for equality. The NumberAtom-typed add, sub, mul, div, pow and
 * Equals(Object) test the argument's runtime type and forward to the matching overload on the
 * receiver. Each subclass therefore decides the result of mixing kinds. Static helpers compute
 * complex powers, logarithms, sines and cosines from double parts. The default transcendental
 * methods work on doubleValue and switch to complex results outside the real domain.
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
	public abstract class NumberAtom:Atom
	{
		public abstract bool Equals(IntegerAtom other);
		public abstract bool Equals(FloatAtom other);
		public abstract bool Equals(RationalAtom other);
		public abstract bool Equals(ComplexAtom other);
		public abstract NumberAtom abs();
		public abstract NumberAtom add(IntegerAtom addend);
		public abstract NumberAtom add(FloatAtom addend);
		public abstract NumberAtom add(RationalAtom addend);
		public abstract NumberAtom add(ComplexAtom addend);
		public abstract NumberAtom sub(IntegerAtom term);
		public abstract NumberAtom sub(FloatAtom term);
		public abstract NumberAtom sub(RationalAtom term);
		public abstract NumberAtom sub(ComplexAtom term);
		public abstract NumberAtom mul(IntegerAtom fact);
		public abstract NumberAtom mul(FloatAtom fact);
		public abstract NumberAtom mul(RationalAtom fact);
		public abstract NumberAtom mul(ComplexAtom fact);
		public abstract NumberAtom div(IntegerAtom fact);
		public abstract NumberAtom div(FloatAtom fact);
		public abstract NumberAtom div(RationalAtom fact);
		public abstract NumberAtom div(ComplexAtom fact);
		public abstract NumberAtom simplify();
		public abstract double doubleValue();
		public abstract NumberAtom pow(ComplexAtom power);
		public abstract NumberAtom pow(IntegerAtom power);
		public abstract NumberAtom pow(FloatAtom power);
		public abstract NumberAtom pow(RationalAtom power);
		/// <summary>
		/// Anything that is not one of the four numeric kinds compares unequal.
		/// </summary>
		public override bool Equals(Object obj)
		{
			if (obj is IntegerAtom)
			{
				return Equals((IntegerAtom) obj);
			}
			if (obj is FloatAtom)
			{
				return Equals((FloatAtom) obj);
			}
			if (obj is ComplexAtom)
			{
				return Equals((ComplexAtom) obj);
			}
			return obj is RationalAtom && Equals((RationalAtom) obj);
		}


		/// <summary>
		/// True only for the same runtime class and the same double value, so 3.0 is not eql to
		/// integer 3 because the classes differ.
		/// </summary>
		public override bool eql(Sexp eqto)
		{
			bool returnV = false;

			if (GetType() == eqto.GetType())
			{
				returnV = doubleValue() == ((NumberAtom)eqto).doubleValue();
			}

			return returnV;
		}
		

		public override bool equal(Sexp eqto)
		{
			return eql(eqto);
		}


		/// <summary>
		/// Cross-kind numeric equality: 3.0 equalp integer 3 resolves to
		/// FloatAtom.Equals(IntegerAtom) and compares the values.
		/// </summary>
		public override bool equalp(Sexp eqto)
		{
			return Equals(eqto);
		}


		/// <summary>
		/// Any argument that is not integer, float or rational is cast to ComplexAtom, so other
		/// NumberAtom kinds throw InvalidCastException. sub, mul and div below dispatch the same
		/// way.
		/// </summary>
		public virtual NumberAtom add(NumberAtom addend)
		{
			if (addend is IntegerAtom)
				return add((IntegerAtom) addend);
			if (addend is FloatAtom)
				return add((FloatAtom) addend);
			if (addend is RationalAtom)
				return add((RationalAtom) addend);
			
			return add((ComplexAtom) addend);
		}


		public virtual NumberAtom sub(NumberAtom term)
		{
			if (term is IntegerAtom)
				return sub((IntegerAtom) term);
			if (term is FloatAtom)
				return sub((FloatAtom) term);
			if (term is RationalAtom)
				return sub((RationalAtom) term);
			
			return sub((ComplexAtom) term);
		}


		public virtual NumberAtom mul(NumberAtom fact)
		{
			if (fact is IntegerAtom)
				return mul((IntegerAtom) fact);
			if (fact is FloatAtom)
				return mul((FloatAtom) fact);
			if (fact is RationalAtom)
				return mul((RationalAtom) fact);
			
			return mul((ComplexAtom) fact);
		}


		public virtual NumberAtom div(NumberAtom fact)
		{
			if (fact is IntegerAtom)
				return div((IntegerAtom) fact);
			if (fact is FloatAtom)
				return div((FloatAtom) fact);
			if (fact is RationalAtom)
				return div((RationalAtom) fact);
			
			return div((ComplexAtom) fact);
		}


		/// <summary>
		/// Uses the same dispatch, but checks rational, complex and float first and casts to
		/// integer last.
		/// </summary>
		public virtual NumberAtom pow(NumberAtom power)
		{
			if (power is RationalAtom)
				return pow((RationalAtom) power);
			else if (power is ComplexAtom)
				return pow((ComplexAtom) power);
			else if (power is FloatAtom)
				return pow((FloatAtom) power);
			return pow((IntegerAtom) power);
		}


		/// <summary>
		/// Multiplies number into 1 power times, so (2, 10) gives 1024, and a zero or negative
		/// power gives 1.
		/// </summary>
		public static long intPower(long number, long power)
		{
		    long returnValue = 1;
		    for (int i = 0; i < power; i++)
    	    	returnValue *= number;

		    return returnValue;
		}


		/// <summary>
		/// Polar form: the modulus is raised to the power and the angle is multiplied by it. i
		/// squared gives radius 1 and angle π, so the result is about −1 with a tiny imaginary part
		/// left unsimplified.
		/// </summary>
		public static ComplexAtom exptComplex(ComplexAtom number, NumberAtom nexp)
		{
			double power = nexp.doubleValue();
			double radius = number.abs().doubleValue();
			double angle = number.angle();
			radius = Math.Pow(radius, power);
			angle *= power;
			return new ComplexAtom(new FloatAtom(radius * Math.Cos(angle)),
			                       new FloatAtom(radius * Math.Sin(angle)));
		}


		/// <summary>
		/// z^(a+bi) = z^a·(cos(b·ln z) + i·sin(b·ln z)), where ln z, the cosine and the sine are
		/// all complex.
		/// </summary>
		public static NumberAtom complexToComplex(ComplexAtom number, ComplexAtom nexp)
		{
			ComplexAtom it = exptComplex(number, nexp.real);
			ComplexAtom thelog = complexLog(number.real.doubleValue(), number.imaginary.doubleValue());
			ComplexAtom therest = new ComplexAtom(thelog.real.mul(nexp.imaginary), thelog.imaginary.mul(nexp.imaginary));
			ComplexAtom tsin = complexSin(therest.real.doubleValue(), therest.imaginary.doubleValue());
			ComplexAtom tcos = complexCos(therest.real.doubleValue(), therest.imaginary.doubleValue());
			return it.mul(tcos.add(tsin.mul(new ComplexAtom(new IntegerAtom(0), new IntegerAtom(1)))));
		}


		public static double cosh(double x)
		{
			return  (Math.Exp(x) + (1.0 / Math.Exp(x))) / 2.0;
		}


		public static double sinh(double x)
		{
			return  (Math.Exp(x) - (1.0 / Math.Exp(x))) / 2.0;
		}


		/// <summary>
		/// Principal log: ln of the modulus plus i times atan2(i, r). (−1, 0) gives 0 + πi.
		/// </summary>
		public static ComplexAtom complexLog(double r, double i)
		{
			double nu =  Math.Sqrt(r*r + i*i);
			return new ComplexAtom(new FloatAtom(Math.Log(nu)), new FloatAtom(Math.Atan2(i, r)));
		}


		/// <summary>
		/// For parameters r and i, the real part is cos r·cosh i and the imaginary part is −sin
		/// r·sinh i.
		/// </summary>
		public static ComplexAtom complexCos(double r, double i)
		{
			return new ComplexAtom(new FloatAtom(Math.Cos(r) * cosh(i)),
			                       new FloatAtom(-1.0 * Math.Sin(r) * sinh(i)));
		}


		/// <summary>
		/// The real part is sin r·cosh i and the imaginary part is cos r·sinh i.
		/// </summary>
		public static ComplexAtom complexSin(double r, double i)
		{
			return new ComplexAtom(new FloatAtom(Math.Sin(r) * cosh(i)),
			                       new FloatAtom(Math.Cos(r) * sinh(i)));
		}


		/// <summary>
		/// Treats the receiver as complex with a zero imaginary part, so a negative receiver gives
		/// a complex result. Log of 8 base 2 is (ln 8 + 0i)/ln 2, which simplify reduces to a real
		/// of about 3.0, while log of −1 base e stays 0 + πi.
		/// </summary>
		public virtual NumberAtom log(NumberAtom cBase)
		{
			NumberAtom t1, t2;
			if (cBase is ComplexAtom)
			{
				t2 = complexLog(((ComplexAtom)cBase).real.doubleValue(),
				                ((ComplexAtom)cBase).imaginary.doubleValue());
			}
			else
			{
				t2 = new FloatAtom(Math.Log(cBase.doubleValue()));
			}
			t1 = complexLog(doubleValue(), 0.0);
			t1 = t1.div(t2);
			return t1.simplify();
		}


		public virtual NumberAtom cos()
		{
			return new FloatAtom(Math.Cos(doubleValue()));
		}


		public virtual NumberAtom sin()
		{
			return new FloatAtom(Math.Sin(doubleValue()));
		}


		public virtual NumberAtom tan()
		{
			return new FloatAtom(Math.Tan(doubleValue()));
		}


		/// <summary>
		/// Outside [−1, 1] the value is promoted to a complex with imaginary part 0.0, which the
		/// constructor keeps, and the complex formula is used. asin below works the same way.
		/// </summary>
		public virtual NumberAtom acos()
		{
			if (doubleValue() <= 1.0 && doubleValue() >= -1.0)
			{
				return new FloatAtom(Math.Acos(doubleValue()));
			}
			else
			{
				return new ComplexAtom(new FloatAtom(doubleValue()),
				                       new FloatAtom(0.0)).acos();
			}
		}


		public virtual NumberAtom asin()
		{
			if (doubleValue() <= 1.0 && doubleValue() >= -1.0)
			{
				return new FloatAtom(Math.Asin(doubleValue()));
			}
			else
			{
				return new ComplexAtom(new FloatAtom(doubleValue()),
				                       new FloatAtom(0.0)).asin();
			}
		}


		public virtual NumberAtom atan()
		{
			return new FloatAtom(Math.Atan(doubleValue()));
		}

		
		public override void printObject(TextWriter output)
		{
			output.Write(ToString());
		}
	}
}
