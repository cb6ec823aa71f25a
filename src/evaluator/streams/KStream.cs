/*
 * Implements lazy streams of S-expressions. A KStream holds a computed head and a Forzable for the
 * rest, which is either a pending Promise or a stream already built. tail forces a pending promise
 * and stores the result, so later walks reuse it. Combinators return new streams whose rest is a
 * promise object: interleave alternates sources, Append drains one first, and flatmap, map and
 * cross build on them. One TheEmptyStream instance ends every stream and is recognized by
 * reference. The apply overloads and generateAllApplications try functors against arguments with
 * these streams.
 */
namespace Zenletia.Kablok.Runtime.evaluator.streams {
    using System;
    using System.IO;
    using System.Text;

    using Zenletia.Kablok.Runtime.evaluator.streams.promises;
    using Zenletia.Kablok.Runtime.exceptions;
    using Zenletia.Kablok.Runtime.parser;
    using Zenletia.Kablok.Runtime.parser.sexpressions;
    using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
    using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
    using Zenletia.Kablok.Runtime.utils;

    [Serializable]
    public class KStream : Flowable, Forzable {

        /// <summary>
        /// The single terminator object; every end-of-stream test below compares against it with
        /// ==.
        /// </summary>
        public static readonly TheEmptyStream theEmptyStream = new TheEmptyStream();
        private Sexp head;
        /// <summary>
        /// Holds either a Promise still to be forced or, after tail has run, the Flowable that
        /// promise produced.
        /// </summary>
        private Forzable promise;

        public KStream(Sexp head, Forzable promise) {
            this.head = head;
            this.promise = promise;
        }

        /// <summary>
        /// Used by TheEmptyStream, which has neither a head nor a rest.
        /// </summary>
        protected KStream() {
            head = null;
            promise = null;
        }

        public virtual Sexp getHead() {
            return head;
        }

        public virtual Flowable tail() {
            // The forced result overwrites promise, so a later call finds no Promise there and
            // returns the stored stream without recomputing it.
            if (promise is Promise) {
                promise = (Forzable)((Promise)promise).force();
            }
            return (Flowable)promise;
        }

        public virtual Sexp toKons() {
            // The head is paired with a StreamToKonsFunction, so the rest of the list is converted
            // only when that function is called.
            return new ListAtom(head, new StreamToKonsFunction(this));
        }

        public override string ToString() {
            StringBuilder builder = new StringBuilder();
            // Walks the whole stream, forcing every pending tail, and joins the heads' texts with
            // newlines. A single-element stream gives just its head's text.
            Flowable contents = this;

            builder.Append(contents.getHead().ToString());

            contents = contents.tail();
            while (contents != theEmptyStream) {
                builder.Append("\n");
                builder.Append(contents.getHead().ToString());
                contents = contents.tail();
            }
            return builder.ToString();
        }

