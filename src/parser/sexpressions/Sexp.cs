/*
 * Base class of every parsed s-expression that also lets any Sexp act as a flow of results. By
 * default an expression is a one-element stream whose head is itself and whose tail is empty, so
 * stream code can treat single values and KStreams alike. Application and the cross operations
 * branch three ways on their stream argument. The empty stream gives the empty stream, a singleton
 * is handled directly, and a KStream is mapped or flat-mapped through a small InternalFunction
 * that holds the fixed left side. Subclasses supply equality, printing and their type tag.
 */
namespace Zenletia.Kablok.Runtime.parser.sexpressions {
    using Zenletia.Kablok.Runtime.evaluator;
    using Zenletia.Kablok.Runtime.evaluator.environments;
    using Zenletia.Kablok.Runtime.evaluator.streams;
    using Zenletia.Kablok.Runtime.exceptions;
    using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
    using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
    using System;
    using System.Diagnostics;
    using System.IO;
    using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;

    [Serializable]
    public abstract class Sexp : Flowable, Evaluable, Forzable {
        /// <summary>
        /// Type tags returned by typeOf implementations, looked up once from SymbolTable when the
        /// class is initialized. The symbol text can differ from the field name, as with
        /// SS_COMPOUND and SS_LIST.
        /// </summary>
        public static readonly SymbolAtom SS_BINDING = SymbolTable.getSymbol("BINDING");
        public static readonly SymbolAtom SS_BOOLEAN = SymbolTable.getSymbol("BOOLEAN");
        public static readonly SymbolAtom SS_CHARACTER = SymbolTable.getSymbol("CHARACTER");
        public static readonly SymbolAtom SS_CLOSURE = SymbolTable.getSymbol("CLOSURE");
        public static readonly SymbolAtom SS_COMPLEX = SymbolTable.getSymbol("COMPLEX");
        public static readonly SymbolAtom SS_COMPOUND = SymbolTable.getSymbol("LIST");
        public static readonly SymbolAtom SS_ENVIRONMENT = SymbolTable.getSymbol("Environment");
        public static readonly SymbolAtom SS_FLOAT = SymbolTable.getSymbol("FLOAT");
        public static readonly SymbolAtom SS_FRAME = SymbolTable.getSymbol("FRAME");
        public static readonly SymbolAtom SS_FUNCTION = SymbolTable.getSymbol("FUNCTION");
        public static readonly SymbolAtom SS_HASHTABLE = SymbolTable.getSymbol("HASH-TABLE");
        public static readonly SymbolAtom SS_STORED_HASHTABLE = SymbolTable.getSymbol("STORED-HASH-TABLE");
        public static readonly SymbolAtom SS_INTEGER = SymbolTable.getSymbol("fixnum");
        public static readonly SymbolAtom SS_LIST = SymbolTable.getSymbol("PAIR");
        public static readonly SymbolAtom SS_NATIVE_CLOSURE = SymbolTable.getSymbol("NATIVE-CLOSURE");
        public static readonly SymbolAtom SS_NATIVE_TYPED_EXPRESSION = SymbolTable.getSymbol("NATIVE-TYPED-EXPRESSION");
        public static readonly SymbolAtom SS_NULL = SymbolTable.getSymbol("NULL");
        public static readonly SymbolAtom SS_PORT = SymbolTable.getSymbol("PORT");
        public static readonly SymbolAtom SS_PRIMITIVE = SymbolTable.getSymbol("PRIMITIVE");
        public static readonly SymbolAtom SS_QUOTED_ATOM = SymbolTable.getSymbol("quoted-atom");
        public static readonly SymbolAtom SS_RATIONAL = SymbolTable.getSymbol("RATIONAL");
        public static readonly SymbolAtom SS_SCHEMATOR = SymbolTable.getSymbol("SCHEMATOR");
        public static readonly SymbolAtom SS_SEGMENT = SymbolTable.getSymbol("SEGMENT");
        public static readonly SymbolAtom SS_STRING = SymbolTable.getSymbol("STRING");
        public static readonly SymbolAtom SS_SYMBOL = SymbolTable.getSymbol("SYMBOL");
        public static readonly SymbolAtom SS_TYPE_CONSTRUCTOR = SymbolTable.getSymbol("TYPE-CONSTRUCTOR");
        public static readonly SymbolAtom SS_TYPED = SymbolTable.getSymbol("TYPED");
        public static readonly SymbolAtom SS_VECTOR = SymbolTable.getSymbol("VECTOR");
        public static readonly SymbolAtom SS_XECTOR = SymbolTable.getSymbol("XECTOR");

