/*
 * Provides symbol primitives as nested PrimitiveFunction objects that the constructor places in
 * functionTable: a symbol test, conversions between symbols and strings, and a generator of
 * numbered symbols. Each apply reads its arguments from the Compound list with getCar. It reports
 * a wrong argument kind with an InvalidParameterTypeException that carries the calling expression
 * and the offending value.
 */
namespace Zenletia.Kablok.Runtime.evaluator.primitives {
    using System;
    using Zenletia.Kablok.Runtime.evaluator.streams;
    using Zenletia.Kablok.Runtime.exceptions;
    using Zenletia.Kablok.Runtime.parser;
    using Zenletia.Kablok.Runtime.parser.sexpressions;
    using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
    using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;

    [Serializable]
    public class SymbolFunctions : FunctionGroup {
        /// <summary>
        /// Static on the outer class, so every Gensym instance in the process shares it. Each
        /// gensym call reads it and then increments it, and nothing in this class resets it.
        /// </summary>
        private static long count = 0;

        [Serializable]
        private class SymbolP : PrimitiveFunction {

            public SymbolP() {
                parameters = 1;
                opParameters = 0;
            }

            /// <summary>
            /// Answers the shared Globals.TRUE or Globals.FALSE objects. Any non-symbol argument
            /// gives FALSE instead of an error.
            /// </summary>
            public override Flowable apply(Compound args, Flowable exp) {
                if (args.getCar() is SymbolAtom) {
                    return Globals.TRUE;
                } else {
                    return Globals.FALSE;
                }
            }

            public override String ToString() {
                return "symbol?";
            }
        }

        [Serializable]
        private class SymbolToString : PrimitiveFunction {

            public SymbolToString() {
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp) {
                if (args.getCar() is SymbolAtom) {
                    // The symbol's printed name is upper-cased, so a symbol printing as foo yields
                    // the string FOO.
                    return new StringAtom(args.getCar().ToString().ToUpper());
                } else {
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }
            }

            public override String ToString() {
                return "symbol->string";
            }
        }

        [Serializable]
        private class StringToSymbol : PrimitiveFunction {

            private Globals globals;

            public StringToSymbol(Globals globals) {
                this.globals = globals;
                parameters = 1;
                opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp) {
                Sexp tmp = args.getCar();

                if (tmp is StringAtom) {
                    // The string's unquoted text goes to SymbolTable.getSymbol as it is. No case
                    // change is applied here, unlike symbol->string.
                    return SymbolTable.getSymbol(((StringAtom)tmp).toUnquotedString());
                } else {
                    throw new InvalidParameterTypeException(exp, tmp);
                }
            }

            public override String ToString() {
                return "string->symbol";
            }
        }

        [Serializable]
        private class Gensym : PrimitiveFunction {

            /// <summary>
            /// Zero required and one optional parameter match apply, which accepts either an empty
            /// argument list or a single string prefix.
            /// </summary>
            public Gensym() {
                parameters = 0;
                opParameters = 1;
            }

            public override Flowable apply(Compound args, Flowable exp) {
                String prefix = "g";
                if (args != Compound.nil) {
                    if (args.getCar() is StringAtom) {
                        prefix = ((StringAtom)args.getCar()).toUnquotedString();
                    } else {
                        throw new InvalidParameterTypeException(exp, args.getCar());
                    }
                }

                // The prefix and the counter are concatenated. The first call with no argument
                // asks for g0 and the next for g1. A call with prefix tmp after those asks for
                // tmp2, because the counter is shared across all prefixes.
                return SymbolTable.getSymbol(prefix + count++);
            }

            public override String ToString() {
                return "gensym";
            }
        }

        public SymbolFunctions(Globals globals) {
            // StringToSymbol is the only entry handed globals; the group also keeps globals
            // itself.
            functionTable = new PrimitiveFunction[] {
                new SymbolP(),
                new SymbolToString(),
                new StringToSymbol(globals),
                new Gensym()
            };
            this.globals = globals;
        }
    }
}