        public virtual void printObject(TextWriter port) {
            Flowable contents = this;

            // Does the same walk as ToString, but each head prints itself to port. The port is
            // flushed after each element past the first, so output appears as elements are
            // computed.
            contents.getHead().printObject(port);

            contents = contents.tail();
            while (contents != theEmptyStream) {
                port.Write('\n');
                contents.getHead().printObject(port);
                port.Flush();
                contents = contents.tail();
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public virtual Flowable apply(Compound args, Flowable exp, Globals globals) {
            //Iterate the solutions for the head
            Flowable solutions = this;
            // KABLOK_SYSTEM_APPLICATION is passed in the expression position. A head whose result
            // is that same object counts as not applicable, and the loop moves on to the next
            // head.
            Flowable aSolution = solutions.getHead().apply(args, SymbolTable.KABLOK_SYSTEM_APPLICATION, globals);

            while (aSolution == SymbolTable.KABLOK_SYSTEM_APPLICATION) {
                solutions = solutions.tail();
                // When every head has declined, the error carries the original expression.
                if (solutions == theEmptyStream) {
                    throw new ExpressionException("4020", new Object[] { exp }, true);
                }
                aSolution = solutions.getHead().apply(args, SymbolTable.KABLOK_SYSTEM_APPLICATION, globals);
            }
            // Only the first accepted result is answered; heads after it are not tried.
            return aSolution;
        }

        /// <summary>
        /// Given a stream of applicables (functions, primitive functions, etc) and a stream
        /// of argument's lists, it answers a new stream that contains the combination of all the
        /// possible applications evaluations of the applicables and each one of the argument's
        /// lists.
        /// It is the KStream version of "call" in "shift-reset" world.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public virtual Flowable apply(Flowable args, Flowable exp, Globals globals) {

            //If the arguments stream is empty, the application is empty
            if (args == theEmptyStream) {
                return theEmptyStream;
            }

            //First alternative: functors and a list of arguments
            if (args is Compound) {
                return apply((Compound)args, exp, globals);
            }

            //Second alternative: a functor and a stream of argument's lists
            else if (args is KStream) {
                // Applies this functor stream to the first argument list.
                Flowable s1 = apply(args.getHead(), exp, globals);

                // While more argument lists remain, an empty result is skipped by moving to the
                // next list. The first non-empty result is interleaved with a promise that applies
                // this stream to the remaining lists. For lists L1, L2, L3 where L1 gives nothing
                // and L2 gives R, the answer is R interleaved with the lazy application to L3.
                while (!args.isSingletonStream()) {
                    if (s1 == theEmptyStream) {
                        args = args.tail();
                        // Reached when the argument stream ends after an empty result. This can
                        // happen because isSingletonStream is false while a tail is still
                        // unforced.
                        if (args == theEmptyStream)
                            return args;
                        s1 = apply(args.getHead(), exp, globals);
                    } else {
                        return s1.interleave(new ApplyingPromise2(this, args.tail(), exp, globals));
                    }
                }
                // Reached on the last known argument list; its result, empty or not, is the
                // answer.
                return s1;
            } else {
                // Any other kind of argument value gives the empty stream.
                return theEmptyStream;
            }
        }

        public virtual Flowable interleave(Forzable other) {
            // The new stream starts with this head. InterleavePromise then takes the next element
            // from other and swaps roles on each force, so a1,a2 interleaved with b1,b2 yields a1,
            // b1, a2, b2.
            return new KStream(head, new InterleavePromise(this, other));
        }

        /// <summary>
        /// Flatmap is a derivation of cross
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public virtual Flowable flatmap(Flowable temp, InternalFunction mifunc) {
            // temp is the caller's result of applying mifunc to this stream's head. If it is
            // empty, later elements are tried in order until one gives a non-empty result.
            if (temp == theEmptyStream) {
                Flowable aFlow = tail();
                while ((temp == theEmptyStream) && (aFlow != theEmptyStream)) {
                    temp = mifunc.apply(aFlow.getHead());
                    if (temp != theEmptyStream) {
                        // The result starts with the first produced element. It then interleaves
                        // the rest of that result with the flatmap of the source elements after
                        // aFlow.
                        return new KStream(temp.getHead(), new InterleavePromise(temp, new FlatmapPromise(mifunc, aFlow)));
                    }
                    aFlow = aFlow.tail();
                }
                // Every element produced nothing.
                return theEmptyStream;
            } else {
                return new KStream(temp.getHead(), new InterleavePromise(temp, new FlatmapPromise(mifunc, this)));
            }
        }

        /// <summary>
        /// Flatmap is a derivation of cross
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public virtual Flowable flatmap(InternalFunction mifunc) {
            // Follows the same procedure as the overload above, but computes the head's result
            // here. If the function gives nothing for the first two elements, the third element's
            // result supplies the new head.
            Flowable temp = mifunc.apply(head);
            if (temp == theEmptyStream) {
                Flowable aFlow = tail();
                while ((temp == theEmptyStream) && (aFlow != theEmptyStream)) {
                    temp = mifunc.apply(aFlow.getHead());
                    if (temp != theEmptyStream) {
                        return new KStream(temp.getHead(), new InterleavePromise(temp, new FlatmapPromise(mifunc, aFlow)));
                    }
                    aFlow = aFlow.tail();
                }
                return theEmptyStream;
            } else {
                return new KStream(temp.getHead(), new InterleavePromise(temp, new FlatmapPromise(mifunc, this)));
            }
        }

        public virtual Flowable Append(Forzable other) {
            // Unlike interleave, Append yields every element of this stream before any of other.
            // AppendPromise walks this stream's tail and forces other only when that tail runs
            // out.
            return new KStream(head, new AppendPromise(this, other));
        }

        public virtual Flowable map(InternalFunction isf) {
            // For a single-element stream, the function's result is returned as it is, without a
            // new KStream around it. Otherwise that result is cast to Sexp as the new head, and
            // MapPromise maps the rest lazily.
            if (isSingletonStream()) {
                return isf.apply(head);
            } else {
                return new KStream((Sexp)isf.apply(head), new MapPromise(isf, this));
            }
        }

        public virtual Flowable cross(InternalFunction function, Flowable s2) {
            // Pairs every element x1 of this stream with every element x2 of s2 through function's
            // two-argument apply. flatmap merges the per-x1 streams, so the pairs come out
            // interleaved rather than row by row.
            return flatmap(new CrossF2(function, s2));
        }

        public virtual Flowable crossCons(Flowable right) {
            // Each element of this stream is consed onto each list in right, whose elements must
            // be Compound lists.
            return flatmap(new CrossConsF2(right));
        }

        public virtual Flowable crossAppend(Flowable right) {
            // Like crossCons, but each element of this stream is put in front of each list from
            // right with Compound.append.
            return flatmap(new CrossAppendF2(right));
        }

        public virtual Forzable prom() {
            // Answers the stored rest: a pending Promise or, once tail has run, the stream it
            // produced. InterleavePromise forces whichever it gets.
            return promise;
        }

        public virtual Flowable force() {
            // A stream is already a value, so forcing it answers itself; this lets a KStream stand
            // wherever a Forzable is expected.
            return this;
        }

        public virtual bool isSingletonStream() {
            //If the promise is the EmptyStream, this is the last element of the stream
            return (theEmptyStream == promise);
        }

        /// <summary>
        /// Iterates the stream cause the computation of all the promises. It computes all the applications
        /// </summary>
        /// <returns></returns>
        public virtual Flowable forceAllSolutions() {
            // Forces every tail until the end is reached. The elements are not kept, and the
            // result is always theEmptyStream.
            Flowable aStream = this;
            Flowable prevStream;
            do {
                prevStream = aStream.tail();
                aStream = prevStream;
            } while (prevStream != theEmptyStream);
            return theEmptyStream;
        }

        /// <summary>
        /// Answers the combination of each element of this suspended list of functions and each element of an other
        /// suspended list with the argument tuple.
        /// f1, f2, f3 ... ffn ... (= functor suspended list)
        /// (n1, n2, ...) (m1,m2, ...) ... (l1,l2 ...) (= argument tuples suspended list)
        /// in the previous example we have combine f1 with each argument tuple, and then the same with f2 f3...
        /// then f1...fn with each argument tuple. 
        /// The answered tuple suspended list is the interleaving of all these results.
        /// This function supports a x tuple
        /// </summary>
        public virtual Flowable applyCallXFunctor(Flowable functor, Globals globals) {
            // Each tuple in this stream is handed to a GenerateAllAppsCall through flatmap, so the
            // results for different tuples are interleaved.
            return flatmap(new GenerateAllAppsCall(functor, globals));
        }

        public virtual Flowable generateAllApplications(Sexp tuple, Globals globals) {
            Flowable functors = this;
            while (functors != theEmptyStream) {
                // Each functor produces its own stream of applications for the tuple through
                // callXOperator.
                Flowable applications = functors.getHead().callXOperator(tuple, globals);
                // A functor with no applications is skipped.
                if (applications == theEmptyStream) {
                    functors = functors.tail();
                } else if (functors.isSingletonStream()) {
                    return applications;
                } else {
                    // The remaining functors' results are deferred into a promise built from the
                    // current position, and the two are merged by interleaving.
                    return applications.interleave(new GenerateAllApplicationsPromise(functors, tuple, globals));
                }
            }
            // No functor produced an application.
            return theEmptyStream;
        }

        /// <summary>
        /// Defers applying functor to the remaining argument lists until the interleaved stream
        /// needs them; force re-enters apply with the Flowable arguments.
        /// </summary>
        private class ApplyingPromise2 : Promise {

            private KStream functor;
            private Flowable argumentFlow;
            private Flowable exp;
            private Globals globals;

            public ApplyingPromise2(KStream functor, Flowable argumentFlow, Flowable exp, Globals globals) {
                this.functor = functor;
                this.argumentFlow = argumentFlow;
                this.exp = exp;
                this.globals = globals;
            }

            public override Flowable force() {
                return functor.apply(argumentFlow, exp, globals);
            }
        }

        /// <summary>
        /// Fixes the first argument of a two-argument function so that map can call it with the
        /// second.
        /// </summary>
        private class CrossF1 : InternalFunction {

            private InternalFunction isf;
            private Sexp x1;

            public CrossF1(InternalFunction isf, Sexp x1) {
                this.isf = isf;
                this.x1 = x1;
            }

            public override Flowable apply(Sexp x2) {
                return isf.apply(x1, x2);
            }
        }

        private class CrossConsF1 : InternalFunction {

            private Sexp x1;

            public CrossConsF1(Sexp x1) {
                this.x1 = x1;
            }

            public override Flowable apply(Sexp x2) {
                // x2 must be a Compound list; the result is a new list with x1 in front.
                return new Compound(x1, (Compound)x2);
            }
        }

        private class CrossAppendF1 : InternalFunction {

            private Sexp x1;

            public CrossAppendF1(Sexp x1) {
                this.x1 = x1;
            }

            public override Flowable apply(Sexp x2) {
                return Compound.append(x1, (Compound)x2);
            }
        }

        /// <summary>
        /// For one element x1 of the left stream, maps over all of s2, giving the row of results
        /// for x1.
        /// </summary>
        private class CrossF2 : InternalFunction {

            private InternalFunction isf;

            private Flowable s2;

            public CrossF2(InternalFunction isf, Flowable s2) {
                this.isf = isf;
                this.s2 = s2;
            }

            public override Flowable apply(Sexp x1) {
                return s2.map(new CrossF1(isf, x1));
            }
        }

        private class CrossConsF2 : InternalFunction {

            private Flowable s2;

            public CrossConsF2(Flowable s2) {
                this.s2 = s2;
            }

            public override Flowable apply(Sexp x1) {
                return s2.map(new CrossConsF1(x1));
            }
        }

        private class CrossAppendF2 : InternalFunction {

            private Flowable s2;

            public CrossAppendF2(Flowable s2) {
                this.s2 = s2;
            }

            public override Flowable apply(Sexp x1) {
                return s2.map(new CrossAppendF1(x1));
            }
        }
        /// <summary>
        /// Each funcall converts the next tail, so conversion advances one element per call and
        /// ends with Compound.nil from TheEmptyStream.
        /// </summary>
        public class StreamToKonsFunction : FunctionAtom {

            private Flowable aFlow;

            public StreamToKonsFunction(Flowable aFlow) {
                this.aFlow = aFlow;
            }

            public override Flowable funcall() {
                Sexp tmp = aFlow.tail().toKons();
                
                return tmp;
            }
        }
    }