        /// <summary>
        /// Carries the functor, expression and globals of one apply call, so that each element of
        /// an argument stream can be applied on its own.
        /// </summary>
        protected sealed class ApplyLambda : InternalFunction {
            private Flowable exp;
            private Sexp functor;
            private Globals globals;

            public ApplyLambda(Sexp functor, Flowable exp, Globals globals) {
                this.functor = functor;
                this.exp = exp;
                this.globals = globals;
            }

            [DebuggerHidden]
            public override Flowable apply(Sexp aSexp) {
                return this.functor.apply(aSexp, this.exp, this.globals);
            }
        }

        /// <summary>
        /// Holds the fixed left expression for crossAppend; each right element must be a Compound,
        /// or the cast throws.
        /// </summary>
        private sealed class SingleCrossAppendF1 : InternalFunction {
            private Sexp theSexp;

            public SingleCrossAppendF1(Sexp theSexp) {
                this.theSexp = theSexp;
            }

            public override Flowable apply(Sexp aSexp) {
                return Compound.append(this.theSexp, (Compound) aSexp);
            }
        }

        private sealed class SingleCrossConsF1 : InternalFunction {
            private Sexp theSexp;

            public SingleCrossConsF1(Sexp theSexp) {
                this.theSexp = theSexp;
            }

            public override Flowable apply(Sexp aSexp) {
                return new Compound(this.theSexp, (Compound) aSexp);
            }
        }

        /// <summary>
        /// Adapts a two-argument function to the one-argument form that map expects by passing the
        /// stored left expression as the first argument.
        /// </summary>
        private sealed class SingleCrossF1 : InternalFunction {
            private InternalFunction isf;
            private Sexp theSexp;

            public SingleCrossF1(Sexp theSexp, InternalFunction isf) {
                this.isf = isf;
                this.theSexp = theSexp;
            }

            public override Flowable apply(Sexp aSexp) {
                return this.isf.apply(this.theSexp, aSexp);
            }
        }

        protected Sexp() {
        }

        public virtual Flowable Append(Forzable other) {
            return new KStream(this, other);
        }

        [DebuggerHidden]
        public virtual Flowable apply(Flowable args, Flowable exp, Globals globals) {
            if (args == KStream.theEmptyStream) {
                return KStream.theEmptyStream;
            }
            if (args is KStream) {
                return args.flatmap(new ApplyLambda(this, exp, globals));
            }
            return this.apply((Compound) args, exp, globals);
        }

        public virtual Flowable apply(Compound args, Flowable exp, Globals globals) {
            // Default application builds an unevaluated list whose first element is this and whose
            // rest is args.
            return new Compound(this, args);
        }

        public virtual Flowable applyCallXFunctor(Flowable functor, Globals globals) {
            throw new Exception("Unexpected call!!!: " + base.GetType());
        }

        /// <summary>
        /// Applies this to exp as its argument list, with SymbolTable.IGNORE passed in place of an
        /// expression.
        /// </summary>
        public virtual Flowable callXOperator(Sexp exp, Globals globals) {
            return this.apply(exp, SymbolTable.IGNORE, globals);
        }

        /// <summary>
        /// Pairs this with every element of right through func. An empty right gives the empty
        /// stream, and a singleton calls func once with its head. Any other right is cast to
        /// KStream and mapped element by element.
        /// </summary>
        public virtual Flowable cross(InternalFunction func, Flowable right) {
            if (right == KStream.theEmptyStream) {
                return KStream.theEmptyStream;
            }
            if (right.isSingletonStream()) {
                return func.apply(this, right.getHead());
            }
            return ((KStream) right).map(new SingleCrossF1(this, func));
        }

