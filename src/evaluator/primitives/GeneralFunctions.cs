/*
 * Provides nine primitive functions for the Kablok evaluator, covering type inspection,
 * evaluation, throwing, substitution, simplification, feature registration, errors, time and
 * garbage collection, plus the helpers behind substitute and simplify. Both substitute and
 * simplify turn an association list or segment into a searcher. The searcher's apply returns
 * either a replacement or the KABLOK_SYSTEM_INDICATOR sentinel for no match. Each expression is
 * then walked top-down, and the searcher is asked about every subexpression before the walk
 * descends into it. Substitution rebuilds only the changed part of a list. Simplification also
 * re-applies functors to changed arguments, can yield streams, and passes the empty stream up as
 * failure.
 */
using System;
using System.Collections;

using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.parser;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.exceptions;

namespace Zenletia.Kablok.Runtime.evaluator.primitives {
    /// <summary>
    /// The instance's globals field is read later by simplify, so a group must be built with the
    /// Globals it will run under.
    /// </summary>
    [Serializable()]
    public class GeneralFunctions : FunctionGroup {
        
        /// <summary>
        /// Simplify receives this instance rather than globals, and globals is assigned only after
        /// the table is built; that order works because Simplify reads the container's globals when
        /// it is called, not while it is constructed.
        /// </summary>
        public GeneralFunctions(Globals globals) {
            functionTable = new PrimitiveFunction[] {new TypeOf(), 
                                                     new Eval(globals), 
                                                     new KThrow(),
                                                     new Substitute(globals),
                                                     new Simplify(this),
                                                     new AddFeature(globals),
                                                     new Error(),
                                                     new CurrentTime(),
                                                     new Collect()};
        
            this.globals = globals;
        }
        
        #region Auxiliar static methods
        
        /// <summary>
        /// A Compound eqto is compared directly with the inner expression of thisObj, while any
        /// other eqto matches only if it is itself a typed expression whose inner expression is
        /// equalp.
        /// </summary>
        public static bool compareTypedExpressionsP(Sexp thisObj, Sexp eqto) {
            if (eqto is Compound){
                return thisObj.getExpression().equalp(eqto);
            }
            return (eqto.typedExpressionp() && thisObj.getExpression().equalp(eqto.getExpression()));
        }
        
        #endregion
        
        #region Substitute related methods.

        #region Interface (public) methods.
        
        /// <summary>
        /// Fallback overload for associations not statically typed as ListAtom or SegmentAtom: nil
        /// means no associations, so the expression comes back untouched, and anything else raises
        /// error 3140 carrying the associations and the calling form.
        /// </summary>
        public static Sexp ksubstitute(Sexp associations, Sexp expression, Sexp function, Flowable exp, Globals globals) {
            if (associations == Compound.nil) {
                return expression;
            }
            throw new PrimitiveFunctionException("3140", new Object[] { associations, exp}, true);
        }

        /// <summary>
        /// Wraps the association list in a ListSearcher that tests keys with function; overloads
        /// bind at compile time, so callers must cast to reach this one.
        /// </summary>
        public static Sexp ksubstitute(ListAtom associations, Sexp expression, Sexp function, Flowable exp, Globals globals) {
            return ksubstituting(expression, new ListSearcher(associations, function), exp, globals);
        }

        /// <summary>
        /// Same as the list case, but only the entries between the segment's start and end are
        /// searched.
        /// </summary>
        public static Sexp ksubstitute(SegmentAtom associations, Sexp expression, Sexp function, Flowable exp, Globals globals) {
            return ksubstituting(expression, new SegmentSearcher(associations, function), exp, globals);
        }

        #endregion

        private static Sexp ksubstituting(Sexp expression, Sexp map, Flowable exp, Globals globals) {
            return walk(expression, map, exp, globals);
        }

