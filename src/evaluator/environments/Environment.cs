/*
 * Lexical environments for the evaluator. Each Environment holds one Frame of Bindings and an
 * optional parent, and lookups walk from the innermost frame outward through the parents. Small
 * frames start as the PairFrame.nil chain, while large or optimized ones use a HashFrame.
 * defineVariable only adds to or merges into the innermost frame. setVariable changes an existing
 * binding anywhere in the chain and fails when no binding exists.
 */
namespace Zenletia.Kablok.Runtime.evaluator.environments {
    using Zenletia.Kablok.Runtime.evaluator.streams;
    using Zenletia.Kablok.Runtime.exceptions;
    using Zenletia.Kablok.Runtime.parser.sexpressions;
    using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
    using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
    using System;
    using System.Collections;
    using System.IO;
    using System.Text;

    [Serializable]
    public class Environment : Sexp {
        private Environment parent;
        private Frame frame;

        public Environment() {
            this.parent = null;
            this.frame = PairFrame.nil;
        }

        public Environment(Environment parent) {
            this.parent = parent;
            this.frame = PairFrame.nil;
        }

        /// <summary>
        /// Frames expected to hold 10 or more bindings start as a HashFrame sized for them, while
        /// smaller ones start as the empty pair chain; for example, expectedSize 3 gives
        /// PairFrame.nil.
        /// </summary>
        public Environment(Environment parent, int expectedSize) {
            this.parent = parent;
            if (expectedSize >= 10) {
                this.frame = new HashFrame(expectedSize);
            } else {
                this.frame = PairFrame.nil;
            }
        }

        public virtual Binding addBinding(SymbolAtom s, Flowable thevalue) {
            return this.addBinding(new Binding(s, thevalue));
        }

        public virtual Binding addBinding(Binding bind) {
            // The frame's addBinding returns the frame to use from now on, which may be a
            // different object, so the result must be stored back.
            this.frame = this.frame.addBinding(bind);
            return bind;
        }

        public virtual Environment adjoin(Frame frame) {
            // Builds a child of this environment that uses the given frame; the initializer
            // replaces the nil frame set by the parameterless constructor.
            return new Environment { 
                parent = this,
                frame = frame
            };
        }

        public virtual void changeFrame(Frame frame) {
            this.frame = frame;
        }

        public virtual bool compareFrame(Sexp frame) {
            return frame == this.frame;
        }

        public virtual SymbolAtom defineVariable(SymbolAtom variable, Flowable values) {
            // Only the innermost frame is searched. An existing binding holding the empty stream
            // is overwritten, and any other existing value is interleaved with the new values, so
            // a symbol defined twice yields both flows.
            Binding binding = this.frame.getBinding(variable);
            if (binding != null) {
                if (binding.thevalue == KStream.theEmptyStream) {
                    binding.thevalue = values;
                } else {
                    binding.thevalue = values.interleave((Forzable) binding.thevalue);
                }
            } else {
                this.growFirstFrame(new Binding(variable, values));
            }
            return variable;
        }

        public override bool equal(Sexp eqto) {
            return this.eq(eqto);
        }

        public override bool equalp(Sexp eqto) {
            return this.eq(eqto) || this.Equals(eqto);
        }

        /// <summary>
        /// This frame is checked first and the parents after it, so an inner binding hides an outer
        /// one for the same symbol; null means nothing in the chain binds it.
        /// </summary>
        public virtual Binding getBinding(SymbolAtom s) {
            Binding binding = this.frame.getBinding(s);
            if (binding != null) {
                return binding;
            }
            if (this.parent != null) {
                return this.parent.getBinding(s);
            }
            return null;
        }

        public virtual Binding getBinding(string s) {
            Binding binding = this.frame.getBinding(s);
            if (binding != null) {
                return binding;
            }
            if (this.parent != null) {
                return this.parent.getBinding(s);
            }
            return null;
        }

