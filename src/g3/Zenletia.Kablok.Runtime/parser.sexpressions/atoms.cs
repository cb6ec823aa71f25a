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


		public override bool equalp(Sexp eqto)
		{
			return Equals(eqto);
		}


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


		public static long intPower(long number, long power)
		{
		    long returnValue = 1;
		    for (int i = 0; i < power; i++)
    	    	returnValue *= number;

		    return returnValue;
		}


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


		public static ComplexAtom complexLog(double r, double i)
		{
			double nu =  Math.Sqrt(r*r + i*i);
			return new ComplexAtom(new FloatAtom(Math.Log(nu)), new FloatAtom(Math.Atan2(i, r)));
		}


		public static ComplexAtom complexCos(double r, double i)
		{
			return new ComplexAtom(new FloatAtom(Math.Cos(r) * cosh(i)),
			                       new FloatAtom(-1.0 * Math.Sin(r) * sinh(i)));
		}


		public static ComplexAtom complexSin(double r, double i)
		{
			return new ComplexAtom(new FloatAtom(Math.Sin(r) * cosh(i)),
			                       new FloatAtom(Math.Cos(r) * sinh(i)));
		}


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


	[System.Serializable]
	public class ComplexAtom:NumberAtom
	{
		public NumberAtom real;
		public NumberAtom imaginary;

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


		public virtual bool equalInternalTypes(ComplexAtom number)
		{
			return real.typeOf() == number.real.typeOf() && imaginary.typeOf() == number.imaginary.typeOf();
		}


		public override bool Equals(IntegerAtom number)
		{
			return imaginary.Equals(new IntegerAtom(0)) && real.Equals(number);
		}


		public override bool Equals(FloatAtom number)
		{
			return imaginary.Equals(new IntegerAtom(0)) && real.Equals(number);
		}


		public override bool Equals(RationalAtom number)
		{
			return imaginary.Equals(new IntegerAtom(0)) && real.Equals(new FloatAtom((double)number.numerator / (double)number.denominator));
		}


		public override bool Equals(ComplexAtom number)
		{
			return real.Equals(number.real) && imaginary.Equals(number.imaginary);
		}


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


		public override NumberAtom mul(RationalAtom fact)
		{
			return new ComplexAtom(real.mul(new IntegerAtom(fact.numerator)).div(new IntegerAtom(fact.denominator)),
			                       imaginary.mul(new IntegerAtom(fact.numerator)).div(new IntegerAtom(fact.denominator))).simplify();
		}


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


		public override NumberAtom div(RationalAtom fact)
		{
			return new ComplexAtom(real.mul(new IntegerAtom(fact.denominator)).div(new IntegerAtom(fact.numerator)),
			                       imaginary.mul(new IntegerAtom(fact.denominator)).div(new IntegerAtom(fact.numerator))).simplify();
		}


		public override NumberAtom div(ComplexAtom fact)
		{
			NumberAtom x = fact.real.mul(fact.real).add(fact.imaginary.mul(fact.imaginary));
			return new ComplexAtom(real.mul(fact.real).add(imaginary.mul(fact.imaginary)).div(x),
			                       imaginary.mul(fact.real).sub(real.mul(fact.imaginary)).div(x)).simplify();
		}


		public override NumberAtom simplify()
		{
			if (imaginary.Equals(new IntegerAtom(0)))
				return real.simplify();
			else
				return this;
		}


		public override double doubleValue()
		{
			throw new FatalErrorException("MethodInfo doubleValue() not implemented for complex numbers");
		}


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


		public override NumberAtom tan()
		{
			double _real = real.doubleValue();
			double _imaginary = imaginary.doubleValue();
			return complexSin(_real,_imaginary).div(complexCos(_real,_imaginary));
		}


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


	[System.Serializable]
	public class ConstantClosureAtom : ClosureAtom
	{
		private Sexp data;
		
		public ConstantClosureAtom(Sexp data, Environment env):base(env)
		{
			this.data = data;
		}


		public override Flowable apply(compounds.Compound args, Flowable exp, Globals globals)
		{
			
			if (args == compounds.Compound.nil)
				return data;
			else
				return KStream.theEmptyStream;
		}
	}


	[System.Serializable]
	public class TypedExpression:Atom
	{
		protected Environment env;
		protected SymbolAtom typeSymbol;
		protected Sexp expression;
		

		public TypedExpression(SymbolAtom typeSymbol, Environment env, Sexp expression)
		{
			this.env = env;
			this.typeSymbol = typeSymbol;
			this.expression = expression;
		}
		
		
		public virtual Flowable access(SymbolAtom s)
		{
			Binding b = env.getBinding(s);
			if (b == null)
			{
				throw new SpecialFormException("3280",
				                               new Object[]{s.ToString(), expression.ToString()}, true);
			}
			return b.thevalue;
		}
		
		public virtual Environment getSlots()
		{
			return env;
		}
		

		public override Atom typeOf()
		{
			return typeSymbol;
		}
		

		public override Sexp expressionType()
		{
			if (expression is compounds.Compound)
			{
				if (((compounds.Compound)expression).getCar() is SymbolAtom)
					return typeSymbol;
				else
					return ((TypeConstructor) ((compounds.Compound) expression).getCar()).getType();
			
			}
			throw new FatalErrorException(string.Format(MessageStrings.getString("5090"),
			                                            new Object[]{"[expressionType]",
			                                            "[TypedExpression]"}));
		}


		public override Flowable evaluate(Environment env, Globals globals)
		{
			return expression.evaluate(env, globals);
		}


		public override bool typedExpressionp()
		{
			return true;
		}
		
		
		public override Sexp getExpression()
		{
			return expression;
		}
		

		public override String ToString()
		{
			String returnS;
			if (expression != null)
				returnS = expression.ToString();
			else
				returnS = "<no-exp>";
			if (returnS.Length > 1)
				return "[" + returnS.Substring(1, returnS.Length - 2) + "]";
			else
				return "[" + returnS + "]";
		}


		public override void  printObject(TextWriter port)
		{
			String result = expression != null ? expression.ToString() : "<no-exp>";
			port.Write('[');
			if (result.Length > 1)
				result = result.Substring(1, result.Length - 2);
			port.Write(result);
			port.Write(']');
		}


		public override bool equal(Sexp eqto)
		{
			return eq(eqto);
		}
		
		
		public override bool equalp(Sexp exp)
		{
			bool e = true;
			if (!eq(exp))
				{
					e = GeneralFunctions.compareTypedExpressionsP(this, exp);
				}
				return e;
		}


		public override int GetHashCode()
		{
			return expression != null ? expression.GetHashCode() : 0;
		}
	}

	[System.Serializable]
	public class DummyTypedExpression:TypedExpression
	{
		public DummyTypedExpression(Environment env):base(null, env, null)
		{ }


		public virtual void execbody(Globals tmpGlobals)
		{
			throw new Exception("Falta error");
		}
	}


	[System.Serializable]
	public abstract class RealNumberAtom:NumberAtom
	{
		public abstract override double doubleValue();
		public abstract void  setValue(double value);
		public abstract RealNumberAtom getCopy();
	}



	[System.Serializable]
	public class FloatAtom:RealNumberAtom
	{
		public double thevalue;
		

		public FloatAtom(double d)
		{
			 thevalue = d;
		}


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
			return (((double)number.numerator/(double)number.denominator) == thevalue);
		}


		public override bool Equals(ComplexAtom number)
		{
			return number.imaginary.Equals(new IntegerAtom(0)) && Equals(number.real);
		}

		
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


		public override NumberAtom pow(ComplexAtom power)
		{
			double realToM = doubleValue();
			if (realToM < 0)
				return complexToComplex(new ComplexAtom(new FloatAtom(realToM), new FloatAtom(0)), power);
			return new FloatAtom(Math.Pow(realToM, power.real.doubleValue())).mul(new ComplexAtom(new FloatAtom(Math.Cos(power.imaginary.doubleValue() * Math.Log(realToM))), new FloatAtom(Math.Sin(power.imaginary.doubleValue() * Math.Log(realToM)))));
		}


		public override NumberAtom pow(IntegerAtom power)
		{
			long nexp = power.getValue();
			double thebase = getValue();
			return new FloatAtom(Math.Pow(thebase, nexp));
		}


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


		public override NumberAtom pow(RationalAtom power)
		{
			return pow(new FloatAtom(power.doubleValue()));
		}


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
