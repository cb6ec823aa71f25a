/*
 * Normalizes an expression for matching: a typed expression is unwrapped to its inner expression,
 * a quoted atom is turned into a compound, and the result is kept only if it is a Compound,
 * otherwise null.
 */
namespace Zenletia.Kablok.Runtime.matcher
{
    using Zenletia.Kablok.Runtime.parser.sexpressions;
    using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
    using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;

    public class WfeHelper
    {

        public static Sexp wfeCheckExpression(Sexp exp)
        {
            if (exp.typedExpressionp())
            {
                exp = exp.getExpression();
            }
            if (exp is QuotedAtom)
            {
                exp = (exp as QuotedAtom).toCompound();
            }
            return exp as Compound;
        }

        /// <summary>
        /// Does the same normalization as wfeCheckExpression, but also returns null unless the
        /// compound's car is equalp to functor.
        /// </summary>
        public static Sexp wfeFunctorCheckExpression(Sexp exp, Sexp functor)
        {
            if (exp.typedExpressionp())
            {
                exp = exp.getExpression();
            }
            if (exp is QuotedAtom)
            {
                exp = (exp as QuotedAtom).toCompound();
            }
            Sexp result = exp as Compound;
            if (result != null)
            {
                result = (exp as Compound).getCar().equalp(functor) ? exp as Compound : null;
            }
            return result;
        }

    }
}