        /// <summary>
        /// Offers the whole expression to the map first, wrapped as a one-element argument list;
        /// any result other than the system indicator is the replacement, and that subtree is not
        /// descended into.
        /// </summary>
        private static Sexp walk(Sexp expression, Sexp map, Flowable exp, Globals globals) {
            Flowable result = map.apply(new Compound(expression, Compound.nil), exp, globals);
            if (result != SymbolTable.KABLOK_SYSTEM_INDICATOR){
                return (Sexp)result;
            }
            return walking(expression, map, exp, globals);
        }
        
        /// <summary>
        /// Runs only when no replacement matched. Plain atoms stay as they are, and typed
        /// expressions are unwrapped to their innermost form. A non-Compound inner form leaves the
        /// loop at once, so ols is returned. Elements are compared with eq, so when nothing inside
        /// changed the original structure is returned, not a copy.
        /// </summary>
        private static Sexp walking(Sexp ols, Sexp map, Flowable exp, Globals globals) {
            if ( ols is Atom && !ols.typedExpressionp()){
                return ols;
            }
            Compound l = reduceTosealedExpression(ols) as Compound ?? Compound.nil;
            Sexp next;
            Compound result = Compound.nil;
            // Elements are walked left to right, and unchanged ones are collected in reverse. On
            // the first changed element the prefix is reversed back and the changed element is
            // consed onto the recursively walked tail. Example: with b mapped to x, (a b c)
            // collects (a), meets x and yields (a x c), reusing the original (c) cell since c is
            // unchanged.
            while (l != Compound.nil) {
                next = walk(l.getCar(), map, exp, globals);
                if (!next.eq(l.getCar())){
                    // nreverse reverses in place, which only touches cells freshly built in this
                    // loop.
                    result = result.nreverse();
                    return result.Append(new Compound(next, (Compound)(walking(l.getCdr(), map, exp, globals)) ));
                }
                result = new Compound(next, result);
                l = l.getCdr();
            }
            return ols;
        }

        /// <summary>
        /// Strips typed-expression wrappers repeatedly, so nested wrappers reduce to the first
        /// non-typed value.
        /// </summary>
        public static Sexp reduceTosealedExpression(Sexp x) {
            while (x.typedExpressionp()) {
                x = x.getExpression();
            }
            return x;
        }

        #endregion

        #region Simplify realted methods

        #region Interface (public) methods.

        /// <summary>
        /// Dispatches on the runtime type of associations, builds the matching searcher and
        /// simplifies in the user environment; nil returns the expression unchanged, and any other
        /// value raises error 3140 as substitute does.
        /// </summary>
        public virtual Flowable simplify(Sexp associations, Sexp expression, Sexp function, Flowable exp) {
            if(associations is ListAtom){
                return simplifying(expression, new ListSearcher((ListAtom)associations, function), globals.THE_USER_ENVIRONMENT, exp);
            } else if(associations is SegmentAtom) {
                return simplifying(expression, new SegmentSearcher((SegmentAtom)associations, function), globals.THE_USER_ENVIRONMENT, exp);
            } else if(associations == Compound.nil){
                return expression;
            }
            throw new PrimitiveFunctionException("3140", new Object[] { associations, exp}, true);
        }

        #endregion

        /// <summary>
        /// Returns either a single value or a stream of alternatives, and the empty stream means no
        /// result; every caller here passes it straight up. As in walk, the map is tried on the
        /// whole expression first.
        /// </summary>
        private Flowable simplifying(Sexp expression, Sexp map, evaluator.environments.Environment env, Flowable exp) {
            Flowable result = map.apply(new Compound(expression, Compound.nil), exp, globals);
            if (result != SymbolTable.KABLOK_SYSTEM_INDICATOR){
                return (Sexp)result;
            }

            // Symbols and nil are final. A typed expression simplifies only its inner expression.
            // If that comes back as a singleton eq to the inner value, the original is returned so
            // the wrapper is kept; otherwise the simplified inner result is returned without the
            // wrapper.
            if (expression is Atom || expression == Compound.nil) {
                if (expression is SymbolAtom || expression == Compound.nil) {
                    return expression;
                } else if (expression.typedExpressionp()) {
                    //Only de first part.
                    Sexp element = expression.getExpression();
                    Flowable r = simplifying(element, map, env, exp);
                    if (r == KStream.theEmptyStream) {
                        return r;
                    } else if (r.isSingletonStream() && r.getHead().eq(element)) {
                        return expression;
                    }
                    return r;
                } else {
                    return expression;
                }
            }

            // A symbol functor is resolved by name; any other functor is simplified first, and its
            // result, possibly several alternatives, is applied to the simplified arguments.
            Sexp functor = ((Compound)expression).getCar();
            if (functor is SymbolAtom) {
                return kapplyingSimplifySymbol((SymbolAtom)functor, expression, map, env);
            } else {
                return kapplyingSimplifying(functor, simplifying(functor, map, env, exp), expression, map, env, exp);
            }
        }

