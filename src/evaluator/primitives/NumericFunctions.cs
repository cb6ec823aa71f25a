/*
 * Supplies the evaluator's numeric primitives: arithmetic, chained comparisons, type predicates,
 * rounding, transcendental functions, complex-number construction and number-to-string conversion.
 * The constructor fills the inherited function table with one instance of each nested primitive.
 * Each apply walks its arguments as a Compound list with getCar and getCdr until Compound.nil,
 * checks each atom's type, and throws InvalidParameterTypeException naming the call expression and
 * the offending value. Exact arithmetic is delegated to NumberAtom methods such as add, div and
 * pow, while ordering tests and rounding go through doubleValue. The static E atom and the static
 * polar helper are shared by the exp, log and make-polar primitives.
 */
using System;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.utils;

namespace Zenletia.Kablok.Runtime.evaluator.primitives
{
    /// <summary>
    /// Holds every numeric primitive; the nested classes are private, so outside code reaches them
    /// only through the table the constructor builds.
    /// </summary>
    [Serializable]
    public class NumericFunctions : FunctionGroup
    {
        public NumericFunctions()
        {
            // Each entry is a fresh instance of a nested primitive; a nested class left out of
            // this array is not part of the group's table, and each one's ToString supplies the
            // operator text it prints as.
            functionTable = new PrimitiveFunction[] {
                                                        new Div(),
                                                        new Min(),
                                                        new IntegerP(),
                                                        new Plu(),
                                                        new NumberP(),
                                                        new Sta(),
                                                        new NegativeP(),
                                                        new PositiveP(),
                                                        new RealP(),
                                                        new ComplexP(),
                                                        new RationalP(),
                                                        new Equ(),
                                                        new Lt(),
                                                        new Gt(),
                                                        new GtEqu(),
                                                        new LtEqu(),
                                                        new LtGt(),
                                                        new ZeroP(),
                                                        new OddP(),
                                                        new EvenP(),
                                                        new MaxFunc(),
                                                        new MinFunc(),
                                                        new Abs(),
                                                        new Remainder(),
                                                        new Quotient(),
                                                        new Modulo(),
                                                        new Numerator(),
                                                        new Denominator(),
                                                        new Floor(),
                                                        new Ceiling(),
                                                        new Truncate(),
                                                        new Round(),
                                                        new Exp(),
                                                        new Log(),
                                                        new Sin(),
                                                        new Cos(),
                                                        new Tan(),
                                                        new ASin(),
                                                        new ACos(),
                                                        new ATan(),
                                                        new Sqrt(),
                                                        new Expt(),
                                                        new MakeRectangular(),
                                                        new MakePolar(),
                                                        new RealPart(),
                                                        new ImagPart(),
                                                        new Magnitude(),
                                                        new Angle(),
                                                        new NumberToString()
                                                    };
        }

        // *******************************************************************
        #region PRIMITIVE DEFINITIONS

        [Serializable]
        private sealed class Div : PrimitiveFunction
        {
            /// <summary>
            /// Zero fixed parameters and ZERO_OR_MORE optional ones, so apply below must handle the
            /// empty and single-argument lists itself.
            /// </summary>
            public Div()
            {
                parameters = 0;
                opParameters = ZERO_OR_MORE;
            }

            /// <summary>
            /// exp is the calling expression and is used only when building exceptions. Division
            /// folds left to right; the accumulator starts at integer 1, so (/) returns 1 and (/ x)
            /// returns 1 divided by x. Example: (/ 12 2 3) sets result to 12, then 6, then 2; the
            /// exact type of (/ 4) is decided by NumberAtom.div.
            /// </summary>
            public override Flowable apply(Compound args, Flowable exp)
            {
                NumberAtom result = new IntegerAtom(1);
                if (args == Compound.nil)
                    return result;
                // The first argument is type-checked before the single-argument branch, so (/ 'a)
                // fails here with the call expression rather than inside div.
                if (!(args.getCar() is NumberAtom))
                    throw new InvalidParameterTypeException(exp, args.getCar());
                if (args.getCdr() == Compound.nil)
                    return result.div((NumberAtom) args.getCar());
                // With two or more arguments the accumulator is replaced by the first argument
                // instead of being divided into 1, otherwise (/ 12 2) would compute 1/12/2.
                result = (NumberAtom) args.getCar();
                args = args.getCdr();
                while (args != Compound.nil)
                {
                    if (!(args.getCar() is NumberAtom))
                        throw new InvalidParameterTypeException(exp, args.getCar());
                    result = result.div((NumberAtom) args.getCar());
                    args = args.getCdr();
                }

                return result;
            }

            public override String ToString()
            {
                return "/";
            }
        }

        /// <summary>
        /// Subtraction and negation: no arguments yields integer 0, one argument is negated, and
        /// more are subtracted left to right from the first.
        /// </summary>
        [Serializable]
        private sealed class Min : PrimitiveFunction
        {
            public Min()
            {
                parameters = 0;
                opParameters = ZERO_OR_MORE;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                if (args == Compound.nil)
                    return new IntegerAtom(0);
                Sexp first = args.getCar();
                Sexp second;

                // Single argument: negation computed as 0 minus the value, so (- 5) gives -5 and
                // the result type follows NumberAtom.sub.
                if (args.getCdr() == Compound.nil)
                {
                    if (first is NumberAtom)
                        return new IntegerAtom(0).sub((NumberAtom) first);
                    throw new InvalidParameterTypeException(exp, first);
                }

                // Get head and move to the next.
                NumberAtom result = null;
                if (first is NumberAtom)
                {
                    result = (NumberAtom) first;
                    args = args.getCdr();
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, first);
                }

                // Each remaining argument is checked and subtracted in turn; (- 10 3 2) gives 7
                // and then 5. The first non-number throws, and no partial result is returned.
                while (args != Compound.nil)
                {
                    second = args.getCar();
                    if (second is NumberAtom)
                    {
                        result = result.sub((NumberAtom) second);
                        args = args.getCdr();
                    }
                    else
                    {
                        throw new InvalidParameterTypeException(exp, second);
                    }
                }

