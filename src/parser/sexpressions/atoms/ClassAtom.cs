/*
 * Defines the runtime class value. Construction picks a numbered constructor whose argument
 * pattern matches and may run a self or super constructor first. It then builds an ObjectAtom in a
 * fresh environment frame and evaluates the class body, then the constructor body, in it. apply
 * uses only the first matching constructor, searching from the highest id down, while
 * callXOperator lazily interleaves the results of every matching constructor through
 * CallXConstructorPromise. Results that arrive as streams go through the private lambda classes,
 * which re-enter applyConstructor, createObject or evaluateConstructorBody for each element.
 */
namespace Zenletia.Kablok.Runtime.parser.sexpressions.atoms
{
    using Zenletia.Kablok.Runtime.evaluator.environments;
    using Zenletia.Kablok.Runtime.evaluator.streams;
    using Zenletia.Kablok.Runtime.evaluator.streams.promises;
    using Zenletia.Kablok.Runtime.exceptions;
    using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
    using Zenletia.Kablok.Runtime.utils;
    using System.IO;

    [System.Serializable]
    public abstract class ClassAtom : Atom
    {
        protected SymbolAtom className;
        protected SymbolAtom superClassName;
        protected Environment env;
        protected Zenletia.Kablok.Runtime.evaluator.Globals globals;
        /// <summary>
        /// Created once in the constructor as a new empty frame over env; access reads static
        /// members from it.
        /// </summary>
        protected Environment staticEnv;

        public abstract int getConstructorCount();

        public abstract Flowable matchConstructorPattern(int cid, Compound args, Zenletia.Kablok.Runtime.evaluator.Globals globals);

        public abstract Flowable callSelfConstructor(int cid, Environment env, Zenletia.Kablok.Runtime.evaluator.Globals globals);

        public abstract Flowable callSuperConstructor(int cid, Environment env, Zenletia.Kablok.Runtime.evaluator.Globals globals);

        public abstract void evaluateConstructorBody(int cid, Environment env, Zenletia.Kablok.Runtime.evaluator.Globals globals);

        public abstract void evaluateBody(Environment env, Zenletia.Kablok.Runtime.evaluator.Globals globals);

        protected ClassAtom(SymbolAtom className, Environment env, SymbolAtom superClassName, Zenletia.Kablok.Runtime.evaluator.Globals globals)
        {
            // An unnamed class gets a symbol made from "class" followed by this instance's hash
            // code.
            this.className = className != null ? className : SymbolTable.getSymbol("class" + GetHashCode());
            this.env = env;
            this.globals = globals;
            this.superClassName = superClassName;
            this.staticEnv = env.adjoin(PairFrame.nil);
        }

        public SymbolAtom getClassName()
        {
            return className;
        }

        public SymbolAtom getSuperClassName()
        {
            return superClassName;
        }

        public Environment getStaticEnvironment()
        {
            return staticEnv;
        }

        public override Flowable apply(Compound args, Flowable exp, Zenletia.Kablok.Runtime.evaluator.Globals globals)
        {
            // Constructor ids run from getConstructorCount() down to 1, so with three constructors
            // id 3 is tried first. Only the first frame of the first match is used.
            for (int i = getConstructorCount(); i > 0; i--)
            {
                Flowable matches = matchConstructorPattern(i, args, globals);
                if (matches != KStream.theEmptyStream)
                {
                    return applyConstructor(args, (Frame)matches.getHead(), i);
                }
            }

            // When no constructor matches, an atom expression is returned unchanged. Anything else
            // raises error 4020 with the expression text, or with an empty string for null.
            if (exp is Atom)
            {
                return exp;
            }

            throw new ExpressionException("4020", new System.Object[] { (exp == null ? "" : exp.ToString()) }, true);
        }

        private Flowable applyConstructor(Compound args, Frame f, int cid)
        {
            // The self-constructor call sees the pattern bindings in f on top of the class's
            // defining environment.
            Environment env2 = env.adjoin(f);
            Flowable self = callSelfConstructor(cid, env2, globals);

            if (self != null)
            {
                // The ObjectAtom case is checked before isSingletonStream. A single result that is
                // not an object is therefore an error, while a multi-valued stream gets the
                // constructor body run on each element.
                if (self is ObjectAtom)
                {
                    return evaluateConstructorBody((ObjectAtom)self, f, cid);
                }

                if (!self.isSingletonStream())
                {
                    return self.flatmap(new EvaluateConstructorBodyLambda(f, cid, this));
                }
                else
                {
                    throw new FatalErrorException("self constructor call didn't create an object");
                }
            }

            // This is reached only when callSelfConstructor returned null; the super constructor's
            // result becomes the super object of the new instance.
            if (superClassName != null)
            {
                Environment env3 = env.adjoin(f);
                Flowable super2 = callSuperConstructor(cid, env3, globals);
                if (super2 is ObjectAtom)
                {
                    return createObject(args, f, cid, (ObjectAtom)super2);
                }

                if (!super2.isSingletonStream())
                {
                    return super2.flatmap(new CreateObjectLambda(args, f, cid, this));
                }
                else
                {
                    throw new FatalErrorException("super constructor call didn't create an object");
                }
            }

            // With no self constructor and no superclass, the object is built on the class's own
            // environment.
            return createObject(args, f, cid, null);
        }