        /// <summary>
        /// Arguments are simplified before the functor's map result is checked, so both branches
        /// share them. A mapped functor is applied to the simplified arguments, or to the original
        /// ones when none changed. An unmapped functor with unchanged arguments returns exp without
        /// calling anything. Otherwise the functor's value in env is applied, and an unbound symbol
        /// is applied as itself.
        /// </summary>
        private Flowable kapplyingSimplifySymbol(SymbolAtom functor, Sexp exp, Sexp map, evaluator.environments.Environment env) {
            //First solve the args.
            Flowable result = map.apply(new Compound(functor, Compound.nil), null, globals);

            Flowable args = simplifyListOfArguments(false, ((Compound)exp).getCdr(), map, env, exp);

            if (result != SymbolTable.KABLOK_SYSTEM_INDICATOR) {
                //Solving args.
                if (args == SymbolTable.KABLOK_SYSTEM_INDICATOR) {
                    return result.apply(((Compound)exp).getCdr(), KStream.theEmptyStream, globals);
                } else {
                    return result.apply(args, KStream.theEmptyStream, globals);
                }
            }

            if (args == SymbolTable.KABLOK_SYSTEM_INDICATOR) {
                return exp;
            }

            result = env.getValue(functor);

            if (result == KStream.theEmptyStream || result == null) {
                //It's an undefined function, keep it sealed.
                return functor.apply(args, exp, globals);
            }
            return result.apply(args, exp, globals);
        }
        
        /// <summary>
        /// Applies the set of simplified functors, fset, and an empty functor or argument result
        /// short-circuits to the empty stream. When no argument changed and the functor simplified
        /// to just itself, the original expression is returned unapplied; otherwise fset is applied
        /// to the original or the simplified arguments.
        /// </summary>
        private Flowable kapplyingSimplifying(Sexp functor, Flowable fset, Sexp expression, Sexp map, evaluator.environments.Environment env, Flowable exp) {
            if (fset == KStream.theEmptyStream) {
                return KStream.theEmptyStream;
            }
            
            //Simplify Args.
            Flowable args = simplifyListOfArguments(false, ((Compound)expression).getCdr(), map, env, exp);

            if (args == KStream.theEmptyStream) {
                return args;
            }
            if (args == SymbolTable.KABLOK_SYSTEM_INDICATOR) {
                if (fset.isSingletonStream() && fset.getHead().eq(functor)){
                    return expression;
                }
                return fset.apply(((Compound)expression).getCdr(), exp, globals);
            }
            return fset.apply(args, exp, globals);
        }
        
        /// <summary>
        /// Returns the indicator when every argument simplified to a singleton eq to itself, so
        /// callers can keep the original form; a single empty-stream argument makes the whole
        /// result empty. An AT symbol in argument position is rejected with error 3105.
        /// </summary>
        private Flowable simplifyListOfArguments(bool changedp, Flowable l, Sexp map, evaluator.environments.Environment env, Flowable exp) {
            Stack results = new Stack();
            while (l != Compound.nil) {
                if (((Compound)l).getCar() == SymbolTable.AT) {
                    throw new PrimitiveFunctionException("3105", new Object[] { l }, true);
                }
                
                Flowable r = simplifying(((Compound)l).getCar(), map, env, exp);
                if (r == KStream.theEmptyStream) {
                    return r;
                } else if (!r.isSingletonStream() || !(((Compound)l).getCar()).eq(r.getHead())){
                    changedp = true;
                }
                results.Push(r);
                l = ((Compound)l).getCdr();
            }
            
            // The loop only ends when l is nil. The stack pops the last argument first, so each
            // argument's result is crossed with Compound.consFunc onto the lists already built
            // from the arguments after it. Example: for (a b) where only b changes to c, c's
            // result is crossed onto nil first, then a's result onto that.
            if (!changedp) {
                return SymbolTable.KABLOK_SYSTEM_INDICATOR;
            } else {
                while(results.Count> 0){
                    l = ((Flowable) results.Pop()).cross(Compound.consFunc, l);
                }
                return l;
            }
        }

