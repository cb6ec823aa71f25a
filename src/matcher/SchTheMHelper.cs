/*
 * Follows a chain of slot names through typed expressions and yields frame f for every value at
 * the end of the chain that is equalp to x. matchingSchThe walks fields from the last index down
 * to the first, reading the named slot of the current single value. When the current value is a
 * stream of several values, it hands each one to THEF2, which re-enters matchingSchThe at the same
 * field. THEF1 does the final comparison. A non-symbol field, a non-typed value or a missing slot
 * ends that branch with the empty stream.
 */
namespace Zenletia.Kablok.Runtime.matcher
{
    using Zenletia.Kablok.Runtime.evaluator.environments;
    using Zenletia.Kablok.Runtime.evaluator.streams;
    using Zenletia.Kablok.Runtime.parser.sexpressions;
    using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
    using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;

    public class SchTheMHelper
    {

        /// <summary>
        /// end counts the fields still to apply, and fields.nth(end-1) is read first. Example: with
        /// fields (a b), end 2 and os holding one typed value o, slot b of o is read, then slot a
        /// of that result, and that value is compared with x.
        /// </summary>
        public static Flowable matchingSchThe(Compound fields, int end, Flowable os, Sexp x, Frame f, Environment e)
        {
            // The guard keeps the decrement below from wrapping past int.MinValue.
            if (end > int.MinValue)
            {
                end--;
                while (end >= 0)
                {
                    if (os == KStream.theEmptyStream)
                    {
                        return KStream.theEmptyStream;
                    }
                    if (os.isSingletonStream())
                    {
                        if (os.getHead() is TypedExpression)
                        {
                            Sexp head = fields.nth(end);
                            if (head is SymbolAtom)
                            {
                                os = ((TypedExpression)os.getHead()).getSlots().getValue((SymbolAtom)head);
                            }
                            else
                            {
                                return KStream.theEmptyStream;
                            }

                            // A null lookup result is treated like an empty stream, so an absent
                            // slot fails the match.
                            if (os == KStream.theEmptyStream || os == null)
                            {
                                return KStream.theEmptyStream;
                            }
                        }
                        else
                        {
                            return KStream.theEmptyStream;
                        }
                    }
                    else
                    {
                        // end has already been decremented here, and THEF2 adds one back, so each
                        // element restarts at the same field.
                        return os.flatmap(new THEF2(fields, end, x, f, e));
                    }
                    end--;
                }
                return os.flatmap(new THEF1(x, f));
            }
            throw new System.Exception("Internal error, `end` reached its minimal value");
        }

        private class THEF2 : InternalFunction
        {
            private Compound fields;
            private int end;
            private Sexp x;
            private Frame f;
            private Environment env;

            public THEF2(Compound fields, int end, Sexp x, Frame f, Environment env)
            {
                this.fields = fields;
                this.end = end;
                this.x = x;
                this.f = f;
                this.env = env;
            }

            public override Flowable apply(Sexp exp)
            {
                if (end < int.MaxValue)
                {
                    return matchingSchThe(fields
                        , end + 1, exp, x, f, env);
                }
                throw new System.Exception("Internal error, `end` reached its maximum value");
            }
        }

        private class THEF1 : InternalFunction
        {
            private Sexp x;
            private Frame f;

            public THEF1(Sexp x, Frame f)
            {
                this.x = x;
                this.f = f;
            }

            public override Flowable apply(Sexp exp)
            {
                if (exp.equalp(x))
                {
                    return f;
                }
                return KStream.theEmptyStream;
            }
        }

    }
}
