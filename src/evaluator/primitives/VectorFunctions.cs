/*
 * Implements the vector primitives over Kvector: construction from a size and optional content,
 * construction from the argument list, a type test, length, indexed read and write, and copying.
 * Each primitive is a nested PrimitiveFunction that the constructor registers in functionTable.
 * Each apply walks the argument Compound with getCar and getCdr and checks types and ranges in a
 * fixed order. A failed check throws an exception naming the offending argument and the calling
 * expression before the vector is touched.
 */
namespace Zenletia.Kablok.Runtime.evaluator.primitives {
    using System;
    using Zenletia.Kablok.Runtime.evaluator.streams;
    using Zenletia.Kablok.Runtime.exceptions;
    using Zenletia.Kablok.Runtime.parser.sexpressions;
    using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
    using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;

    [Serializable]
    public class VectorFunctions : FunctionGroup {

        [Serializable]
        private class MakeVector : PrimitiveFunction {

            public MakeVector() {
                parameters = 1;
                // One required size and one optional second argument.
                opParameters = 1;
            }

            public override Flowable apply(Compound args, Flowable exp) {
                Sexp arg = args.getCar();

                if (arg is IntegerAtom) {
                    // Zero is accepted and gives an empty vector; a negative size raises
                    // InvalidParameterValueException.
                    if (((IntegerAtom)arg).getValue() >= 0) {
                        // The second argument, when present, is passed to the Kvector constructor
                        // as its content; otherwise Compound.nil is passed.
                        if (args.Length() > 1) {
                            return new Kvector((IntegerAtom)arg, args.getCdr().getCar());
                        } else {
                            return new Kvector((IntegerAtom)arg, Compound.nil);
                        }
                    } else {
                        throw new InvalidParameterValueException(arg, exp);
                    }
                } else {
                    throw new InvalidParameterTypeException(exp, arg);
                }
            }

            public override String ToString() {
                return "make-vector";
            }
        }

        [Serializable]
        private class VectorP : PrimitiveFunction {

            public VectorP() {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp) {
                // Answers FALSE rather than failing for anything that is not a Kvector.
                if (args.getCar() is Kvector) {
                    return Globals.TRUE;
                } else {
                    return Globals.FALSE;
                }
            }

            public override String ToString() {
                return "vector?";
            }
        }

        [Serializable]
        private class Length : PrimitiveFunction {

            public Length() {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp) {
                Sexp arg = args.getCar();
                if (arg is Kvector) {
                    // The length is wrapped in a fresh IntegerAtom.
                    return new IntegerAtom(((Kvector)arg).getLength());
                } else {
                    throw new InvalidParameterTypeException(exp, arg);
                }
            }

            public override String ToString() {
                return "vector-length";
            }
        }

        [Serializable]
        private class Ref : PrimitiveFunction {

            public Ref() {
                parameters = 2;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp) {
                // The checks run in this order: vector, index type, range. A call with both
                // arguments wrong therefore reports the first argument.
                if (args.getCar() is Kvector) {
                    if (args.getCdr().getCar() is IntegerAtom) {
                        // Valid indices run from 0 to length minus one. For a length-3 vector,
                        // index 2 is read, while 3 or -1 raise the range error.
                        if (((IntegerAtom)args.getCdr().getCar()).thevalue >= 0 && ((IntegerAtom)args.getCdr().getCar()).thevalue < ((Kvector)args.getCar()).getLength()) {
                            return ((Kvector)args.getCar()).getElement(((IntegerAtom)args.getCdr().getCar()).thevalue);
                        } else {
                            // The range error carries the bad index and the whole calling
                            // expression.
                            throw new PrimitiveFunctionException("3320", new Object[] { args.getCdr().getCar(), exp }, true);
                        }
                    } else {
                        throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
                    }
                } else {
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }
            }

            public override String ToString() {
                return "vector-ref";
            }
        }

        [Serializable]
        private class Set : PrimitiveFunction {

            public Set() {
                parameters = 3;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp) {
                if (args.getCar() is Kvector) {
                    if (args.getCdr().getCar() is IntegerAtom) {
                        // Uses the same bounds as vector-ref. The stored value is the third
                        // argument, and the result is whatever setElement returns.
                        if (((IntegerAtom)args.getCdr().getCar()).thevalue >= 0 && ((IntegerAtom)args.getCdr().getCar()).thevalue < ((Kvector)args.getCar()).getLength()) {
                            return ((Kvector)args.getCar()).setElement(((IntegerAtom)args.getCdr().getCar()).thevalue, args.getCdr().getCdr().getCar());
                        } else {
                            throw new PrimitiveFunctionException("3320", new Object[] { args.getCdr().getCar(), exp }, true);
                        }
                    } else {
                        throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
                    }
                } else {
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }
            }

            public override String ToString() {
                return "vector-set!";
            }
        }

        [Serializable]
        private class Copy : PrimitiveFunction {

            public Copy() {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp) {
                try {
                    if (args.getCar() is Kvector) {
                        // The result is whatever Kvector.getCopy returns for the argument.
                        return ((Kvector)args.getCar()).getCopy();
                    } else {
                        throw new InvalidParameterTypeException(exp, args.getCar());
                    }
                } catch (Exception) {
                    throw;
                }
            }

            public override String ToString() {
                return "copy-vector";
            }
        }

        [Serializable]
        private class KVector : PrimitiveFunction {

            public KVector() {
                // ZERO_OR_MORE lets a call with no arguments build an empty vector.
                parameters = ZERO_OR_MORE;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp) {
                // The vector is created with the argument count as its size and nil contents, then
                // filled left to right. For example, (vector 1 2) gets element 0 = 1 and element 1
                // = 2.
                long len = args.Length();
                Kvector rv = new Kvector(new IntegerAtom(len), Compound.nil);
                for (long i = 0; i < len; i++) {
                    rv.setElement(i, args.getCar());
                    // args is reassigned to its cdr, so each step reads the next argument with
                    // getCar.
                    args = args.getCdr();
                }
                return rv;
            }

            public override String ToString() {
                return "vector";
            }
        }

        public VectorFunctions(Globals globals) {
            functionTable = new PrimitiveFunction[] {
                new MakeVector(),
                new VectorP(),
                new Length(),
                new Ref(),
                new Set(),
                new Copy(),
                new KVector()
            };
            this.globals = globals;
        }
    }
}