        /// <summary>
        /// Same branching as cross, but each right element must be a Compound, and this is appended
        /// in front of it.
        /// </summary>
        public Flowable crossAppend(Flowable right) {
            if (right == KStream.theEmptyStream) {
                return KStream.theEmptyStream;
            }
            if (right.isSingletonStream()) {
                return Compound.append(this, (Compound) right.getHead());
            }
            return ((KStream) right).map(new SingleCrossAppendF1(this));
        }

        /// <summary>
        /// Example: with this being a and right a stream of (b c) and (d), the result is a stream
        /// of (a b c) and (a d).
        /// </summary>
        public Flowable crossCons(Flowable right) {
            if (right == KStream.theEmptyStream) {
                return KStream.theEmptyStream;
            }
            if (right.isSingletonStream()) {
                return new Compound(this, (Compound) right.getHead());
            }
            return ((KStream) right).map(new SingleCrossConsF1(this));
        }

        /// <summary>
        /// Reference identity; eql falls back to it unless a subclass overrides it.
        /// </summary>
        public virtual bool eq(Sexp eqto) {
            return (this == eqto);
        }

        public virtual bool eql(Sexp eqto) {
            return this.eq(eqto);
        }

        public abstract bool equal(Sexp eqto);
        public abstract bool equalp(Sexp eqto);
        /// <summary>
        /// Expressions evaluate to themselves by default, and force likewise returns the expression
        /// unchanged.
        /// </summary>
        public virtual Flowable evaluate(Environment env, Globals globals) {
            return this;
        }

        public virtual Sexp expressionType() {
            return this.typeOf();
        }

        public virtual Flowable force() {
            return this;
        }

        [DebuggerHidden]
        public virtual Flowable flatmap(InternalFunction mifunc) {
            return mifunc.apply(this);
        }

        [DebuggerHidden]
        public virtual Flowable flatmap(Flowable temp, InternalFunction mifunc) {
            return temp;
        }

        public virtual Flowable forceAllSolutions() {
            return this;
        }

        public virtual Sexp getExpression() {
            return this;
        }

        public virtual Sexp getHead() {
            return this;
        }

        /// <summary>
        /// Both interleave and Append build a KStream with this as its head and other as the rest.
        /// </summary>
        public virtual Flowable interleave(Forzable other) {
            return new KStream(this, other);
        }

        /// <summary>
        /// A bare expression counts as a one-element stream, which is why the cross methods can
        /// read its head directly.
        /// </summary>
        public virtual bool isSingletonStream() {
            return true;
        }

        public virtual Flowable generateAllApplications(Sexp tuple, Globals globals) {
            return this.callXOperator(tuple, globals);
        }

        public virtual Flowable map(InternalFunction isf) {
            return isf.apply(this);
        }

        /// <summary>
        /// By default the sublist difference is the empty list, whatever the argument.
        /// </summary>
        public virtual Compound kablokLdiff(Sexp sublist) {
            return Compound.nil;
        }

        public abstract void printObject(TextWriter port);
        /// <summary>
        /// Wraps this expression in a one-element list.
        /// </summary>
        public virtual Compound segmentValue() {
            return new Compound(this, Compound.nil);
        }

        public virtual Flowable tail() {
            return KStream.theEmptyStream;
        }

        /// <summary>
        /// A single expression has no remainder, so both its tail and its promise are the empty
        /// stream.
        /// </summary>
        public virtual Forzable prom() {
            return KStream.theEmptyStream;
        }

        public virtual bool symbolicP() {
            return true;
        }

        /// <summary>
        /// Converts to a ListAtom whose contents come from KStream.StreamToKonsFunction applied to
        /// this.
        /// </summary>
        public virtual Sexp toKons() {
            return new ListAtom(this, new KStream.StreamToKonsFunction(this));
        }

        public virtual string toUnquotedString() {
            return this.ToString();
        }

        public abstract override string ToString();
        public abstract Atom typeOf();
        public abstract bool typedExpressionp();
    }
}
