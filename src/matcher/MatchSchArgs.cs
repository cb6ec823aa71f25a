/*
 * Finds every subtree of an expression that a sequence of matcher patterns accepts, and returns
 * the solutions as a lazy stream. For one pattern, matchesSearch first scans the tree eagerly for
 * the first subtree that matches and keeps its bindings in BINDS. startFrom then walks down to
 * that same subtree, and the promises defined below search the rest of the tree lazily through
 * searchBranch and travelExpression. For several patterns, apply passes each solution's frame to a
 * fresh instance that searches for the remaining patterns. matchesTree resets the per-search
 * fields, so a second search on the same instance disturbs promises still pending from the first.
 */
using System.Collections;
using Zenletia.Kablok.Runtime.parser;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.evaluator.primitives;
using Zenletia.Kablok.Runtime.evaluator.streams.promises;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;

namespace Zenletia.Kablok.Runtime.matcher
{

    public class MatchSchArgs
    {

        /// <summary>
        /// Bindings stream from the successful match in matchesSearch; startFrom reuses it for the
        /// located subtree instead of matching that subtree again.
        /// </summary>
        private Flowable BINDS;
        /// <summary>
        /// Holds the subtree located by matchesSearch, or KABLOK_SYSTEM_INDICATOR when there is
        /// none, for startFrom to compare against. searchBranch later overwrites it with its latest
        /// match stream.
        /// </summary>
        private Flowable SCH_TMP;

        /// <summary>
        /// Subtrees already reported, newest first; searchBranch checks it through member so that a
        /// subtree equal to one already matched is skipped.
        /// </summary>
        private Compound matchedExpressions;
        /// <summary>
        /// Frame, environment and pattern of the current search, set by matchesTree and read by
        /// searchBranch whenever a promise is forced.
        /// </summary>
        private Frame mtFrame;
        private Environment mtEnv;
        private SchMatcherFunc mtPattern;

        /// <summary>
        /// A tree is searched inside only if it is a list, a typed expression or quoted; anything
        /// else is a leaf.
        /// </summary>
        protected virtual bool isDescendable(Sexp tree, Globals globals)
        {
            return tree is Compound || tree.typedExpressionp() || QuoteFunctions.quotedp(tree, globals);
        }

        /// <summary>
        /// With one pattern the result is that pattern's stream over exp. With more, each solution
        /// of the first pattern is extended by solutions of the rest found under the frame it
        /// produced. For two patterns where the match yields a non-list frame, solutions look like
        /// (tree1 tree2 frame).
        /// </summary>
        public virtual Flowable apply(SchMatcherFuncList patterns, Sexp exp, Frame frame, Environment env,
            Globals globals)
        {
            Flowable solution = null;
            if (patterns.next != null) {
                Flowable firstsolutions = startMatchesTree(patterns.thevalue, exp, frame, env, globals);
                solution =
                    firstsolutions.flatmap(new MatchSchFlatmatF1(patterns, exp, env, globals, this));
            }
            else {
                solution = startMatchesTree(patterns.thevalue, exp, frame, env, globals);
            }
            return solution;
        }

        /// <summary>
        /// Flatmap step: takes the matched subtree and the frame from a first-pattern solution
        /// (tree frame ...) and matches the remaining patterns against the whole expression under
        /// that frame. A new MatchSchArgs is used because the inner search overwrites the
        /// per-search fields.
        /// </summary>
        private sealed class MatchSchFlatmatF1 : InternalFunction
        {
            private MatchSchArgs matcher;
            private Sexp expression;
            private Environment env;
            private SchMatcherFuncList patterns;
            private Globals globals;

            public MatchSchFlatmatF1(SchMatcherFuncList patterns, Sexp expression, Environment env, Globals globals, MatchSchArgs matcher)
            {
                this.patterns = patterns;
                this.expression = expression;
                this.env = env;
                this.globals = globals;
                this.matcher = matcher;
            }

            public override Flowable apply(Sexp aSexp)
            {
                Compound pair = (Compound)aSexp;
                Sexp bindings = pair.getCar();
                Flowable innerSolution = new MatchSchArgs().apply(patterns.next, expression, (Frame)pair.getCdr().getCar(), env, globals);
                return innerSolution.map(new MatchSchStreamMapF1(bindings));
            }
        }


        /// <summary>
        /// Prefixes a match result with the subtree it came from. The tree is consed onto a list
        /// result; any other result, such as a frame, becomes the two-element list (tree result).
        /// </summary>
        private sealed class MatchSchStreamMapF1 : InternalFunction
        {
            private Sexp tree;

            public MatchSchStreamMapF1(Sexp tree)
            {
                this.tree = tree;
            }

            public override Flowable apply(Sexp aSexp)
            {
                if (!(aSexp is Compound))
                {
                    return new Compound(tree, new Compound(aSexp, Compound.nil));
                }
                else
                {
                    return new Compound(tree, (Compound)aSexp);
                }
            }
        }

