/*
 * Wraps a signed 64-bit integer as a numeric atom and implements its side of the arithmetic double
 * dispatch, where each add, sub, mul, div, pow and Equals overload takes the other operand's
 * concrete type and picks the result type from it. Integer with integer stays an integer for add,
 * sub and mul, while integer division builds a rational and simplifies it. Float operands yield
 * floats, and rational or complex operands build the matching type and call simplify on it. Some
 * complex cases hand the work to the complex operand's own methods.
 */
namespace Zenletia.Kablok.Runtime.parser.sexpressions.atoms
{
    using System;

    using evaluator.environments;
    using evaluator;
    using Compound = Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound;
    [Serializable]
    public class IntegerAtom : RealNumberAtom
    {
        /// <summary>
        /// Public and mutable: setValue overwrites it in place, while getCopy returns a separate
        /// atom holding the same number.
        /// </summary>
        public long thevalue;
        public IntegerAtom(long l)
        {
            this.thevalue = l;
        }
        public override String ToString()
        {
            return this.thevalue.ToString();
        }
        public override Atom typeOf()
        {
            return SS_INTEGER;
        }
        public virtual long getValue()
        {
            return this.thevalue;
        }
        public override double doubleValue()
        {
            return this.thevalue;
        }
        public override bool Equals(IntegerAtom number)
        {
            return this.thevalue == number.thevalue;
        }
        public override bool Equals(FloatAtom number)
        {
            // The long is converted to double for the comparison, so 3 equals a FloatAtom holding
            // 3.0.
            return this.thevalue == number.thevalue;
        }
        public override bool Equals(RationalAtom number)
        {
            // The rational is turned into a double quotient before comparing, so 6/2 gives 3.0 and
            // equals the integer 3.
            return (number.numerator / ((double) number.denominator)) == this.thevalue;
        }
        public override bool Equals(ComplexAtom number)
        {
            return number.Equals(this);
        }
        public override bool eq(Sexp eqto)
        {
            // Only another IntegerAtom passes the type test, so a FloatAtom holding the same
            // number is never eq to this atom.
            return eqto is IntegerAtom && this.Equals(eqto);
        }
        public override int GetHashCode()
        {
            return this.thevalue.GetHashCode();
        }
        public override NumberAtom abs()
        {
            return new IntegerAtom(System.Math.Abs(this.thevalue));
        }
        public override NumberAtom add(IntegerAtom addend)
        {
            return new IntegerAtom(this.thevalue + addend.thevalue);
        }
        public override NumberAtom add(FloatAtom addend)
        {
            return new FloatAtom(this.thevalue + addend.thevalue);
        }
        public override NumberAtom add(RationalAtom addend)
        {
            // Rewrites a + n/d as (a*d + n)/d, for example 2 + 1/3 = (6+1)/3 = 7/3.
            return new RationalAtom((this.thevalue * addend.denominator) + addend.numerator, addend.denominator).simplify();
        }
        public override NumberAtom add(ComplexAtom addend)
        {
            return addend.add(this);
        }
        public override NumberAtom sub(IntegerAtom term)
        {
            return new IntegerAtom(this.thevalue - term.thevalue);
        }
        public override NumberAtom sub(FloatAtom term)
        {
            return new FloatAtom(this.thevalue - term.thevalue);
        }
        public override NumberAtom sub(RationalAtom term)
        {
            // Same common-denominator step as add, for example 2 - 1/3 = (6-1)/3 = 5/3.
            return new RationalAtom((this.thevalue * term.denominator) - term.numerator, term.denominator).simplify();
        }
        public override NumberAtom sub(ComplexAtom term)
        {
            // a - (b + ci) = (a - b) + (-c)i, where the imaginary part is negated by multiplying
            // it by -1.
            return new ComplexAtom(sub(term.real), term.imaginary.mul(new IntegerAtom(-1))).simplify();
        }
        public override NumberAtom mul(IntegerAtom fact)
        {
            return new IntegerAtom(this.thevalue * fact.thevalue);
        }
        public override NumberAtom mul(FloatAtom fact)
        {
            return new FloatAtom(this.thevalue * fact.thevalue);
        }
        public override NumberAtom mul(RationalAtom fact)
        {
            // 2 * 3/4 gives 6/4 before simplify reduces it.
            return new RationalAtom(this.thevalue * fact.numerator, fact.denominator).simplify();
        }
        public override NumberAtom mul(ComplexAtom fact)
        {
            return new ComplexAtom(mul(fact.real), mul(fact.imaginary)).simplify();
        }
        public override NumberAtom div(IntegerAtom fact)
        {
            // Going through a rational keeps the result exact, so 7 / 2 becomes 7/2 rather than a
            // truncated 3.
            return new RationalAtom(this.thevalue, fact.thevalue).simplify();
        }
        public override NumberAtom div(FloatAtom fact)
        {
            // The long is promoted to double, so 7 / 2.0 gives 3.5.
            return new FloatAtom(this.thevalue / fact.thevalue);
        }
        public override NumberAtom div(RationalAtom fact)
        {
            // a / (n/d) = (a*d)/n, for example 2 / (3/4) = 8/3.
            return new RationalAtom(this.thevalue * fact.denominator, fact.numerator).simplify();
        }
        public override NumberAtom div(ComplexAtom fact)
        {
            // den is the squared modulus re² + im² of the divisor.
            NumberAtom den = fact.real.mul(fact.real).add(fact.imaginary.mul(fact.imaginary));
            // a/(b + ci) = a(b - ci)/(b² + c²); for 1/(1 + i), den is 2, the real part is 1/2 and
            // the imaginary part is -1/2.
            return new ComplexAtom(mul(fact.real).div(den), new IntegerAtom(-this.thevalue).mul(fact.imaginary).div(den)).simplify();
        }
        public override NumberAtom simplify()
        {
            return this;
        }
        public override NumberAtom pow(ComplexAtom power)
        {
            double baseValue = this.getValue();
            // A negative base has no real logarithm, so it is promoted to a complex number with a
            // zero imaginary part and passed to complexToComplex.
            if (baseValue < 0)
                return complexToComplex(new ComplexAtom(new FloatAtom(baseValue), new FloatAtom(0)), power);
            // Uses a^(x+iy) = a^x·(cos(y·ln a) + i·sin(y·ln a)); for a = 1 the logarithm is 0, so
            // the result is 1·(1 + 0i).
            return new FloatAtom(System.Math.Pow(baseValue, power.real.doubleValue())).mul(new ComplexAtom(new FloatAtom(System.Math.Cos(power.imaginary.doubleValue() * System.Math.Log(baseValue))), new FloatAtom(System.Math.Sin(power.imaginary.doubleValue() * System.Math.Log(baseValue)))));
        }
        public override NumberAtom pow(IntegerAtom power)
        {
            NumberAtom res;
            long newpower = power.getValue();
            long baseValue = this.getValue();
            // A positive exponent stays an integer, while zero and negative exponents take the
            // reciprocal branch, so 2^-3 becomes 1/intPower(2, 3) = 1/8.
            if (newpower > 0)
            {
                res = new IntegerAtom(intPower(baseValue, newpower));
            }
            else
            {
                res = new RationalAtom(1, intPower(baseValue, (newpower < 0) ? newpower * -1 : newpower)).simplify();
            }
            return res;
        }
        public override NumberAtom pow(FloatAtom power)
        {
            NumberAtom res;
            double newpower = power.getValue();
            double baseValue = this.getValue();
            if (baseValue < 0.0)
            {
                // Negative base with a real exponent gives the principal complex value |b|^p·(cos
                // πp + i·sin πp); for (-4)^0.5, a = 2 and the result is about 0 + 2i.
                double a = System.Math.Pow(System.Math.Abs(baseValue), newpower);
                res = new ComplexAtom(new FloatAtom(a * System.Math.Cos(System.Math.PI * newpower)), new FloatAtom(a * System.Math.Sin(System.Math.PI * newpower)));
            }
            else
            {
                res = new FloatAtom(System.Math.Pow(baseValue, newpower));
            }
            return res;
        }
        public override NumberAtom pow(RationalAtom power)
        {
            // The exponent becomes a double, so 8^(1/3) is computed as Math.Pow(8, 0.333…) and
            // returns a float near 2 instead of an exact integer.
            return this.pow(new FloatAtom(power.doubleValue()));
        }
        //Returns the copy of the actual integer instance
        public override RealNumberAtom getCopy()
        {
            return new IntegerAtom(this.thevalue);
        }
        public override void setValue(double thevalue)
        {
            // The cast truncates toward zero, so 2.9 stores 2 and -2.9 stores -2.
            this.thevalue = (long)thevalue;
        }
    }
}
