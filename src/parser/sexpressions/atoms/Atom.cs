using System;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;

using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;

namespace Zenletia.Kablok.Runtime.parser.sexpressions.atoms
{
    #region Atom

    /// <summary>
    /// Objects of class 'Atom' are Kablok types that are not compounds, that is,
    /// they are atoms.
    /// 
    /// <P>From r4rs: 'Atoms' are everything that cannot be decomposed.
    /// </summary>
    [Serializable]
    public abstract class Atom : Sexp
    {

        #region functions

        /// <summary>
        /// Atoms evaluate to themselves, whatever the environment.
        /// </summary>
        public override Flowable evaluate(Environment env, Globals globals)
        {
            return this;
        }


        #region predicates

        public override bool typedExpressionp()
        {
            //NOTE: Atoms do not have type, in this context.
            return false;
        }

        /// <summary>
        /// By default typedExpressionp is false, so constantAtomP is true and this returns false.
        /// Overriding either predicate flips this one.
        /// </summary>
        public override bool symbolicP()
        {
            return !constantAtomP();
        }


        /// <summary>
        /// Reports whether the Kablok formal type of this atom is the constant
        /// kind. The constant kind isn't specified elsewhere in <I>Supernova</I> or R4RS, other than
        /// as the opposite of the typedExpression kind and the symbolic kind. Note that
        /// the constant kind is partially defined by its most refined subclass,
        /// ConstantAtomicSexpression       
        /// </summary>
        /// <see cref="ConstantAtomicSexpression " />
        public virtual bool constantAtomP()
        {
            return !typedExpressionp();
        }

        #endregion

        #endregion

    }
    #endregion

    #region FunctionAtom
    [Serializable]
    public abstract class FunctionAtom : Atom
    {
        public override string ToString()
        {
            // Keep this text identical to printObject. The hash code is not guaranteed unique, so
            // two functions may print the same.
            return "#<function #" + GetHashCode() + ">";
        }

        public override void printObject(System.IO.TextWriter port)
        {
            port.Write("#<function #");
            port.Write(GetHashCode());
            port.Write('>');
        }
        public override Atom typeOf()
        {
            //NOTE: 'FUNCTION' is defined later on, after Memory is initialized!
            return Sexp.SS_FUNCTION;
        }
        /// <summary>
        /// The empty stream is matched by reference before the general stream case, so it comes
        /// back unchanged. Other streams apply this function to each element through flatmap.
        /// </summary>
        public override Flowable apply(Flowable args, Flowable exp, Globals globals)
        {
            if (ReferenceEquals(args,KStream.theEmptyStream))
            {
                return KStream.theEmptyStream;
            }
            else if (args is KStream)
            {
                return args.flatmap(new ApplyLambda(this, exp, globals));
            }
            else if (args is Compound)
            {
                return apply((Compound) args);
            }
            // Anything that is neither a stream nor a compound is rejected here.
            throw new UnknownErrorException("'args' should have been a KStream or Compound");
        }

        private Flowable apply(Compound args)
        {
            // An empty list calls the zero-argument funcall. Any other list goes to funcall(args,
            // exp) with the empty stream as exp. That result must be a Flowable, or the cast
            // throws.
            if (ReferenceEquals(args,Compound.nil))
            {
                return funcall();
            }
            else
            {
                return (Flowable) funcall(args, KStream.theEmptyStream);
            }
        }

        /// <summary>
        /// This overload always throws. The Flowable overload above reaches the funcall overloads
        /// without passing through it.
        /// </summary>
        public override Flowable apply(Compound args, Flowable exp, Globals globals)
        {
            throw new FatalErrorException(string.Format(MessageStrings.getString("UnimplementedMethodException"), "[apply]", "[FunctionAtom]"));
        }

        /// <summary>
        /// Each funcall overload throws until a subclass overrides it, so a subclass must override
        /// the ones its callers use.
        /// </summary>
        public virtual Flowable funcall()
        {
            throw new FatalErrorException(string.Format(MessageStrings.getString("UnimplementedMethodException"), "[funcall()]", "[FunctionAtom]"));
        }

        public virtual Flowable funcall(Frame frame, Environment env)
        {
            throw new FatalErrorException(string.Format(MessageStrings.getString("UnimplementedMethodException"), "[funcall(frame,env)]", "[FunctionAtom]"));
        }

        public virtual Flowable funcall(Evaluable exp, Frame frame, Environment env)
        {
            throw new FatalErrorException(string.Format(MessageStrings.getString("UnimplementedMethodException"), "[funcall(exp,frame,env)]", "[FunctionAtom]"));
        }

        public virtual object funcall(Compound args, Flowable exp)
        {
            throw new FatalErrorException(string.Format(MessageStrings.getString("UnimplementedMethodException"), "[funcall(args,exp)]", "[FunctionAtom]"));
        }

        public virtual object funcall(Compound args, Frame frame, Environment env)
        {
            throw new FatalErrorException(string.Format(MessageStrings.getString("UnimplementedMethodException"), "[funcall(args,frame,exp)]", "[FunctionAtom]"));
        }

        /// <summary>
        /// equal defers to eq, while equalp requires the very same instance.
        /// </summary>
        public override bool equal(Sexp eqto)
        {
            return eq(eqto);
        }

        public override bool equalp(Sexp eqto)
        {
            return ReferenceEquals(this,eqto);
        }
    }
    #endregion
}
