/*
 * Searches an expression tree in preorder for subtrees that a pattern matches, and returns a lazy
 * stream of results. searchBranch tries the pattern at a node. On a match it pairs each result
 * with the node and, for descendable nodes, appends a delayed search of the node's contents. On a
 * failure it moves straight into the contents. travelExpression walks a list car first and defers
 * the rest through TravelExpressionDelayPromise. The pattern, frame and environment live in
 * instance fields set by preorderMatchesTree, and delayed searches read those fields only when
 * they are forced.
 */
using System;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.evaluator.streams.promises;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.exceptions;

using Stack = System.Collections.Stack;
using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;
namespace Zenletia.Kablok.Runtime.matcher
{
	public class MatchSchArgsPreorder
	{
		private Compound matchedExpressions;
		private Frame    mtFrame;
		private Environment mtEnv;
		private SchMatcherFunc mtPattern;

		/// <summary>
		/// These are nodes that may contain subexpressions: lists (including the empty list), typed
		/// expressions and quoted atoms. After a match at such a node, the search continues inside
		/// it.
		/// </summary>
		protected virtual bool isDescendable(Sexp tree, Globals globals)
		{
			return ( tree is Compound || tree.typedExpressionp() || tree is QuotedAtom);
		}

		public virtual Flowable apply(SchMatcherFuncList patterns, Sexp exp, Frame frame, Environment env, Globals globals)
		{			
			Flowable output = null;
			// First, check if there is more than one
			if ( patterns.next != null )
			{
				Flowable f = preorderMatchesTree( patterns.thevalue, exp, frame, env, globals);
				output = f.flatmap(new MatchPreorderFlatmatF1(patterns, exp, env, globals, this));
			}
			else
			{
				output = preorderMatchesTree( patterns.thevalue, exp, frame, env, globals);
			}
			return output;
		}

		/*
		 * For this matcher, in any unsuccessful matching then we need to go deeper the search, ie
		 * match( ,_REST ('in, *delta_x)) -> 
		 *	if in is found then returns (,_REST ('in, *delta_x))
		 *	else if in is found somewhere else, then return it with *delta_x matched.
		 */
		public virtual Flowable preorderMatchesTree( SchMatcherFunc pattern, Evaluable exp, Frame frame, Environment env, Globals globals)
		{			
			// These fields are shared with every promise created during this search, so they must
			// hold this search's values when those promises are forced.
			mtFrame = frame;
			mtPattern = pattern;
			mtEnv = env;
			matchedExpressions = Compound.nil;
			return searchBranch( (Sexp) exp, globals );
		}

		private Flowable searchBranch( Sexp tree, Globals globals)
		{
			Flowable matched = mtPattern.match(tree, mtFrame, mtEnv, globals);
			if ( KStream.theEmptyStream != matched ) // it is matched.
			{
				if ( isDescendable(tree, globals) )
				{
					Flowable result = matched.map(new MatchSchStreamMapF1(tree));

					// Matches at this node come first in the stream, and the search inside the
					// node is deferred until the stream reaches it, which gives preorder.
					return result.Append(new TravelExpressionDelayPromise(tree, globals, this));
				}
				else
				{
					return matched.map(new MatchSchStreamMapF1(tree));
				}
			}
			else // it is not matched
			{		
				return travelExpression( tree, globals );
			}
		}


		private Flowable travelExpression( Sexp tree, Globals globals )
		{
			// A typed expression is searched through its underlying expression.
			if (tree.typedExpressionp())
			{
				tree = tree.getExpression();
			}
			if(  tree is Compound && tree != Compound.nil )
			{
				// if it is a Coumpound we will travel the sexp.
				Compound aSexp = (Compound) tree;
				// The car is searched completely, including descent. If it produced anything, the
				// cdr is deferred behind those results; otherwise the cdr is searched eagerly. For
				// example, in (a b c) with nothing found under a, the search moves directly to (b
				// c).
				Flowable os = searchBranch(aSexp.getCar(), globals);
				if ( os != KStream.theEmptyStream ) 
				{
					// something was matched.
					if (aSexp.getCdr() == Compound.nil)
						return os;
					else
						return os.Append(new TravelExpressionDelayPromise(aSexp.getCdr(), globals, this));
				}
				else
				{
					aSexp = aSexp.getCdr();
					if (aSexp != Compound.nil)
					{
						return travelExpression(aSexp, globals);
					}
					else
					{
						return KStream.theEmptyStream;
					}
				}
			}
			else
			{
				return KStream.theEmptyStream;
			}
		}
		/// <summary>
		/// Deferred continuation of travelExpression over a subtree; it is evaluated only when the
		/// stream reaches it.
		/// </summary>
		private sealed class TravelExpressionDelayPromise : Promise
		{
			private MatchSchArgsPreorder matcher;
			private Sexp tree;
			private Globals globals;

			 public TravelExpressionDelayPromise(Sexp tree, Globals globals, MatchSchArgsPreorder matcher)
			{
				this.matcher = matcher;
				this.tree = tree;
				this.globals = globals;
			}

			 public override Flowable force()
			{
				return this.matcher.travelExpression(tree, globals);
			}
		}


		/// <summary>
		/// Takes one preorder result of the form (node frame ...), matches the remaining patterns
		/// with MatchSchArgs starting from that frame, and puts the node in front of each of those
		/// results.
		/// </summary>
		private sealed class MatchPreorderFlatmatF1 : InternalFunction
		{
			private MatchSchArgsPreorder matcher;
			private Sexp x;
			private Environment e;
			private SchMatcherFuncList pms;
			private Globals globals;

			 public MatchPreorderFlatmatF1(SchMatcherFuncList pms, Sexp x, Environment e, Globals globals, MatchSchArgsPreorder matcher)
			{
				this.pms = pms;
				this.x = x;
				this.e = e;
				this.globals = globals;
				this.matcher = matcher;
			}

			 public override Flowable apply(Sexp aSexp)
			{
				Compound aCompound = (Compound) aSexp;
				Sexp functor = aCompound.getCar();
				Flowable os = new MatchSchArgs().apply(pms.next,x, (Frame) aCompound.getCdr().getCar(), e, globals);
				os = os.map(new MatchSchStreamMapF1(functor));
				return os;
			}
		}

		/// <summary>
		/// Builds (tree . result). A list result gets tree consed onto its front, and a non-list
		/// result is wrapped, so a frame F found at node n becomes (n F).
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
					return new Compound( tree, new Compound(aSexp, Compound.nil));
				else
					return new Compound( tree, (Compound)aSexp );
			}
		}


	}
	
	
	
}