        private ObjectAtom createObject(Compound args, Frame f, int cid, ObjectAtom superObject)
        {
            // Building on the super object's environment puts the new object's frame on top of the
            // super object's bindings.
            Environment baseEnv = (superObject != null ? superObject.getEnvironment() : this.env);
            Environment objEnv = baseEnv.adjoin(PairFrame.nil);
            ObjectAtom obj = new ObjectAtom(this, objEnv, new Compound(className, args));
            // CLASS is bound in the object's own frame, so code in the body can reach this class
            // value.
            objEnv.defineVariable(SymbolTable.CLASS, this);

            if (superObject != null)
            {
                obj.setSuper(superObject);
            }
            // Super and self are set before evaluateBody, so the body is evaluated with both
            // already in place.
            obj.setSelf(obj);

            this.evaluateBody(objEnv, globals);
            // The class body is evaluated before the constructor body, which then runs with frame
            // f added on top of the object's environment.
            return evaluateConstructorBody(obj, f, cid);
        }

        private ObjectAtom evaluateConstructorBody(ObjectAtom obj, Frame f, int cid)
        {
            Environment env2 = obj.getEnvironment().adjoin(f);
            this.evaluateConstructorBody(cid, env2, globals);
            return obj;
        }

        public override Flowable callXOperator(Sexp args, Zenletia.Kablok.Runtime.evaluator.Globals globals)
        {
            return callXConstructor((Compound)args, getConstructorCount(), globals);
        }

        /// <summary>
        /// Finds the highest id at or below cid whose pattern matches and applies that constructor
        /// to every matching frame. It interleaves those results with a promise that repeats the
        /// search from cid - 1 when forced. Example: if constructors 3 and 1 match, their results
        /// are interleaved. If none match, the result is the empty stream.
        /// </summary>
        private Flowable callXConstructor(Compound args, int cid, Zenletia.Kablok.Runtime.evaluator.Globals globals)
        {
            for (; cid > 0; cid--)
            {
                Flowable matches = matchConstructorPattern(cid, args, globals);

                if (matches != KStream.theEmptyStream)
                {
                    Flowable applyToMatches;
                    if (matches.isSingletonStream())
                    {
                        applyToMatches = applyConstructor(args, (Frame)matches.getHead(), cid);
                    }
                    else
                    {
                        applyToMatches = matches.flatmap(new ApplyConstructorLambda(args, cid, this));
                    }

                    // The promise keeps lower-numbered constructors from being matched until the
                    // interleaved stream needs them.
                    return applyToMatches.interleave(
                        new CallXConstructorPromise(args, cid - 1, globals, this)
                     );
                }
            }
            return KStream.theEmptyStream;
        }

        public override void printObject(TextWriter port)
        {
            port.Write(ToString());
        }

        public override bool equalp(Sexp eqto)
        {
            return this == eqto;
        }

        public override bool equal(Sexp eqto)
        {
            return eq(eqto);
        }

        public override string ToString()
        {
            return "[class " + className + (superClassName != null ? " (extends " + superClassName + ")" : "") + "]";
        }

        public override Atom typeOf()
        {
            return SymbolTable.CLASS;
        }

        /// <summary>
        /// Looks up a static member by symbol in staticEnv and returns its bound value; an unknown
        /// symbol raises FatalErrorException.
        /// </summary>
        public Flowable access(SymbolAtom s)
        {
            Binding b = staticEnv.getBinding(s);
            if (b == null)
            {
                throw new FatalErrorException("cannot access " + s + " in " + this);
            }
            return b.thevalue;
        }

        private class CallXConstructorPromise : Promise
        {
            private Compound args;
            private int cid;
            private Zenletia.Kablok.Runtime.evaluator.Globals globals;
            private ClassAtom classAtom;

            public CallXConstructorPromise(Compound args, int cid, Zenletia.Kablok.Runtime.evaluator.Globals globals, ClassAtom classAtom)
            {
                this.args = args;
                this.cid = cid;
                this.globals = globals;
                this.classAtom = classAtom;
            }

            public override Flowable force()
            {
                return classAtom.callXConstructor(args, cid, globals);
            }
        }

        private class ApplyConstructorLambda : InternalFunction
        {
            private Compound args;
            private int cid;
            private ClassAtom classAtom;

            public ApplyConstructorLambda(Compound args, int cid, ClassAtom classAtom)
            {
                this.args = args;
                this.cid = cid;
                this.classAtom = classAtom;
            }

            public override Flowable apply(Sexp frame)
            {
                return classAtom.applyConstructor(args, (Frame)frame, cid);
            }
        }

        private class CreateObjectLambda : InternalFunction
        {
            private Compound args;
            private Frame f;
            private int cid;
            private ClassAtom classAtom;

            public CreateObjectLambda(Compound args, Frame f,
                int cid, ClassAtom classAtom)
            {
                this.args = args;
                this.f = f;
                this.cid = cid;
                this.classAtom = classAtom;
            }

            /// <summary>
            /// Each value from the super constructor stream must be an ObjectAtom to become the
            /// super object of a new instance.
            /// </summary>
            public override Flowable apply(Sexp superObject)
            {
                if (superObject is ObjectAtom)
                {
                    return classAtom.createObject(args, f, cid, (ObjectAtom)superObject);
                }
                else
                {
                    throw new FatalErrorException("super constructor call didn't create an object");
                }
            }
        }

        private class EvaluateConstructorBodyLambda : InternalFunction
        {
            private Frame f;
            private int cid;
            private ClassAtom classAtom;

            public EvaluateConstructorBodyLambda(Frame f, int cid, ClassAtom classAtom)
            {
                this.f = f;
                this.cid = cid;
                this.classAtom = classAtom;
            }

            public override Flowable apply(Sexp obj)
            {
                // Each element from the self constructor stream must be an ObjectAtom; it then
                // gets the constructor body run with frame f.
                if (obj is ObjectAtom)
                {
                    return classAtom.evaluateConstructorBody((ObjectAtom)obj, f, cid);
                }
                else {

                    throw new FatalErrorException("self constructor call didn't create an object");
                }
            }
        }
    }
}