                return result;
            }

            public override String ToString()
            {
                return "-";
            }
        }

        /// <summary>
        /// Tests the atom's type, not its value, so a number held in any other atom type answers
        /// false even when it is whole.
        /// </summary>
        [Serializable]
        private sealed class IntegerP : PrimitiveFunction
        {
            public IntegerP()
            {
                parameters = 1;
                opParameters = 0;
            }


            /// <summary>
            /// Any non-integer, including a non-number, answers FALSE rather than throwing.
            /// </summary>
            public override Flowable apply(Compound args, Flowable exp)
            {
                return args.getCar() is IntegerAtom ? Globals.TRUE : Globals.FALSE;
            }

            public override String ToString()
            {
                return "integer?";
            }
        }

        /// <summary>
        /// Addition fold seeded with integer 0, so (+) is 0 and (+ x) is 0 added to x, with the
        /// result type coming from NumberAtom.add.
        /// </summary>
        [Serializable]
        private sealed class Plu : PrimitiveFunction
        {
            public Plu()
            {
                parameters = 0;
                opParameters = ZERO_OR_MORE;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                NumberAtom result = new IntegerAtom(0);
                while (args != Compound.nil)
                {
                    // Each element is type-checked just before it is added; on the first
                    // non-number an exception is thrown and the sum so far is dropped.
                    if (!(args.getCar() is NumberAtom))
                        throw new InvalidParameterTypeException(exp, args.getCar());

                    result = result.add((NumberAtom) args.getCar());
                    args = args.getCdr();
                }

                return result;
            }

            public override String ToString()
            {
                return "+";
            }
        }

        /// <summary>
        /// True for any NumberAtom, real or complex; every other value gives FALSE, never an
        /// exception.
        /// </summary>
        [Serializable]
        private sealed class NumberP : PrimitiveFunction
        {
            public NumberP()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                return args.getCar() is NumberAtom ? Globals.TRUE : Globals.FALSE;
            }