        public Frame getFrame() {
            return this.frame;
        }

        public virtual Flowable getValue(SymbolAtom s) {
            Flowable value = this.frame.getValue(s);
            if (value != null) {
                return value;
            }
            if (this.parent != null) {
                return this.parent.getValue(s);
            }
            return null;
        }

        public virtual Flowable getValue(string s) {
            Flowable value = this.frame.getValue(s);
            if (value != null) {
                return value;
            }
            if (this.parent != null) {
                return this.parent.getValue(s);
            }
            return null;
        }

        /// <summary>
        /// Names from outer environments come first and the innermost frame's names last; a symbol
        /// bound at several levels appears once per level.
        /// </summary>
        public virtual ArrayList getSymbolNames() {
            ArrayList list = new ArrayList();
            if (this.parent != null) {
                list.AddRange(this.parent.getSymbolNames());
            }
            list.AddRange(this.frame.getNamesList());
            return list;
        }

        public static Environment makeHashEnvironment() {
            Environment environment = new Environment {
                frame = new HashFrame()
            };
            return environment;
        }

        /// <summary>
        /// Works like getValue, except that an unbound symbol evaluates to itself instead of to
        /// null.
        /// </summary>
        public virtual Flowable lookupVariable(SymbolAtom s) {
            Flowable value = this.frame.getValue(s);
            if (value != null) {
                return value;
            }
            if (this.parent != null) {
                return this.parent.lookupVariable(s);
            }
            return s;
        }

        /// <summary>
        /// Converts a pair-chain frame into a HashFrame in place. Walking from the head of the
        /// chain, only the first binding seen for each symbol is copied and later duplicates are
        /// dropped.
        /// </summary>
        public virtual Environment optimize() {
            if (this.frame is PairFrame) {
                HashFrame frame = new HashFrame();
                for (PairFrame frame2 = (PairFrame) this.frame; frame2 != PairFrame.nil; frame2 = frame2.getNext()) {
                    if (frame.getBinding(frame2.getFirst().symbol) == null)
                        frame.addBinding(frame2.getFirst());
                }
                this.frame = frame;
            }
            return this;
        }

        public override void printObject(TextWriter port) {
            Environment environment = this;
            port.Write('(');
            // Prints at most four frames, from this environment outward, and marks any further
            // parents with an ellipsis.
            for (int i = 0; (i < 4) && (environment != null); i++) {
                port.Write(' ');
                environment.frame.printObject(port);
                environment = environment.parent;
            }
            if (environment != null) {
                port.Write(" ...");
            }
            port.Write(')');
        }

        public virtual Flowable setVariable(SymbolAtom variable, Flowable values) {
            Environment parent = this;
            // The first getBinding call already searches this environment and all its parents. A
            // found binding is updated in place, and an unbound symbol raises error 3045 naming
            // the variable.
            for (Binding binding = null; (parent != null) && (binding == null); parent = parent.parent) {
                binding = parent.getBinding(variable);
                if (binding != null) {
                    binding.thevalue = values;
                    return values;
                }
            }
            object[] argList = new object[] { variable, "<Not available>" };
            throw new SpecialFormException("3045", argList, true);
        }

        public override Atom typeOf() {
            return Sexp.SS_ENVIRONMENT;
        }

        public override bool typedExpressionp() {
            return false;
        }

        public override string ToString() {
            Environment environment = this;
            StringBuilder builder = new StringBuilder("(");
            for (int i = 0; (i < 4) && (environment != null); i++) {
                builder.Append(" ");
                builder.Append(environment.frame.ToString());
                environment = environment.parent;
            }
            if (environment != null) {
                builder.Append(" ...");
            }
            builder.Append(")");
            return builder.ToString();
        }

        private Frame growFirstFrame(Binding b) {
            // growFrame returns the frame to keep, and that frame becomes the new innermost frame.
            this.frame = this.frame.growFrame(b);
            return this.frame;
        }
    }
}