        #endregion

        #region Subclasses/Innerclasses.

        #region TypeOf subclass (function)

        /// <summary>
        /// Takes one argument and returns nil for anything that is not a typed expression,
        /// otherwise the type recorded in it.
        /// </summary>
        [Serializable()]
        class TypeOf : PrimitiveFunction {
                    
            public TypeOf() {
                this.parameters = 1;
                this.opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp) {
                if (!args.getCar().typedExpressionp()) {
                    return Compound.nil;
                }
                return args.getCar().expressionType();
            }
            
            public override string ToString() {
                return "type-of";
            }
        }
        
        #endregion

        #region Eval subclass (function)
                
        /// <summary>
        /// Takes an expression and an environment, and the expression is disquoted before
        /// evaluation. Nil in the second position evaluates in a newly made hash environment, and
        /// an Environment evaluates there. Anything else is rejected as an invalid parameter type.
        /// </summary>
        [Serializable()]
        class Eval : PrimitiveFunction {
            Globals globals;

            public Eval(Globals globals) {
                this.globals = globals;
                this.parameters = 2; 
                this.opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp) {
                if (args.getCdr().getCar() == Compound.nil) {
                    return disquote(args.getCar()).evaluate(evaluator.environments.Environment.makeHashEnvironment(), globals);
                } else if (args.getCdr().getCar() is evaluator.environments.Environment){
                    return disquote(args.getCar()).evaluate((evaluator.environments.Environment)(object)args.getCdr().getCar(), globals);
                } else { 
                    throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
                }
            }
            
            /// <summary>
            /// A list is disquoted element by element, a quoted atom loses its quote, and anything
            /// else is returned as it is.
            /// </summary>
            public virtual Sexp disquote(Sexp exp) { 
                if (exp is ListAtom) {
                    return innerDisquote(exp);
                } else if (exp is QuotedAtom) {
                    return ((QuotedAtom)exp).getQuotedSexp();
                }
                return exp;
            }
            
            /// Precondition: exp is a list/tree with elements inside enclosed in non tipical expressions (not enclosed in quotes typed expressions) being one of ListAtom, QuotedAtom}.

            private Sexp innerDisquote(Sexp param) {
                // Builds the result reversed while following the ListAtom chain. Each element must
                // be quoted or a nested list, otherwise error 3220 is raised. A non-list tail,
                // unquoted if it is quoted, is kept as the final element and ends the walk.
                Compound result = Compound.nil;
                Sexp exp = param;
                while (exp != Compound.nil) {
                    if (exp is ListAtom) {
                        ListAtom l = (ListAtom)exp;
                        if (l.getCar() is QuotedAtom) {
                            result = new Compound(((QuotedAtom)l.getCar()).getQuotedSexp(), result);
                        } else if (l.getCar() is ListAtom) {
                            result = new Compound(innerDisquote((ListAtom)l.getCar()), result);
                        } else {
                            throw new PrimitiveFunctionException("3220", new Object[] { l.getCar() }, true);
                        }
                        exp = l.getCdr();
                    } else {
                        if(exp is QuotedAtom){
                            result = new Compound(((QuotedAtom)exp).getQuotedSexp(), result);
                        } else {
                            result = new Compound(exp, result);
                        }
                        exp = Compound.nil;
                    }
                }
                // The result is still reversed here, so this checks for exactly two elements whose
                // first is the QUOTE symbol and turns them into a quoted atom of the second.
                // Otherwise the list is reversed back into order; for example, 'a 'b 'c gives (a b
                // c).
                if (result != Compound.nil && result.getCdr() != Compound.nil &&
                    result.getCdr().getCdr() == Compound.nil &&
                    result.getCdr().getCar() == SymbolTable.QUOTE) {
                     return new QuotedAtom(result.getCar());
                }
                return result.nreverse();
            }
            
