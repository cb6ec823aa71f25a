/*
 * Supplies six Kablok primitives that work with evaluator environments: listing the names in a
 * frame or a list of pairs, testing whether a value is an environment, checking whether a quoted
 * symbol is bound in one, returning the system or user environment, and reinitializing the
 * runtime. Each primitive is a nested PrimitiveFunction. Its constructor sets its parameters and
 * opParameters counts, its apply receives the arguments as a Compound list plus the calling
 * expression for error reports, and its ToString gives its Kablok name. The three that touch
 * global state keep the Globals instance handed to the group's constructor.
 */
namespace Zenletia.Kablok.Runtime.evaluator.primitives
{
    using System;
    using Zenletia.Kablok.Runtime.evaluator;
    using Zenletia.Kablok.Runtime.evaluator.environments;
    using Zenletia.Kablok.Runtime.evaluator.streams;
    using Zenletia.Kablok.Runtime.exceptions;
    using Zenletia.Kablok.Runtime.parser.sexpressions;
    using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
    using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
    using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;
    [Serializable]
    public class EnvironmentFunctions : FunctionGroup
    {
        
        /// <summary>
        /// Builds the group's function table, and the three primitives that need runtime state
        /// share the same globals object stored here.
        /// </summary>
        public EnvironmentFunctions(Globals globals)
        {
            this.functionTable = new PrimitiveFunction[] {new SymbolsInFrame(), new EnvironmentP(), new DefinedP(), new SystemEnvironment(globals), new UserEnvironment(globals), new ResetUserEnvironmentBan(globals)};
            this.globals = globals;
        }
        
        [Serializable]
        private class SymbolsInFrame : PrimitiveFunction
        {
            public SymbolsInFrame()
            {
                this.parameters = 1;
                this.opParameters = 0;
            }
            
            /// <summary>
            /// A Frame is asked for its element names directly. A list is treated as a list of
            /// pairs and the car of each element is collected, so ((a . 1) (b . 2)) yields (a b).
            /// Any element that is not a Compound, or an argument of any other type, raises
            /// InvalidParameterTypeException citing the offending value.
            /// </summary>
            public override Flowable apply(Compound args, Flowable exp)
            {
                if (args.getCar() is Frame)
                {
                    return ((Frame)args.getCar()).getNamesOfElements();
                }
                else if (args.getCar() is Compound)
                {
                    Compound newargs = Compound.nil;
                    args = (Compound)args.getCar();
                    while (args != Compound.nil)
                    {
                        if (args.getCar() is Compound)
                        {
                            // Consing onto the front builds the names in reverse order, for
                            // example (b a) for ((a . 1) (b . 2)), and nreverse restores the
                            // original order before returning.
                            newargs = new Compound(((Compound)args.getCar()).getCar(), newargs);
                        }
                        else
                        {
                            throw new InvalidParameterTypeException(exp, args.getCar());
                        }
                        args = args.getCdr();
                    }
                    return newargs.nreverse();
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }
            }
            
            public override System.String ToString()
            {
                return "symbols-in-frame";
            }
        }
        
        [Serializable]
        private class EnvironmentP : PrimitiveFunction
        {
            public EnvironmentP()
            {
                this.parameters = 1;
                this.opParameters = 0;
            }
            
            /// <summary>
            /// This is a pure type test: any Environment gives TRUE and every other value gives
            /// FALSE, so it never throws.
            /// </summary>
            public override Flowable apply(Compound args, Flowable exp)
            {
                if (args.getCar() is Environment)
                {
                    return Globals.TRUE;
                }
                else
                {
                    return Globals.FALSE;
                }
            }
            
            public override System.String ToString()
            {
                return "environment?";
            }
        }
        
        [Serializable]
        private class DefinedP : PrimitiveFunction
        {
            public DefinedP()
            {
                this.parameters = 2;
                this.opParameters = 0;
            }
            
            /// <summary>
            /// The first argument must be a QuotedAtom wrapping a SymbolAtom, and the second must
            /// be an Environment. The first is checked first, so when both are wrong the error
            /// names the first. The result is TRUE exactly when getBinding returns a non-null
            /// binding.
            /// </summary>
            public override Flowable apply(Compound args, Flowable exp)
            {
                if (args.getCar() is QuotedAtom && ((QuotedAtom)args.getCar()).getQuotedSexp() is SymbolAtom)
                {
                    if (args.getCdr().getCar() is Environment)
                    {
                        if (((Environment)args.getCdr().getCar()).getBinding((SymbolAtom)((QuotedAtom)args.getCar()).getQuotedSexp()) != null)
                            return Globals.TRUE;
                        else
                            return Globals.FALSE;
                    }
                    else
                    {
                        throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
                    }
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }
            }
            
            public override System.String ToString()
            {
                return "defined?";
            }
        }
        
        [Serializable]
        private class SystemEnvironment : PrimitiveFunction
        {
            private Globals globals;
            
            public SystemEnvironment(Globals globals)
            {
                this.globals = globals;
                this.parameters = 0;
                this.opParameters = 0;
            }
            
            /// <summary>
            /// Reads the field on each call instead of caching it at construction, so it returns
            /// whatever environment globals holds at that moment.
            /// </summary>
            public override Flowable apply(Compound args, Flowable exp)
            {
                return globals.THE_SYSTEM_ENVIRONMENT;
            }
            
            public override System.String ToString()
            {
                return "system-environment";
            }
        }
        
        [Serializable]
        private class UserEnvironment : PrimitiveFunction
        {
            private Globals globals;
            
            public UserEnvironment(Globals globals)
            {
                this.globals = globals;
                this.parameters = 0;
                this.opParameters = 0;
            }
            
            /// <summary>
            /// As with system-environment, the field is read at call time, not captured when the
            /// primitive is built.
            /// </summary>
            public override Flowable apply(Compound args, Flowable exp)
            {
                return globals.THE_USER_ENVIRONMENT;
            }
            
            public override System.String ToString()
            {
                return "user-environment";
            }
        }
        
        [Serializable]
        private class ResetUserEnvironmentBan : PrimitiveFunction
        {
            private Globals globals;
            
            /// <summary>
            /// There are no fixed arguments and one optional one, which is why apply must also
            /// handle an empty argument list.
            /// </summary>
            public ResetUserEnvironmentBan(Globals globals)
            {
                this.globals = globals;
                this.parameters = 0;
                this.opParameters = 1;
            }
            
            /// <summary>
            /// A boolean argument is forwarded to reinitializeKablok, an empty argument list means
            /// false, and any other value throws before anything is reset. TRUE is returned once
            /// the reset call has been made.
            /// </summary>
            public override Flowable apply(Compound args, Flowable exp)
            {
                Sexp arg = args.getCar();
                if (arg is BooleanAtom)
                {
                    globals.reinitializeKablok(((BooleanAtom)arg).getValue());
                }
                else if (args == Compound.nil)
                {
                    globals.reinitializeKablok(false);
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, arg);
                }
                return Globals.TRUE;
            }
            
            public override System.String ToString()
            {
                return "reset-user-environment!";
            }
        }
    }
}
