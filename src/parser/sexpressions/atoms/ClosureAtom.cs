/*
 * Base class for closure values: it holds the captured environment and a display name, and
 * compares by reference identity. The Flowable overload of apply spreads a call over a stream of
 * argument lists and passes each list to the abstract Compound overload that subclasses implement.
 */
namespace Zenletia.Kablok.Runtime.parser.sexpressions.atoms
{
    using Zenletia.Kablok.Runtime.evaluator.streams;
    using Zenletia.Kablok.Runtime.evaluator.environments;
    using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
    using Zenletia.Kablok.Runtime.utils;
    using System.IO;

    [System.Serializable]
    public abstract class ClosureAtom : Atom, Ifable, DelayedCallInterface
    {
        public static readonly string UNKNOWN_NAME = "UNKNOWN";
        public Environment env;
        private string name;

        public ClosureAtom(string name, Environment env)
        {
            this.env = env;
            this.name = name;
        }

        public ClosureAtom(Environment env)
        {
            this.env = env;
            // A closure created without a name prints as [closure UNKNOWN].
            this.name = UNKNOWN_NAME;
        }

        public override string ToString()
        {
            return "[closure " + name + "]";
        }

        public override void printObject(TextWriter port)
        {
            port.Write("[closure " + name + "]");
        }

        public virtual string getName()
        {
            return name;
        }

        [System.Diagnostics.DebuggerHidden]
        public override Flowable apply(Flowable args, Flowable exp, Zenletia.Kablok.Runtime.evaluator.Globals globals)
        {
            // An empty argument stream yields no results. A KStream of argument lists is applied
            // element by element through ApplyLambda, and any other value is taken to be a single
            // Compound argument list.
            if (args == KStream.theEmptyStream) {
                return KStream.theEmptyStream;
            } else if (args is KStream) {
                return args.flatmap(new Sexp.ApplyLambda(this, exp, globals));
            } else {
                return apply((Compound) args, exp, globals);
            }
        }

        public abstract override Flowable apply(Compound args, Flowable exp, Zenletia.Kablok.Runtime.evaluator.Globals globals);

        /// <summary>
        /// Both ifmethod and call throw in this base class, so they can be used only where a
        /// subclass overrides them.
        /// </summary>
        public virtual Flowable ifmethod(int label, Environment env, Zenletia.Kablok.Runtime.evaluator.Globals globals)
        {
            throw new System.Exception("This method should not be called");
        }

        public virtual Flowable call(int label, object[] state, Sexp aSexp)
        {
            throw new System.Exception("This method shouldn't be called here");
        }

        public virtual Environment getEnvironment()
        {
            return env;
        }

        public override Atom typeOf()
        {
            return Sexp.SS_CLOSURE;
        }

        /// <summary>
        /// Identity comparison: two closures are eq, equal and equalp only when they are the same
        /// object.
        /// </summary>
        public override bool eq(Sexp eqto)
        {
            return this == eqto;
        }

        public override bool equal(Sexp eqto)
        {
            return eq(eqto);
        }

        public override bool equalp(Sexp eqto)
        {
            return this == eqto;
        }

        public override Flowable callXOperator(Sexp args, Zenletia.Kablok.Runtime.evaluator.Globals globals)
        {
            // Passes SymbolTable.CALLXOPERATOR in place of the expression argument to the general
            // apply.
            return apply(args, SymbolTable.CALLXOPERATOR, globals);
        }
    }
}