            public override string ToString() {
                return "eval";
            }            
        }
        
        #endregion

        #region KThrow subclass (function)
        
        /// <summary>
        /// Always throws. It takes one required argument and one optional one, and the optional
        /// value is passed along only when present.
        /// </summary>
        [Serializable()]
        class KThrow : PrimitiveFunction {

            public KThrow() {
                this.parameters = 1; 
                this.opParameters = 1;
            } 

            public override Flowable apply(Compound args, Flowable exp) {
                if (args.getCdr() != Compound.nil) {
                    throw new UserThrownKablokException( args.getCar(), args.getCdr().getCar());
                } else {
                    throw new UserThrownKablokException( args.getCar());
                }
            }

            public override string ToString() {
                return "throw";
            }
        }
        
        #endregion        
          
        #region KSubstitute and KSimplify with their auxiliary classes subclasses (functions).

        /// <summary>
        /// Takes associations, expression and a test function, in that order. The runtime type
        /// checks with casts select the ListAtom or SegmentAtom overload, since the argument's
        /// static Sexp type would otherwise bind the Sexp fallback.
        /// </summary>
        [Serializable()]
        class Substitute : PrimitiveFunction {
            Globals globals;
            public Substitute(Globals globals) {
                this.globals = globals;
                this.parameters = 3; 
                this.opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp) { 
                if (args.getCar() is ListAtom) {
                    return ksubstitute((ListAtom)args.getCar(), args.getCdr().getCar(), args.getCdr().getCdr().getCar(), exp, globals);
                } else if (args.getCar() is SegmentAtom) {
                    return ksubstitute((SegmentAtom)args.getCar(), args.getCdr().getCar(), args.getCdr().getCdr().getCar(), exp, globals);
                }
                return ksubstitute(args.getCar(), args.getCdr().getCar(), args.getCdr().getCdr().getCar(), exp, globals);
            }

            public override string ToString() {
                return "substitute";
            }
        }

        /// <summary>
        /// Searches the segment's entries from start up to, but not including, end. Each entry must
        /// be a list whose car is a key, and func is called with the key and the target. The first
        /// entry answered with Globals.TRUE, compared by reference, supplies its cdr as the
        /// replacement, and no match returns the system indicator.
        /// </summary>
        [Serializable()]
        class SegmentSearcher : FunctionAtom {
            SegmentAtom assoc;
            Sexp func;
            public SegmentSearcher(SegmentAtom assoc, Sexp func) {
                this.assoc = assoc;
                this.func = func;
            }

            public override Flowable apply(Compound args, Flowable exp, Globals globals) { 
                
                for (Compound a = assoc.getStart(); !a.eq(assoc.getEnd()); a = a.getCdr()) {
                    Sexp element = a.getCar();
                    if (!(element is ListAtom)) {
                        throw new InvalidParameterTypeException(exp, assoc);
                    }
                    Compound c = new Compound(((ListAtom) element).getCar(), new Compound(args.getCar(), Compound.nil));
                    if (func.apply(c, KStream.theEmptyStream, globals) == Globals.TRUE) {
                        return ((ListAtom) element).getCdr();
                    }
                }
                return SymbolTable.KABLOK_SYSTEM_INDICATOR;
            }
        }

        /// <summary>
        /// Same search over a list, stopping at the first cdr that is not a ListAtom, so a dotted
        /// tail is never examined. An entry that is not a list reports the whole association list
        /// as the bad parameter.
        /// </summary>
        [Serializable()]
        class ListSearcher : FunctionAtom {
            ListAtom assoc;
            Sexp func;
            public ListSearcher(ListAtom assoc, Sexp func) {
                this.assoc = assoc;
                this.func = func;
            }