            public override String ToString()
            {
                return "number?";
            }
        }

        /// <summary>
        /// Multiplication fold seeded with integer 1: (*) is 1, and (* 2 3 4) runs 1, 2, 6, 24.
        /// </summary>
        [Serializable]
        private sealed class Sta : PrimitiveFunction
        {
            public Sta()
            {
                parameters = 0;
                opParameters = ZERO_OR_MORE;
            }


            public override Flowable apply(Compound args, Flowable exp)
            {
                NumberAtom result = new IntegerAtom(1);
                while (args != Compound.nil)
                {
                    if (!(args.getCar() is NumberAtom))
                        throw new InvalidParameterTypeException(exp, args.getCar());
                    result = result.mul((NumberAtom) args.getCar());
                    args = args.getCdr();
                }

                return result;
            }

            public override String ToString()
            {
                return "*";
            }
        }


        /// <summary>
        /// Only real atoms are accepted; any other number type throws instead of answering. The
        /// test goes through doubleValue, so a rational is judged by its double approximation.
        /// </summary>
        [Serializable]
        private sealed class NegativeP : PrimitiveFunction
        {
            public NegativeP()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                if (args.getCar() is RealNumberAtom)
                    return ((RealNumberAtom) args.getCar()).doubleValue() < 0 ? Globals.TRUE : Globals.FALSE;
                throw new InvalidParameterTypeException(exp, args.getCar());
            }

            public override String ToString()
            {
                return "negative?";
            }
        }


        /// <summary>
        /// Mirror of negative? with a strict greater-than, so zero answers FALSE for both
        /// predicates.
        /// </summary>
        [Serializable]
        private sealed class PositiveP : PrimitiveFunction
        {
            public PositiveP()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                if (args.getCar() is RealNumberAtom)
                    return ((RealNumberAtom) args.getCar()).doubleValue() > 0 ? Globals.TRUE : Globals.FALSE;
                throw new InvalidParameterTypeException(exp, args.getCar());
            }

            public override String ToString()
            {
                return "positive?";
            }
        }


        /// <summary>
        /// Any RealNumberAtom answers TRUE; every other value answers FALSE without an exception.
        /// </summary>
        [Serializable]
        private sealed class RealP : PrimitiveFunction
        {
            public RealP()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                return args.getCar() is RealNumberAtom ? Globals.TRUE : Globals.FALSE;
            }

            public override String ToString()
            {
                return "real?";
            }
        }


        /// <summary>
        /// Accepts every NumberAtom, reals included, so it performs exactly the same test as
        /// number?.
        /// </summary>
        [Serializable]
        private sealed class ComplexP : PrimitiveFunction
        {
            public ComplexP()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                return args.getCar() is NumberAtom ? Globals.TRUE : Globals.FALSE;
            }

            public override String ToString()
            {
                return "complex?";
            }
        }

        /// <summary>
        /// Uses the same RealNumberAtom test as real?, so any real atom answers TRUE whatever its
        /// representation.
        /// </summary>
        [Serializable]
        private sealed class RationalP : PrimitiveFunction
        {
            public RationalP()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                return args.getCar() is RealNumberAtom ? Globals.TRUE : Globals.FALSE;
            }

            public override String ToString()
            {
                return "rational?";
            }
        }


        /// <summary>
        /// Chained numeric equality: each argument is compared with its neighbour through equalp,
        /// so how integers, rationals and floats compare with each other is decided by
        /// NumberAtom.equalp.
        /// </summary>
        [Serializable]
        private sealed class Equ : PrimitiveFunction
        {
            public Equ()
            {
                // One required argument plus any number of extras; with a single argument the loop
                // never runs and the result is TRUE.
                parameters = 1;
                opParameters = ZERO_OR_MORE;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                bool result = true;

                NumberAtom top;
                if (args.getCar() is NumberAtom)
                    top = (NumberAtom) args.getCar();
                else
                    throw new InvalidParameterTypeException(exp, args.getCar());

                // The loop stops at the first unequal pair, so later arguments are not
                // type-checked: (= 1 2 'a) answers FALSE instead of throwing.
                while (args.getCdr() != Compound.nil && result)
                {
                    args = args.getCdr();
                    if (args.getCar() is NumberAtom)
                    {
                        result = top.equalp(args.getCar());
                        // top moves to the current argument, so each step compares only adjacent
                        // values; (= 1 1 2) compares 1 with 1, then 1 with 2.
                        top = (NumberAtom) args.getCar();
                    }
                    else
                    {
                        throw new InvalidParameterTypeException(exp, args.getCar());
                    }
                }

                return result ? Globals.TRUE : Globals.FALSE;
            }

            public override String ToString()
            {
                return "=";
            }
        }

        /// <summary>
        /// Strictly increasing chain over real atoms compared as doubles; (&lt; 1 2 2) fails on the
        /// second pair because 2 &lt; 2 is false.
        /// </summary>
        [Serializable]
        private sealed class Lt : PrimitiveFunction
        {
            public Lt()
            {
                parameters = 1;
                opParameters = ZERO_OR_MORE;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                bool result = true;

                double top;
                if (args.getCar() is RealNumberAtom)
                    top = ((RealNumberAtom) args.getCar()).doubleValue();
                else
                    throw new InvalidParameterTypeException(exp, args.getCar());

                // With a single argument this loop never runs and the answer is TRUE; after a
                // failed pair it stops, so a later non-real is not reported.
                while (args.getCdr() != Compound.nil && result)
                {
                    args = args.getCdr();
                    if (args.getCar() is RealNumberAtom)
                    {
                        result = top < ((RealNumberAtom) args.getCar()).doubleValue();
                        top = ((RealNumberAtom) args.getCar()).doubleValue();
                    }
                    else
                    {
                        throw new InvalidParameterTypeException(exp, args.getCar());
                    }
                }
                return result ? Globals.TRUE : Globals.FALSE;
            }

            public override String ToString()
            {
                return "<";
            }
        }

        /// <summary>
        /// Strictly decreasing chain with the same structure as &lt;, only the operator differs:
        /// (&gt; 3 2 1) is TRUE and (&gt; 3 3) is FALSE.
        /// </summary>
        [Serializable]
        private sealed class Gt : PrimitiveFunction
        {
            public Gt()
            {
                parameters = 1;
                opParameters = ZERO_OR_MORE;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                bool result = true;

                double top;
                if (args.getCar() is RealNumberAtom)
                    top = ((RealNumberAtom) args.getCar()).doubleValue();
                else
                    throw new InvalidParameterTypeException(exp, args.getCar());
                while (args.getCdr() != Compound.nil && result)
                {
                    args = args.getCdr();
                    if (args.getCar() is RealNumberAtom)
                    {
                        result = top > ((RealNumberAtom) args.getCar()).doubleValue();
                        top = ((RealNumberAtom) args.getCar()).doubleValue();
                    }
                    else
                    {
                        throw new InvalidParameterTypeException(exp, args.getCar());
                    }
                }

                return result ? Globals.TRUE : Globals.FALSE;
            }

            public override String ToString()
            {
                return ">";
            }
        }


        /// <summary>
        /// Non-increasing chain: equal neighbours pass, so (&gt;= 3 3 1) is TRUE while (&gt;= 1 2)
        /// is FALSE.
        /// </summary>
        [Serializable]
        private sealed class GtEqu : PrimitiveFunction
        {
            public GtEqu()
            {
                parameters = 1;
                opParameters = ZERO_OR_MORE;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                bool result = true;
                double top;
                Sexp first = args.getCar();
                if (first is RealNumberAtom)
                {
                    top = ((RealNumberAtom) first).doubleValue();
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, first);
                }

                // The assignment inside the condition advances to the next cell before testing for
                // nil, so the first argument is never compared with itself; the loop also stops
                // once a pair fails.
                while ((args = args.getCdr()) != Compound.nil && result)
                {
                    first = args.getCar();
                    if (first is RealNumberAtom)
                    {
                        // current is read once and reused both for the test and as the next value
                        // of top.
                        double current = ((RealNumberAtom) first).doubleValue();
                        result = top >= current;
                        top = current;
                    }
                    else
                    {
                        throw new InvalidParameterTypeException(exp, first);
                    }
                }

                return result ? Globals.TRUE : Globals.FALSE;
            }

            public override String ToString()
            {
                return ">=";
            }
        }


        /// <summary>
        /// Non-decreasing chain, built like &gt;= with the comparison reversed: (&lt;= 1 1 2) is
        /// TRUE and (&lt;= 2 1) is FALSE.
        /// </summary>
        [Serializable]
        private sealed class LtEqu : PrimitiveFunction
        {
            public LtEqu()
            {
                parameters = 1;
                opParameters = ZERO_OR_MORE;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                bool result = true;

                double top;
                Sexp first = args.getCar();
                if (first is RealNumberAtom)
                {
                    top = ((RealNumberAtom) first).doubleValue();
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, first);
                }

                while ((args = args.getCdr()) != Compound.nil && result)
                {
                    first = args.getCar();
                    if (first is RealNumberAtom)
                    {
                        double current = ((RealNumberAtom) first).doubleValue();
                        result = top <= current;
                        top = current;
                    }
                    else
                    {
                        throw new InvalidParameterTypeException(exp, first);
                    }
                }

                return result ? Globals.TRUE : Globals.FALSE;
            }

            public override String ToString()
            {
                return "<=";
            }
        }

        /// <summary>
        /// Answers TRUE as soon as any adjacent pair differs, and FALSE when all neighbours are
        /// equal or only one argument is given; (&lt;&gt; 1 1 2) finds that 1 and 2 differ and
        /// answers TRUE.
        /// </summary>
        [Serializable]
        private sealed class LtGt : PrimitiveFunction
        {
            public LtGt()
            {
                parameters = 1;
                opParameters = ZERO_OR_MORE;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                // result starts FALSE and the loop runs only while it stays FALSE, the inverse of
                // the = chain, so arguments after the first differing pair are not type-checked.
                bool result = false;

                NumberAtom top;
                if (args.getCar() is NumberAtom)
                    top = (NumberAtom) args.getCar();
                else
                    throw new InvalidParameterTypeException(exp, args.getCar());

                while (args.getCdr() != Compound.nil && !result)
                {
                    args = args.getCdr();
                    if (args.getCar() is NumberAtom)
                    {
                        // The comparison goes through Equals rather than equalp, so whether values
                        // of different numeric types count as equal depends on NumberAtom's
                        // Equals.
                        result = !top.Equals(args.getCar());
                        top = (NumberAtom) args.getCar();
                    }
                    else
                    {
                        throw new InvalidParameterTypeException(exp, args.getCar());
                    }
                }

                return result ? Globals.TRUE : Globals.FALSE;
            }

            public override String ToString()
            {
                return "<>";
            }
        }

        /// <summary>
        /// Zero test on doubles: a real passes when its double value is 0, a complex only when both
        /// parts are 0; -0.0 also compares equal to 0d.
        /// </summary>
        [Serializable]
        private sealed class ZeroP : PrimitiveFunction
        {
            public ZeroP()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                bool result;
                Sexp first = args.getCar();
                if (first is RealNumberAtom)
                {
                    result = ((RealNumberAtom) first).doubleValue() == 0d;
                }
                else if (first is ComplexAtom)
                {
                    ComplexAtom c = (ComplexAtom) first;
                    result = c.real.doubleValue() == 0d && c.imaginary.doubleValue() == 0d;
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, first);
                }

                return result ? Globals.TRUE : Globals.FALSE;
            }

            public override String ToString()
            {
                return "zero?";
            }
        }


        /// <summary>
        /// Integers only; the test is remainder not equal to zero because C# % keeps the dividend's
        /// sign, so -3 % 2 is -1 and -3 still reads as odd.
        /// </summary>
        [Serializable]
        private sealed class OddP : PrimitiveFunction
        {
            public OddP()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                if (args.getCar() is IntegerAtom)
                    return ((IntegerAtom) args.getCar()).thevalue%2 == 0 ? Globals.FALSE : Globals.TRUE;
                throw new InvalidParameterTypeException(exp, args.getCar());
            }

            public override String ToString()
            {
                return "odd?";
            }
        }

        /// <summary>
        /// Complement of odd?: a remainder of 0 means even, which also holds for negative values
        /// such as -4.
        /// </summary>
        [Serializable]
        private sealed class EvenP : PrimitiveFunction
        {
            public EvenP()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                if (args.getCar() is IntegerAtom)
                    return ((IntegerAtom) args.getCar()).thevalue%2 != 0 ? Globals.FALSE : Globals.TRUE;
                throw new InvalidParameterTypeException(exp, args.getCar());
            }

            public override String ToString()
            {
                return "even?";
            }
        }


        /// <summary>
        /// Returns the largest argument as the original atom, so its exact type is kept; only the
        /// comparison goes through doubleValue.
        /// </summary>
        [Serializable]
        private sealed class MaxFunc : PrimitiveFunction
        {
            public MaxFunc()
            {
                parameters = 1;
                opParameters = ZERO_OR_MORE;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                // The -1 seed is always overwritten by the first argument, or an exception is
                // thrown, so it never reaches the result.
                double maximum = -1;
                Sexp maxAtom = null;

                Sexp first = args.getCar();
                if (first is RealNumberAtom)
                {
                    maximum = ((RealNumberAtom) first).doubleValue();
                    maxAtom = first;
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, first);
                }

                while ((args = args.getCdr()) != Compound.nil)
                {
                    first = args.getCar();
                    if (first is RealNumberAtom)
                    {
                        double current = ((RealNumberAtom) first).doubleValue();
                        // Strict greater-than keeps the earliest of equal values: (max 1 1.0)
                        // returns the first atom, 1.
                        if (current > maximum)
                        {
                            maximum = current;
                            maxAtom = first;
                        }
                    }
                    else
                    {
                        throw new InvalidParameterTypeException(exp, first);
                    }
                }
                return maxAtom;
            }

            public override String ToString()
            {
                return "max";
            }
        }

        /// <summary>
        /// Returns the smallest argument as the original atom; unlike max, a later argument equal
        /// to the current minimum replaces it.
        /// </summary>
        [Serializable]
        private sealed class MinFunc : PrimitiveFunction
        {
            public MinFunc()
            {
                parameters = 1;
                opParameters = ZERO_OR_MORE;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                double minimum = -1;
                Sexp minAtom = null;
                if (args.getCar() is RealNumberAtom)
                {
                    minimum = ((RealNumberAtom) args.getCar()).doubleValue();
                    minAtom = args.getCar();
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }

                while ((args = args.getCdr()) != Compound.nil)
                {
                    if (args.getCar() is RealNumberAtom)
                    {
                        // Less-or-equal picks the last of equal values: (min 1 1.0) returns 1.0,
                        // while max over the same list returns 1.
                        if (((RealNumberAtom) args.getCar()).doubleValue() <= minimum)
                        {
                            minimum = ((RealNumberAtom) args.getCar()).doubleValue();
                            minAtom = args.getCar();
                        }
                    }
                    else
                    {
                        throw new InvalidParameterTypeException(exp, args.getCar());
                    }
                }
                return minAtom;
            }

            public override String ToString()
            {
                return "min";
            }
        }


        /// <summary>
        /// Delegates to NumberAtom.abs, so complex arguments pass the type check here and are
        /// handled by that method.
        /// </summary>
        [Serializable]
        private sealed class Abs : PrimitiveFunction
        {
            public Abs()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                Sexp first = args.getCar();
                if (first is NumberAtom)
                {
                    return ((NumberAtom) first).abs();
                }
                throw new InvalidParameterTypeException(exp, first);
            }

            public override String ToString()
            {
                return "abs";
            }
        }

        /// <summary>
        /// Integer quotient computed in double arithmetic and truncated toward zero by the long
        /// cast: (quotient -7 2) is -3.5 cast to -3, and (quotient 7.5 2) gives integer 3 even
        /// though an input was a float.
        /// </summary>
        [Serializable]
        private sealed class Quotient : PrimitiveFunction
        {
            public Quotient()
            {
                parameters = 2;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                Sexp first = args.getCar();
                // The second argument is read directly through getCdr().getCar(), relying on the
                // declared count of two.
                Sexp second = args.getCdr().getCar();
                double dividend, divisor;

                if (first is RealNumberAtom)
                    dividend = ((RealNumberAtom) first).doubleValue();
                else
                    throw new InvalidParameterTypeException(exp, first);
                if (second is RealNumberAtom)
                    divisor = ((RealNumberAtom) second).doubleValue();
                else
                    throw new InvalidParameterTypeException(exp, second);

                return new IntegerAtom((long) (dividend/divisor));
            }

            public override String ToString()
            {
                return "quotient";
            }
        }


        /// <summary>
        /// Remainder whose sign follows the dividend. Rational operands go through ratioRemainder,
        /// two integers give an IntegerAtom, and any other mix gives a FloatAtom from C# double %;
        /// for example (remainder -7 2) is -1 and (remainder 7.5 2) is 1.5.
        /// </summary>
        [Serializable]
        private sealed class Remainder : PrimitiveFunction
        {
            public Remainder()
            {
                parameters = 2;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                // Both arguments must be real; the nested ifs check the first argument and then
                // the second, and whichever fails first is named in the exception.
                if (args.getCar() is RealNumberAtom)
                    if (args.getCdr().getCar() is RealNumberAtom)
                        if (args.getCar() is RationalAtom)
                            return ratioRemainder((RationalAtom) args.getCar(), (NumberAtom) args.getCdr().getCar());
                        else
                        {
                            double op1 = ((RealNumberAtom) args.getCar()).doubleValue();
                            // A rational second operand also takes the exact path, even when the
                            // first operand is an integer or a float.
                            if (args.getCdr().getCar() is RationalAtom)
                                return ratioRemainder((NumberAtom) args.getCar(), (NumberAtom) args.getCdr().getCar());
                            else
                            {
                                double op2 = ((RealNumberAtom) args.getCdr().getCar()).doubleValue();
                                // The result is an IntegerAtom only when both inputs are
                                // IntegerAtom; the double remainder is then cast back to long.
                                if (args.getCar() is IntegerAtom && args.getCdr().getCar() is IntegerAtom)
                                    return new IntegerAtom((long) (op1%op2));
                                else
                                    return new FloatAtom(op1%op2);
                            }
                        }
                    else
                        throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
                else
                    throw new InvalidParameterTypeException(exp, args.getCar());
            }

            /// <summary>
            /// Exact remainder. When r1/n is rational, its integer part is found by truncating num
            /// over denom with long division, and r1 minus that integer times n is returned.
            /// Example r1 = 7/2, n = 1: quotient 7/2, iq = 3, result 7/2 - 3 = 1/2. When the
            /// quotient is not rational, the double remainder fq is used instead and is returned as
            /// integer 0 when it equals zero.
            /// </summary>
            private NumberAtom ratioRemainder(NumberAtom r1, NumberAtom n)
            {
                NumberAtom quotient = r1.div(n);
                double fq = r1.doubleValue()%n.doubleValue();
                IntegerAtom z = new IntegerAtom(0);
                if (quotient is RationalAtom)
                {
                    RationalAtom rq = (RationalAtom) quotient;
                    // Long division truncates toward zero, so a quotient of -7/2 gives -3, and
                    // -7/2 - (-3) = -1/2 keeps the dividend's sign as remainder requires.
                    IntegerAtom iq = new IntegerAtom(rq.num()/rq.denom());
                    return r1.sub(iq.mul(n));
                }
                else
                {
                    if (fq == 0)
                        return z;
                    else
                        return new FloatAtom(fq);
                }
            }

            public override String ToString()
            {
                return "remainder";
            }
        }

        /// <summary>
        /// Modulo whose sign follows the divisor, computed as op1 - op2*floor(op1/op2). Example
        /// (modulo -7 2): floor(-3.5) is -4, so -1*2*-4 + -7 = 1, whereas remainder on the same
        /// pair gives -1.
        /// </summary>
        [Serializable]
        private sealed class Modulo : PrimitiveFunction
        {
            public Modulo()
            {
                parameters = 2;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                if (args.getCar() is RealNumberAtom)
                    if (args.getCdr().getCar() is RealNumberAtom)
                    {
                        RealNumberAtom operand2 = (RealNumberAtom) args.getCdr().getCar();
                        if (args.getCar() is RationalAtom)
                            return rationalModulo((RealNumberAtom) args.getCar(), operand2);
                        else
                        {
                            double op1 = ((RealNumberAtom) args.getCar()).doubleValue();
                            if (operand2 is RationalAtom)
                                return rationalModulo((RealNumberAtom) args.getCar(), operand2);
                            else
                            {
                                double op2 = operand2.doubleValue();
                                // For two integers each factor is cast to long before multiplying,
                                // so the result is an IntegerAtom; (modulo 7 -2) gives floor(-3.5)
                                // = -4, then -1*-2*-4 + 7 = -1, negative like the divisor.
                                if (args.getCar() is IntegerAtom && operand2 is IntegerAtom)
                                    return
                                        new IntegerAtom(-1*(long) op2*(long) Math.Floor(op1/op2) + (long) op1);
                                else
                                    return new FloatAtom(-1*op2*Math.Floor(op1/op2) + op1);
                            }
                        }
                    }
                    else
                        throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
                else
                    throw new InvalidParameterTypeException(exp, args.getCar());
            }

            /// <summary>
            /// When op1/op2 is not a FloatAtom, the answer is built exactly with NumberAtom
            /// arithmetic: the floor of the double quotient, times op2, negated, plus op1. Example
            /// 7/2 modulo 1: floor(3.5) = 3, then 3*1*-1 + 7/2 = 1/2. A float quotient falls back
            /// to the same formula in doubles.
            /// </summary>
            private NumberAtom rationalModulo(RealNumberAtom op1, RealNumberAtom op2)
            {
                NumberAtom result = op1.div(op2);
                double o1 = op1.doubleValue(), o2 = op2.doubleValue();
                if (!(result is FloatAtom))
                {
                    result =
                        new IntegerAtom((long) Math.Floor(o1/o2)).mul(op2).mul(new IntegerAtom(-1)).add(op1);
                    return result;
                }
                return new FloatAtom(-1*o2*Math.Floor(o1/o2) + o1);
            }

            public override String ToString()
            {
                return "modulo";
            }
        }

        /// <summary>
        /// Rationals return their numerator field as a new IntegerAtom; any other number, including
        /// a non-integer, is returned unchanged.
        /// </summary>
        [Serializable]
        private sealed class Numerator : PrimitiveFunction
        {
            public Numerator()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                Sexp arg = args.getCar();
                if (arg is NumberAtom)
                {
                    if (arg is RationalAtom)
                        return new IntegerAtom(((RationalAtom) arg).numerator);
                    return arg;
                }
                throw new InvalidParameterTypeException(exp, arg);
            }

            public override String ToString()
            {
                return "numerator";
            }
        }

        /// <summary>
        /// Rationals return the absolute value of their denominator field, so a negative sign never
        /// appears here; every other number answers integer 1.
        /// </summary>
        [Serializable]
        private sealed class Denominator : PrimitiveFunction
        {
            public Denominator()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                Sexp arg = args.getCar();
                if (arg is NumberAtom)
                {
                    if (arg is RationalAtom)
                        return
                            new IntegerAtom(Math.Abs(((RationalAtom) arg).denominator));
                    return new IntegerAtom(1);
                }
                throw new InvalidParameterTypeException(exp, arg);
            }

            public override String ToString()
            {
                return "denominator";
            }
        }


        /// <summary>
        /// Rounds toward negative infinity and always returns an IntegerAtom: -2.7 gives -3 and 2.7
        /// gives 2.
        /// </summary>
        [Serializable]
        private sealed class Floor : PrimitiveFunction
        {
            public Floor()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                Sexp arg = args.getCar();
                if (arg is RealNumberAtom)
                {
                    return new IntegerAtom((long) Math.Floor(((RealNumberAtom) arg).doubleValue()));
                }
                throw new InvalidParameterTypeException(exp, arg);
            }

            public override String ToString()
            {
                return "floor";
            }
        }

        /// <summary>
        /// Rounds toward positive infinity through Math.Ceiling and then casts to long: -2.7 gives
        /// -2 and 2.1 gives 3.
        /// </summary>
        [Serializable]
        private sealed class Ceiling : PrimitiveFunction
        {
            public Ceiling()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                if (args.getCar() is RealNumberAtom)
                {
                    return new IntegerAtom((long) Math.Ceiling(((RealNumberAtom) args.getCar()).doubleValue()));
                }
                throw new InvalidParameterTypeException(exp, args.getCar());
            }

            public override String ToString()
            {
                return "ceiling";
            }
        }

        /// <summary>
        /// Uses the plain double-to-long cast, which drops the fraction toward zero: -2.7 gives -2
        /// and 2.7 gives 2.
        /// </summary>
        [Serializable]
        private sealed class Truncate : PrimitiveFunction
        {
            public Truncate()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                Sexp arg = args.getCar();
                if (arg is RealNumberAtom)
                {
                    return new IntegerAtom((long) ((RealNumberAtom) arg).doubleValue());
                }
                throw new InvalidParameterTypeException(exp, arg);
            }

            public override String ToString()
            {
                return "truncate";
            }
        }

        /// <summary>
        /// Math.Round without a mode argument rounds halves to the nearest even value, so 2.5 gives
        /// 2, 3.5 gives 4 and -2.5 gives -2.
        /// </summary>
        [Serializable]
        private sealed class Round : PrimitiveFunction
        {
            public Round()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                Sexp arg = args.getCar();
                if (arg is RealNumberAtom)
                {
                    return new IntegerAtom((long) Math.Round(((RealNumberAtom) arg).doubleValue()));
                }
                throw new InvalidParameterTypeException(exp, arg);
            }

            public override String ToString()
            {
                return "round";
            }
        }


        /// <summary>
        /// Computes e raised to the argument by calling pow on the shared E constant, so the result
        /// type follows FloatAtom.pow.
        /// </summary>
        [Serializable]
        private sealed class Exp : PrimitiveFunction
        {
            public Exp()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                if (args.getCar() is NumberAtom)
                {
                    return E.pow((NumberAtom) args.getCar());
                }
                throw new InvalidParameterTypeException(exp, args.getCar());
            }

            public override String ToString()
            {
                return "exp";
            }
        }

        /// <summary>
        /// Single shared FloatAtom for Euler's number, used as the base in exp and as the default
        /// base in log.
        /// </summary>
        private static readonly FloatAtom E = new FloatAtom(Math.E);


        /// <summary>
        /// One required and one optional argument. With one argument the number's log is taken with
        /// E as the base; a second number is passed to log in E's place, and it is type-checked
        /// only when present.
        /// </summary>
        [Serializable]
        private sealed class Log : PrimitiveFunction
        {
            public Log()
            {
                parameters = 1;
                opParameters = 1;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                if (args.getCar() is NumberAtom)
                {
                    if (args.getCdr() == Compound.nil)
                    {
                        return ((NumberAtom) args.getCar()).log(E);
                    }
                    if (args.getCdr().getCar() is NumberAtom)
                    {
                        return ((NumberAtom) args.getCar()).log((NumberAtom) args.getCdr().getCar());
                    }
                    throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
                }
                throw new InvalidParameterTypeException(exp, args.getCar());
            }

            public override String ToString()
            {
                return "log";
            }
        }


        /// <summary>
        /// Accepts any NumberAtom; the computation, including any complex handling, happens in
        /// NumberAtom.sin.
        /// </summary>
        [Serializable]
        private sealed class Sin : PrimitiveFunction
        {
            public Sin()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                if (args.getCar() is NumberAtom)
                {
                    return ((NumberAtom) args.getCar()).sin();
                }
                throw new InvalidParameterTypeException(exp, args.getCar());
            }

            public override String ToString()
            {
                return "sin";
            }
        }

        /// <summary>
        /// Same pattern as sin: the type check is done here and the work in NumberAtom.cos.
        /// </summary>
        [Serializable]
        private sealed class Cos : PrimitiveFunction
        {
            public Cos()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                if (args.getCar() is NumberAtom)
                {
                    return ((NumberAtom) args.getCar()).cos();
                }
                throw new InvalidParameterTypeException(exp, args.getCar());
            }

            public override String ToString()
            {
                return "cos";
            }
        }

        /// <summary>
        /// Any number is accepted and passed to NumberAtom.tan, which decides the result type.
        /// </summary>
        [Serializable]
        private sealed class Tan : PrimitiveFunction
        {
            public Tan()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                Sexp arg = args.getCar();
                if (arg is NumberAtom)
                {
                    return ((NumberAtom) arg).tan();
                }
                throw new InvalidParameterTypeException(exp, arg);
            }

            public override String ToString()
            {
                return "tan";
            }
        }


        /// <summary>
        /// Any NumberAtom goes to NumberAtom.asin, which handles inputs outside -1 to 1 in its own
        /// way.
        /// </summary>
        [Serializable]
        private sealed class ASin : PrimitiveFunction
        {
            public ASin()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                if (args.getCar() is NumberAtom)
                {
                    return ((NumberAtom) args.getCar()).asin();
                }
                throw new InvalidParameterTypeException(exp, args.getCar());
            }

            public override String ToString()
            {
                return "asin";
            }
        }

        /// <summary>
        /// Same pattern as asin, delegating to NumberAtom.acos.
        /// </summary>
        [Serializable]
        private sealed class ACos : PrimitiveFunction
        {
            public ACos()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                if (args.getCar() is NumberAtom)
                {
                    return ((NumberAtom) args.getCar()).acos();
                }
                throw new InvalidParameterTypeException(exp, args.getCar());
            }

            public override String ToString()
            {
                return "acos";
            }
        }

        /// <summary>
        /// One argument only; for the angle of a point see angle, which uses Math.Atan2 on the real
        /// and imaginary parts.
        /// </summary>
        [Serializable]
        private sealed class ATan : PrimitiveFunction
        {
            public ATan()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                if (args.getCar() is NumberAtom)
                {
                    return ((NumberAtom) args.getCar()).atan();
                }
                throw new InvalidParameterTypeException(exp, args.getCar());
            }

            public override String ToString()
            {
                return "atan";
            }
        }


        /// <summary>
        /// Negative reals yield a pure imaginary ComplexAtom and non-negative reals a FloatAtom,
        /// even for perfect squares: (sqrt -4) is 0 + 2.0i and (sqrt 4) is 2.0. Complex arguments
        /// are raised to the power 0.5 through ComplexAtom.pow.
        /// </summary>
        [Serializable]
        private sealed class Sqrt : PrimitiveFunction
        {
            public Sqrt()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                if (args.getCar() is RealNumberAtom)
                {
                    double value = ((RealNumberAtom) args.getCar()).doubleValue();
                    // Taking the root of the negated value avoids the NaN that Math.Sqrt returns
                    // for negative input.
                    if (value < 0)
                    {
                        return new ComplexAtom(new IntegerAtom(0), new FloatAtom(Math.Sqrt(-value)));
                    }
                    return new FloatAtom(Math.Sqrt(value));
                }
                if (args.getCar() is ComplexAtom)
                {
                    return ((ComplexAtom) args.getCar()).pow(new FloatAtom(0.5));
                }
                throw new InvalidParameterTypeException(exp, args.getCar());
            }

            private ComplexAtom sqrtComplex(ComplexAtom number)
            {
                double oneHalf = 0.5, radious, theta;
                double rn = Math.Sqrt(number.real.doubleValue()*number.real.doubleValue() +
                                      number.imaginary.doubleValue()*number.imaginary.doubleValue());
                radious = rn;
                theta = Math.Acos(number.real.doubleValue()/rn);
                radious = Math.Pow(radious, oneHalf);
                theta *= oneHalf;
                return new ComplexAtom(new FloatAtom(radious*Math.Cos(theta)),
                                       new FloatAtom(radious*Math.Sin(theta)));
            }

            public override String ToString()
            {
                return "sqrt";
            }
        }

        /// <summary>
        /// Both arguments must be numbers, the first being checked first; base and exponent go
        /// unchanged to NumberAtom.pow, which decides the result type.
        /// </summary>
        [Serializable]
        private sealed class Expt : PrimitiveFunction
        {
            public Expt()
            {
                parameters = 2;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                Sexp arg1 = args.getCar();
                Sexp arg2 = args.getCdr().getCar();
                if (arg1 is NumberAtom)
                {
                    if (arg2 is NumberAtom)
                    {
                        return ((NumberAtom) arg1).pow((NumberAtom) arg2);
                    }
                    throw new InvalidParameterTypeException(exp, arg2);
                }
                throw new InvalidParameterTypeException(exp, arg1);
            }

            public override String ToString()
            {
                return "expt";
            }
        }

        /// <summary>
        /// Builds a complex number from real and imaginary parts, both real atoms. With one
        /// argument the real atom itself is returned, not a complex number with a zero imaginary
        /// part.
        /// </summary>
        [Serializable]
        private sealed class MakeRectangular : PrimitiveFunction
        {
            public MakeRectangular()
            {
                parameters = 1;
                opParameters = 1;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                RealNumberAtom real;
                if (args.getCar() is RealNumberAtom)
                {
                    real = (RealNumberAtom) args.getCar();
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }

                if (args.getCdr() == Compound.nil)
                {
                    return real;
                }
                if (args.getCdr().getCar() is RealNumberAtom)
                {
                    return new ComplexAtom(real, (RealNumberAtom) args.getCdr().getCar());
                }
                throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
            }

            public override String ToString()
            {
                return "make-rectangular";
            }
        }

        /// <summary>
        /// A complex number yields its real field; a real number is its own real part and is
        /// returned as is.
        /// </summary>
        [Serializable]
        private sealed class RealPart : PrimitiveFunction
        {
            public RealPart()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                if (args.getCar() is ComplexAtom)
                {
                    return ((ComplexAtom) args.getCar()).real;
                }
                if (args.getCar() is RealNumberAtom)
                {
                    return args.getCar();
                }
                throw new InvalidParameterTypeException(exp, args.getCar());
            }

            public override String ToString()
            {
                return "real-part";
            }
        }


        /// <summary>
        /// Reals answer integer 0 and complex numbers their imaginary field; the real test runs
        /// first.
        /// </summary>
        [Serializable]
        private sealed class ImagPart : PrimitiveFunction
        {
            public ImagPart()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                if (args.getCar() is RealNumberAtom)
                {
                    return new IntegerAtom(0);
                }
                if (args.getCar() is ComplexAtom)
                {
                    return ((ComplexAtom) args.getCar()).imaginary;
                }
                throw new InvalidParameterTypeException(exp, args.getCar());
            }

            public override String ToString()
            {
                return "imag-part";
            }
        }


        /// <summary>
        /// Behaves exactly like abs, relying on NumberAtom.abs for the magnitude of a complex
        /// number.
        /// </summary>
        [Serializable]
        private sealed class Magnitude : PrimitiveFunction
        {
            public Magnitude()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                if (args.getCar() is NumberAtom)
                {
                    return ((NumberAtom) args.getCar()).abs();
                }
                throw new InvalidParameterTypeException(exp, args.getCar());
            }

            public override String ToString()
            {
                return "magnitude";
            }
        }

        /// <summary>
        /// Angle of a number through Math.Atan2(imaginary, real), returned as a float in radians
        /// between -pi and pi. A real has imaginary part 0, so positive numbers give 0, negative
        /// numbers give pi and (angle 0) gives 0.
        /// </summary>
        [Serializable]
        private sealed class Angle : PrimitiveFunction
        {
            public Angle()
            {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                double real, img;
                if (args.getCar() is ComplexAtom)
                {
                    real = ((ComplexAtom) args.getCar()).real.doubleValue();
                    img = ((ComplexAtom) args.getCar()).imaginary.doubleValue();
                }
                else if (args.getCar() is RealNumberAtom)
                {
                    real = ((RealNumberAtom) args.getCar()).doubleValue();
                    img = 0;
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }

                return new FloatAtom(Math.Atan2(img, real));
            }

            public override String ToString()
            {
                return "angle";
            }
        }


        /// <summary>
        /// Builds a complex number from a magnitude and an angle: despite their names, real holds
        /// the magnitude and img the angle in radians, and both are passed to polar. (make-polar 2
        /// 0) gives 2.0 + 0.0i.
        /// </summary>
        [Serializable]
        private sealed class MakePolar : PrimitiveFunction
        {
            public MakePolar()
            {
                parameters = 2;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                double real;
                if (args.getCar() is RealNumberAtom)
                {
                    real = ((RealNumberAtom) args.getCar()).doubleValue();
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }

                double img;
                if (args.getCdr().getCar() is RealNumberAtom)
                {
                    img = ((RealNumberAtom) args.getCdr().getCar()).doubleValue();
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
                }

                return polar(real, img);
            }

            public override String ToString()
            {
                return "make-polar";
            }
        }

        /// <summary>
        /// Formats a number in base 10 by default or in an optional radix from 2 to 36. Output in
        /// another base is offered only for IntegerAtom; other numbers with a radix other than 10
        /// raise error 3460.
        /// </summary>
        [Serializable]
        private sealed class NumberToString : PrimitiveFunction
        {
            public NumberToString()
            {
                parameters = 1;
                opParameters = 1;
            }

            public override Flowable apply(Compound args, Flowable exp)
            {
                int radix = 10;
                Sexp number = args.getCar();
                Sexp o2 = null;
                // The radix is validated before the number's type is checked, so a bad radix is
                // reported even when the number argument is also invalid.
                if (args.getCdr() != Compound.nil)
                {
                    o2 = args.getCdr().getCar();
                    if (o2 is IntegerAtom)
                    {
                        // The long is cast to int before the range test; values 2 to 36 pass, and
                        // anything else raises error 3440 with the radix and the expression.
                        radix = (int) ((IntegerAtom) o2).thevalue;
                        if (radix < 2 || radix > 36)
                        {
                            throw new PrimitiveFunctionException("3440", new object[] {o2, exp}, true);
                        }
                    }
                    else
                    {
                        throw new InvalidParameterTypeException(exp, o2);
                    }
                }

                if (number is IntegerAtom)
                {
                    // Base 10 uses the atom's own ToString; other bases pass the raw long to
                    // NumericUtils.ToString.
                    if (radix == 10)
                    {
                        return new StringAtom(number.ToString());
                    }
                    return new StringAtom(NumericUtils.ToString(((IntegerAtom) number).thevalue, radix));
                }

                if (number is NumberAtom)
                {
                    if (radix == 10)
                    {
                        return new StringAtom(number.ToString());
                    }
                    // o2 is not null here, because radix can only differ from 10 after a second
                    // argument was read.
                    throw new PrimitiveFunctionException("3460", new object[] {o2, exp}, true);
                }
                throw new InvalidParameterTypeException(exp, number);
            }

            public override String ToString()
            {
                return "number->string";
            }
        }

        #endregion

        // *******************************************************************

        public static ComplexAtom polar(double r, double a)
        {
            // Converts polar to rectangular form as r*cos(a) and r*sin(a), always as two
            // FloatAtoms; r = 1 with a = pi gives about -1.0 and a tiny nonzero imaginary part
            // from floating-point rounding.
            return new ComplexAtom(new FloatAtom(r*Math.Cos(a)), new FloatAtom(r*Math.Sin(a)));
        }
    }
}