    /// <summary>
    /// A Streams that represents the empty stream.
    /// </summary>
    [Serializable]
    public sealed class TheEmptyStream : KStream {

        /// <summary>
        /// Counts constructions. The constructor throws on a second one, so the static
        /// theEmptyStream stays the only instance and == tests against it hold.
        /// </summary>
        private static int numberOfInstances = 0;

        public TheEmptyStream() {
            if (numberOfInstances == 0) {
                numberOfInstances = 1;
            } else {
                throw new FatalErrorException("Only one instance of TheEmptyStream input allowed");
            }
        }

        /// <summary>
        /// Reading past the end is a fatal error, so callers test against theEmptyStream before
        /// calling getHead.
        /// </summary>
        public override Sexp getHead() {
            throw new FatalErrorException("TheEmptyStream.getHead() has been called");
        }

        /// <summary>
        /// The tail of the empty stream is itself, so the loops that walk tails stop here.
        /// </summary>
        public override Flowable tail() {
            return this;
        }

        public override Flowable map(InternalFunction isf) {
            return theEmptyStream;
        }

        [System.Diagnostics.DebuggerHidden]
        public override Flowable flatmap(InternalFunction mifunc) {
            return theEmptyStream;
        }

        public override Flowable Append(Forzable other) {
            // Appending to the empty stream answers other's forced stream unchanged; interleave
            // below does the same.
            return other.force();
        }

        public override Sexp toKons() {
            return Compound.nil;
        }

        public override Forzable prom() {
            // The empty stream has no stored rest, so asking for it is a fatal error.
            throw new FatalErrorException("Computing the promise of THE-EMPTY-STREAM");
        }

        public override String ToString() {
            return "";
        }

        public override void printObject(TextWriter port) {
            // Prints only a newline.
            port.Write('\n');
        }

        public override Flowable interleave(Forzable other) {
            return other.force();
        }

        public override Flowable applyCallXFunctor(Flowable functor, Globals globals) {
            return this;
        }

        public override Flowable generateAllApplications(Sexp tuple, Globals globals) {
            return this;
        }

        /// <summary>
        /// Applying the empty stream yields the empty stream, rather than the not-applicable error
        /// raised by KStream.apply.
        /// </summary>
        public override Flowable apply(Compound args, Flowable exp, Globals globals) {
            return this;
        }
    }
}