            public override Flowable apply(Compound args, Flowable exp, Globals globals) { 
                for (Sexp a = assoc; a is ListAtom; a = ((ListAtom)a).getCdr()) {
                    Sexp element = ((ListAtom)a).getCar();
                    if (!(element is ListAtom)) {
                        throw new InvalidParameterTypeException(exp, assoc);
                    }
                    Compound c = new Compound(((ListAtom) element).getCar(), new Compound(args.getCar(), Compound.nil));
                    if (func.apply(c, KStream.theEmptyStream, globals) == Globals.TRUE) {
                        return ((ListAtom) element).getCdr();
                    }
                }
                return SymbolTable.KABLOK_SYSTEM_INDICATOR;
            }
        }
        
        /// <summary>
        /// Delegates to the owning group, which supplies the globals and the user environment at
        /// call time; simplify there is virtual, so a derived group can change it.
        /// </summary>
        [Serializable()]
        class Simplify : PrimitiveFunction {
            GeneralFunctions container;
            public Simplify(GeneralFunctions container) {
                this.container = container;
                this.parameters = 3; 
                this.opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp) {
                return container.simplify(args.getCar(), args.getCdr().getCar(), args.getCdr().getCdr().getCar(), exp);
            }

            public override string ToString() {
                return "simplify";
            }
        }
        
        #endregion

        #region AddFeature Error, CurrentTime, and Collect with their auxiliary classes subclasses (functions).

        /// <summary>
        /// Prepends the symbol to globals.FEATURES and returns it, and rejects non-symbols.
        /// Duplicates are not filtered, so adding a feature twice lists it twice.
        /// </summary>
        [Serializable()]
        class AddFeature : PrimitiveFunction {
            Globals globals;
            public AddFeature(Globals globals) {
                this.globals = globals;
                this.parameters = 1; 
                this.opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp) {
                if (args.getCar() is SymbolAtom) {
                    globals.FEATURES = new Compound(args.getCar(), globals.FEATURES);
                    return args.getCar();
                }
                throw new InvalidParameterTypeException(exp, args.getCar());
            }

            public override string ToString() {
                return "add-feature";
            }
        }
        
        /// <summary>
        /// Never returns normally: a string argument becomes a UserDefinedErrorException with its
        /// unquoted text, and anything else is a parameter type error.
        /// </summary>
        [Serializable()]
        class Error : PrimitiveFunction {
            
            public Error() {
                this.parameters = 1; 
                this.opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp) {
                if (!(args.getCar() is StringAtom)) {
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }
                throw new UserDefinedErrorException(args.getCar().toUnquotedString());
            }

            public override string ToString() {
                return "error";
            }
        }
        
        /// <summary>
        /// Forces a collection and reports the managed heap size in bytes; passing true lets
        /// GetTotalMemory wait for collection before measuring.
        /// </summary>
        [Serializable()]
        class Collect : PrimitiveFunction {
            public Collect() {
                this.parameters = 0; 
                this.opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp) {
                GC.Collect();
                return new IntegerAtom((GC.GetTotalMemory(true)));
            }

            public override string ToString() {
                return "collect";
            }
        }
        
        /// <summary>
        /// Returns local time in milliseconds. DateTime ticks are 100-nanosecond units, so dividing
        /// by 10000 turns one second, 10,000,000 ticks, into 1000. The count starts at
        /// DateTime.MinValue, not at the Unix epoch.
        /// </summary>
        [Serializable()]
        class CurrentTime : PrimitiveFunction {
            
            public CurrentTime() {
                this.parameters = 0; 
                this.opParameters = 0;
            }

            public override Flowable apply(Compound args, Flowable exp) {
                return new IntegerAtom((System.DateTime.Now.Ticks/10000));
            }

            public override string ToString() {
                return "current-time";
            }
        }
        
        #endregion

        #endregion
    }
}
