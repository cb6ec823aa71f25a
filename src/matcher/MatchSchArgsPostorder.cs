/*
 * Finds pattern matches in an expression in postorder: matches in the parts of a list, typed
 * expression or quoted atom come before the match of the whole, and siblings are searched from
 * left to right. searchBranch first travels into a tree's elements and then appends a promise that
 * matches the tree itself only when reached. travelExpression appends a promise for the remaining
 * siblings. apply searches for the first pattern in postorder and hands each solution's frame to a
 * MatchSchArgs search for the rest.
 */
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.streams;

using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.evaluator.streams.promises;

namespace Zenletia.Kablok.Runtime.matcher
{
    public class MatchSchArgsPostorder {

        private Compound matchedExpressions;
        private Frame mtFrame;
        private Environment mtEnv;
        private SchMatcherFunc mtPattern;

        /// <summary>
        /// Solutions have the shape built by MatchSchStreamMapF1, with the matched subtrees first
        /// and the frame last.
        /// </summary>
        public virtual Flowable apply(SchMatcherFuncList patterns, Sexp exp, Frame frame, Environment env,
            Globals globals) {
            Flowable solution = null;
            if (patterns.next != null) {
                Flowable akk =
                    postorderMatchesTree(patterns.thevalue, exp, frame, env, globals);

                solution =
                    akk.flatmap(new MatchPostorderFlatmatF1(patterns, exp, env, globals, this));
            } else {
                solution = postorderMatchesTree(patterns.thevalue, exp, frame, env, globals);
            }
            return solution;
        }

        /// <summary>
        /// Takes the frame from the second element of a first-pattern solution and searches for the
        /// remaining patterns with the MatchSchArgs search. Each inner solution is prefixed with
        /// the subtree the first pattern matched.
        /// </summary>
        private class MatchPostorderFlatmatF1 : InternalFunction
        {
            private MatchSchArgsPostorder matcher;
            private Sexp expression;
            private Environment env;
            private SchMatcherFuncList patterns;
            private Globals globals;

            public MatchPostorderFlatmatF1(SchMatcherFuncList patterns, Sexp expression, Environment env, Globals globals, MatchSchArgsPostorder matcher)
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
        /// Same prefixing as in MatchSchArgs: (tree . result) for a list result, (tree result)
        /// otherwise.
        /// </summary>
        private class MatchSchStreamMapF1 : InternalFunction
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
        /// Resets the per-search fields, then searches from the root; exp must be an Sexp for the
        /// cast to succeed.
        /// </summary>
        public virtual Flowable postorderMatchesTree(SchMatcherFunc pattern, Evaluable exp, Frame frame, Environment env,
            Globals globals) {

            mtFrame = frame;
            mtPattern = pattern;
            mtEnv = env;
            matchedExpressions = Compound.nil;

            return searchBranch((Sexp)exp, globals);
        }

        /// <summary>
        /// Unlike MatchSchArgs, quoted content counts as descendable only when it is a QuotedAtom.
        /// </summary>
        protected virtual bool isDescendable(Sexp tree, Globals globals)
        {
            return tree is Compound || tree.typedExpressionp() || tree is QuotedAtom;
        }


        /// <summary>
        /// Deferred match of a tree against the pattern. It keeps its own copies of the frame and
        /// environment, so forcing it does not read the instance fields.
        /// </summary>
        private sealed class MatchDelayPromise : Promise
        {
            private MatchSchArgsPostorder matcher;
            private Sexp tree;
            private SchMatcherFunc p;
            private Frame f;
            private Environment env;
            private Globals globals;

            public MatchDelayPromise(Sexp tree, SchMatcherFunc p, Frame f, Environment env, Globals globals, MatchSchArgsPostorder matcher)
            {
                this.tree = tree;
                this.p = p;
                this.f = f;
                this.env = env;
                this.globals = globals;
                this.matcher = matcher;
            }

            public override Flowable force()
            {
                Flowable cstream = p.match(tree, f, env, globals);
                return cstream.map(new MatchSchStreamMapF1(tree));
            }
        }

        /// <summary>
        /// A descendable tree yields its inner matches first and has its own match appended as a
        /// promise; a leaf is matched directly. For (f (g x)) the order is f, g, x, (g x), (f (g
        /// x)), keeping only those that match.
        /// </summary>
        private Flowable searchBranch(Sexp tree, Globals globals) {
            Flowable solution;
            if (isDescendable(tree, globals)) {
                solution = travelExpression(tree, globals);
                return solution.Append(new MatchDelayPromise(tree, mtPattern, mtFrame, mtEnv, globals, this));
            } else {
                Flowable cstream = mtPattern.match(tree, mtFrame, mtEnv, globals);
                return cstream.map(new MatchSchStreamMapF1(tree));
            }
        }

        /// <summary>
        /// If an element yields nothing, the search moves straight on to the following elements by
        /// recursion; otherwise the later elements are deferred behind its results.
        /// </summary>
        private Flowable travelExpression(Sexp tree, Globals globals)
        {
            if (tree.typedExpressionp()) {
                tree = tree.getExpression();
            }

            if (tree is Compound && tree != Compound.nil) {
                Compound ltree = (Compound)tree;
                Flowable result = searchBranch(ltree.getCar(), globals);

                if (result != KStream.theEmptyStream) {
                    if (ltree.getCdr() == Compound.nil) {
                        return result;
                    }
                    return result.Append(new TravelExpressionDelayPromise(ltree.getCdr(), globals, this));
                }
                ltree = ltree.getCdr();
                if (ltree != Compound.nil) {
                    return travelExpression(ltree, globals);
                }
            }
            return KStream.theEmptyStream;

        }

        /// <summary>
        /// Deferred postorder traversal of the remaining elements of a list.
        /// </summary>
        private sealed class TravelExpressionDelayPromise : Promise
        {
            private MatchSchArgsPostorder matcher;
            private Sexp tree;
            private Globals globals;

            public TravelExpressionDelayPromise(Sexp tree, Globals globals, MatchSchArgsPostorder matcher)
            {
                this.tree = tree;
                this.globals = globals;
                this.matcher = matcher;
            }

            public override Flowable force()
            {
                return matcher.travelExpression(tree, globals);
            }
        }
    }
}