        /// <summary>
        /// Drops one element of f per pattern and returns the next element as the frame; for two
        /// patterns and f = (t1 t2 frame) it returns frame. Once f reaches the empty list it stays
        /// there.
        /// </summary>
        public static Frame skipArguments(SchMatcherFuncList patterns, Compound f)
        {
            while (patterns != null)
            {
                patterns = patterns.next;
                if (f != Compound.nil)
                {
                    f = f.getCdr();
                }
            }
            return (Frame)f.getCar();
        }

        /// <summary>
        /// The eager scan comes first, so when no subtree matches the empty stream is returned
        /// without setting up any traversal state.
        /// </summary>
        public virtual Flowable startMatchesTree(SchMatcherFunc pattern, Sexp exp, Frame frame, Environment env, Globals globals)
        {
            SCH_TMP = matchesSearch(pattern, exp, frame, env, globals);
            if (SCH_TMP != SymbolTable.KABLOK_SYSTEM_INDICATOR)
            {
                return matchesTree(pattern, exp, frame, env, globals);
            }
            else
            {
                return KStream.theEmptyStream;
            }
        }

        /// <summary>
        /// Resets the per-search fields before walking, so that matchedExpressions starts empty for
        /// each search.
        /// </summary>
        public virtual Flowable matchesTree(SchMatcherFunc pattern, Sexp exp, Frame frame, Environment env,
            Globals globals)
        {

            mtFrame = frame;
            mtPattern = pattern;
            mtEnv = env;
            matchedExpressions = Compound.nil;

            return startFrom(exp, globals);
        }

        /// <summary>
        /// Until the located subtree is reached nothing is matched, and other trees only pass
        /// through travelExpressionStart. At the located subtree its saved bindings are emitted. If
        /// it can hold further matches, a lazy search inside it is interleaved with them.
        /// </summary>
        private Flowable startFrom(Sexp tree, Globals globals)
        {
            Flowable solution = null;
            if (SCH_TMP == tree)
            {
                matchedExpressions = new Compound(tree, matchedExpressions);
                if (isDescendable(tree, globals))
                {
                    Flowable cstream = BINDS.map(new MatchSchStreamMapF1(tree));
                    solution = cstream.interleave(new TravelExpressionDelayPromise(tree, globals, this));
                }
                else
                {
                    solution = BINDS.map(new MatchSchStreamMapF1(tree));
                }
            }
            else
            {
                solution = travelExpressionStart(tree, globals);
            }
            return solution;
        }

        /// <summary>
        /// Walks the elements of a list from left to right until one yields a result. If that
        /// element is the last, its stream is returned as is. Otherwise the returned stream's tail,
        /// when forced, searches the later elements with searchBranch and merges in the rest of
        /// that first result.
        /// </summary>
        private Flowable travelExpressionStart(Sexp tree, Globals globals)
        {
            if (tree.typedExpressionp())
            {
                tree = tree.getExpression();
            }

            if (tree is Compound)
            {
                Compound ltree = (Compound)tree;
                Flowable result = Compound.nil;
                do
                {
                    // An empty list at the start produces the empty stream.
                    if (ltree != Compound.nil)
                    {
                        result = startFrom(ltree.getCar(), globals);
                    }
                    else
                    {
                        result = KStream.theEmptyStream;
                    }

                    if (result != KStream.theEmptyStream)
                    {
                        if (ltree.getCdr() == Compound.nil)
                        {
                            return result;
                        }
                        else
                        {
                            KStream solution = new KStream(result.getHead(),
                                new MatchSchArgsPromise(ltree, result, globals, this));

                            return solution;
                        }
                    }
                    ltree = ltree.getCdr();
                }
                while (ltree != Compound.nil);

                return KStream.theEmptyStream;
            }
            return KStream.theEmptyStream;
        }

        /// <summary>
        /// Same shape as travelExpressionStart, but each element is actually matched through
        /// searchBranch; this is the routine the promises run once the located subtree has been
        /// handled. A list whose head compares equal to "quote" is not entered.
        /// </summary>
        private Flowable travelExpression(Sexp tree, Globals globals)
        {
            if (tree.typedExpressionp())
            {
                tree = tree.getExpression();
            }

            if (tree != Compound.nil && tree is Compound &&
                !(((Compound)tree).getCar()).Equals("quote"))
            {
                Compound ltree = (Compound)tree;
                Flowable result = Compound.nil;
                do
                {
                    result = searchBranch(ltree.getCar(), globals);
                    if (result != KStream.theEmptyStream)
                    {
                        if (ltree.getCdr() == Compound.nil)
                        {
                            return result;
                        }
                        else
                        {
                            KStream solution = new KStream(result.getHead(),
                                new MatchSchArgsPromise(ltree, result, globals, this));

                            return solution;
                        }
                    }
                    ltree = ltree.getCdr();
                }
                while (ltree != Compound.nil);

                return KStream.theEmptyStream;
            }
            return KStream.theEmptyStream;
        }



        /// <summary>
        /// A subtree equal to one already matched yields nothing, so no subtree is reported twice.
        /// Otherwise a successful match is recorded and emitted, with matches nested inside it
        /// interleaved lazily. A failed match moves the search into the tree's parts.
        /// </summary>
        private Flowable searchBranch(Sexp tree, Globals globals) {
            Flowable solution = null;
            if (member(tree)) {
                return KStream.theEmptyStream;
            }
            SCH_TMP = mtPattern.match(tree, mtFrame, mtEnv, globals);
            if (SCH_TMP != KStream.theEmptyStream) {
                matchedExpressions = new Compound(tree, matchedExpressions);
                if (isDescendable(tree, globals)) {
                    Flowable cstream = SCH_TMP.map(new MatchSchStreamMapF1(tree));
                    solution = cstream.interleave(new TravelExpressionDelayPromise(tree, globals, this));
                } else {
                    solution = SCH_TMP.map(new MatchSchStreamMapF1(tree));
                }
            } else {
                solution = travelExpression(tree, globals);
            }
            return solution;
        }

        /// <summary>
        /// Linear scan of matchedExpressions that compares with equal, not by reference.
        /// </summary>
        private bool member(Sexp tree) {
            Compound tmp = matchedExpressions;
            bool found = false;
            while (tmp != Compound.nil && !found) {
                if (tmp.getCar().equal(tree)) {
                    found = true;
                }
                tmp = tmp.getCdr();
            }
            return found;
        }

        /// <summary>
        /// Iterative left-to-right, depth-first scan with an explicit stack of pending list tails.
        /// Each visited tree is matched. On failure a typed expression is unwrapped, and a list is
        /// split into its head, visited next, and its tail, which is pushed. At a leaf the next
        /// pending tail is popped and split at once, without being matched as a whole. Returns the
        /// first matching tree with BINDS set, or KABLOK_SYSTEM_INDICATOR when the stack is empty.
        /// </summary>
        public virtual Flowable matchesSearch(SchMatcherFunc pattern, Sexp tree, Frame f, Environment e, Globals globals)
        {
            Stack sexpStack = new Stack();

            while (true)
            {
                BINDS = pattern.match(tree, f, e, globals);
                if (BINDS != KStream.theEmptyStream)
                {
                    sexpStack = null;
                    return tree;
                }
                else
                {
                    if (tree.typedExpressionp())
                    {
                        tree = tree.getExpression();
                    }

                    if (tree is Atom || tree == Compound.nil)
                    {
                        if (sexpStack.Count == 0)
                            return SymbolTable.KABLOK_SYSTEM_INDICATOR;

                        tree = (Sexp)sexpStack.Pop();
                    }

                    if (tree is Compound)
                    {
                        Compound customPair = (Compound)tree;
                        if (customPair.getCdr() != Compound.nil)
                            sexpStack.Push(customPair.getCdr());

                        tree = customPair.getCar();
                    }
                }
            }
        }
        /// <summary>
        /// Deferred search inside a subtree that has just matched, run only when the stream's
        /// consumer reaches it.
        /// </summary>
        private sealed class TravelExpressionDelayPromise : Promise
        {
            private MatchSchArgs matcher;
            private Sexp tree;
            private Globals globals;

            public TravelExpressionDelayPromise(Sexp tree, Globals globals, MatchSchArgs matcher)
            {
                this.matcher = matcher;
                this.tree = tree;
                this.globals = globals;
            }

            public override Flowable force()
            {
                return matcher.travelExpression(tree, globals);
            }
        }


        /// <summary>
        /// Tail of a stream that started at the element held in cTree. Forcing it searches the
        /// elements after cTree, and if that element's result has more solutions, interleaves them
        /// in.
        /// </summary>
        private class MatchSchArgsPromise : Promise
        {
            private MatchSchArgs matcher;
            private Compound cTree;
            private Flowable result;
            private Globals globals;

            public MatchSchArgsPromise(Compound cTree, Flowable result, Globals globals, MatchSchArgs matcher)
            {
                this.result = result;
                this.cTree = cTree;
                this.globals = globals;
                this.matcher = matcher;
            }

            public override Flowable force()
            {
                Flowable solution = null;
                // Moves the field itself to the tail, so the traversal starts at the next sibling.
                cTree = cTree.getCdr();
                // A singleton result has nothing left beyond the head that was already emitted.
                if (!result.isSingletonStream())
                {
                    solution = matcher.travelExpression(cTree, globals).interleave(result.prom());
                }
                else
                {
                    solution = matcher.travelExpression(cTree, globals);
                }
                return solution;
            }
        }
    }
}
