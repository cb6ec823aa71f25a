/*
 * Turns a token stream into S-expression trees, one top-level datum per parse() call. parse()
 * pushes atoms and open-bracket markers onto a KStack. When a close token arrives, it folds
 * everything above the matching marker into a Compound, and it stops once the stack holds one
 * finished value. A QUOTE or BACKQUOTE token hands control to processBackQuote, which builds code
 * that rebuilds the datum when evaluated: atoms become QuotedAtom values and lists become (list
 * ...) forms. Inside that code, COMMA inserts an unquoted nested parse and CLOBBER_COMMA rewrites
 * the list into LISTT, APPEND or CONS forms. Reader conditionals are checked against
 * globals.FEATURES, and every path shares the tokenizer st and the startLocationInfo object, which
 * nested parse calls overwrite.
 */
using Zenletia.Kablok.Runtime.containers;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.tokenizer;
using Zenletia.Kablok.Runtime.utils;
using System; 
using System.Collections; 
using System.IO; 

namespace Zenletia.Kablok.Runtime.parser
{
    public class KParser : FileParserInterface, ParserInterface
    {
        /// <summary>
        /// Read by searchFeature (FEATURES) and passed to quoteCompound in quoteSymbol; setGlobals
        /// swaps it without touching the tokenizer.
        /// </summary>
        protected Globals globals;
        /// <summary>
        /// Token source shared by every method, including nested parse calls; with the Globals-only
        /// constructor it stays null until parse(String) installs one.
        /// </summary>
        protected FileTokenizerInterface st = null;
        /// <summary>
        /// A single instance mutated in place by every parse call, so a caller holding the object
        /// from getStartLocationInfo sees it change on the next parse.
        /// </summary>
        protected LocationInfo startLocationInfo = new LocationInfo();

        public KParser(Globals globals)
        {
            this.globals = globals;
        }

        public virtual void setGlobals(Globals globals) 
        {
            this.globals = globals;
        }

        public KParser(FileTokenizerInterface tokenizer, Globals globals) : this(globals) 
        {
            st = tokenizer;
        }

        public KParser(TextReader input, Globals globals) : this(globals)
        {
            st = new KTokenizer(input);
        }

        /// <summary>
        /// Reads one datum after a quote or backquote token and pushes an expression that rebuilds
        /// it. Comments before it are skipped, and end of input throws. For an atom the do-loop
        /// runs once. After an open token, areQExpresions keeps it reading until listDepth falls
        /// back to zero, so the closing token is the last one consumed. backquote is passed down so
        /// that comma tokens are accepted only under a backquote.
        /// </summary>
        protected virtual void processBackQuote(KStack stack, bool backquote)
        {
            bool areQExpresions = false;
            int listDepth = 0;
            bool appendWasUsed = false;

            Token token = st.nextToken();
			while (token.tag == Token.LINE_COMMENT || token.tag == Token.BLOCK_COMMENT)
				token = st.nextToken();
			if (token.tag == Token.NONE)
				throw new UnexpectedEOFException(st.getReader(), st.getFileName());
			do
			{
				switch (token.tag)
				{
				case Token.NUMBER:
					quoteNumber(stack, token);
					break;
				case Token.FPNUMBER:
					quoteFPNUMBER(stack, token);
					break;
				case Token.RNUMBER:
					quoteRNUMBER(stack, token);
					break;
				case Token.COMPLEX_CONSTRUCTOR:
					quoteComplexConstructor(stack);
					break;
				case Token.STRING:
					quoteString(stack, token);
					break;
				case Token.COMMA:
					processComma(stack, backquote);
					break;
				case Token.AT_SYMBOL:
					stack.Push(quoteSexp(SymbolTable.AT));
					break;
				case Token.TERMINAL:
					quoteTerminalExpresion(stack, backquote);
					break; 
				case Token.TRUE_CONSTANT:
					quoteBooleanConstant(stack, true);
					break;
				case Token.FALSE_CONSTANT:
					quoteBooleanConstant(stack, false);
					break;
				case Token.LEFT_PARENTHESIS:
				case Token.LEFT_BRACKET:
					listDepth = processLeftParenthesis(stack, listDepth);
					areQExpresions = true;
					break;
				case Token.RIGHT_PARENTHESIS:
				case Token.RIGHT_BRACKET:
					listDepth = processRightParenthesis(stack, listDepth);
					if (listDepth == 0) {
						areQExpresions = false;
					}
					break;
				case Token.SYMBOL:
					if (token.thevalue.Equals("nil"))
						stack.Push(quoteSexp(Compound.nil));
					else
						quoteSymbol(stack, token);
					break;
				case Token.QUOTE:
					quoteQuote(stack, false);
					break;
				case Token.BACKQUOTE: 
					quoteQuote(stack, true);
					break;
				case Token.CLOBBER_COMMA:
					// processClobberComma already reads one token past the spliced expression.
					// When the depth it returns is anything other than listDepth - 1,
					// appendWasUsed makes the next pass skip reading a token.
					int n = processClobberComma(stack, listDepth, backquote);
					if (n != listDepth - 1) {
						appendWasUsed = true;
					}
					else {
						appendWasUsed = false;
					}
					listDepth = n;
					if (listDepth == 0) {
						areQExpresions = false;
					}
					break;
				case Token.VECTOR_CONSTRUCTOR:
					listDepth = quoteVectorConstructor(stack, listDepth, backquote);
					areQExpresions = true;
					break;
				case Token.CHARACTER:
					quoteCharacter(stack, token);
					break;
				case Token.CONDITIONAL_PLUS:
				case Token.CONDITIONAL_MINUS:
					bool isPlus = token.tag == Token.CONDITIONAL_PLUS;
					// The feature is read with a nested parse; non-nil lists go to
					// evaluateFeatureExpression and atoms go to searchFeature.
					Sexp feature = parse();
					bool yesorno = feature is Compound && feature != Compound.nil ? evaluateFeatureExpression((Compound) feature) : searchFeature(feature);
					// On a mismatch the next datum is read into a throwaway stack and dropped; on
					// a match nothing happens here, and the next datum is handled by the following
					// pass.
					if (yesorno != isPlus)
						processBackQuote(new KStack(), backquote);
					break;

				}

				// Outside a list no token is read ahead, so a quoted atom leaves the tokenizer
				// right after it.
				if (areQExpresions) {
					if (!appendWasUsed) {
						token = st.nextToken();
					} else {
						appendWasUsed = false;
					}
				}

			} while (areQExpresions && token.tag != Token.NONE);
        }

        /// <summary>
        /// Recurses for the nested datum, then wraps it as (list 'QUOTE datum). Both quote kinds
        /// get QUOTE as the head; only the backquote flag passed down differs.
        /// </summary>
        protected virtual void quoteQuote(KStack stack, bool backquote) {
			processBackQuote(stack, backquote);
			Sexp e1 = (Sexp) stack.Pop();
			e1 = new Compound(SymbolTable.LIST, new Compound(quoteSexp(SymbolTable.QUOTE),
				new Compound(e1, Compound.nil)));

			stack.Push(e1);
		}

        /// <summary>
        /// Pushes the marker and then LIST, so the later close finds (list ...) above the marker;
        /// after one open token the stack ends [LEFT_PARENTHESIS, LIST] and depth goes from 0 to 1.
        /// </summary>
        protected virtual int processLeftParenthesis(KStack stack, int depth) 
        {
			stack.Push(SymbolTable.LEFT_PARENTHESIS);
			if (depth < System.Int32.MaxValue)
				depth++;
			else 
				throw new Exception("Internal error, `depth` reached its maximun value");
			stack.Push(SymbolTable.LIST);
			return depth;
		}

        protected virtual int processRightParenthesis(KStack stack, int depth)
        {
			Compound l = Compound.nil;
			object p = stack.Peek();
			// LIST directly on top means nothing was pushed since the open token, so the empty
			// list becomes a quoted nil.
			if (p == SymbolTable.LIST) {
				stack.Pop();
				stack.Pop();
				if (depth > System.Int32.MinValue)
					depth--;
				else 
					throw new Exception("Internal Error, `depth` reached its minimal value");
				stack.Push(new QuotedAtom(Compound.nil));
			} else {
				// Conses items from the top down to the marker, keeping source order. A
				// QLEFT_PARENTHESIS left by processClobberComma closes everything gathered above
				// it into one nested element. Trace for [LEFT_PARENTHESIS, LISTT, 'a, QLEFT,
				// APPEND, b, QLEFT, LIST, 'c]: the result is (LISTT 'a (APPEND b (LIST 'c))).
				while (stack.Peek() != SymbolTable.LEFT_PARENTHESIS && stack.Peek() != SymbolTable.LEFT_BRACKET) {
					Sexp e = (Sexp)stack.Pop(); 
					if (e == SymbolTable.QLEFT_PARENTHESIS) {
						l = new Compound(closeList(l), Compound.nil);
					} else {
						l = new Compound(e, l);
					}
				}
				stack.Pop();
				stack.Push(closeList(l));
				depth--;
			}
			return depth;
		}

		/// <summary> A (list* X) with one argument, as ,@ leaves it, is X alone </summary>
		private static Sexp closeList(Compound l)
		{
			if (l.getCar() == SymbolTable.LISTT && l.getCdr() != Compound.nil && l.getCdr().getCdr() == Compound.nil)
				return l.getCdr().getCar();
			return l;
		}

        /// <summary>
        /// Handles a splice token inside a backquoted list. It pops down to the nearest LIST, QUOTE
        /// or BACKQUOTE, turns a found LIST into LISTT and restores the popped items. It then
        /// parses the spliced expression and reads one more token. If that token is not a close
        /// token, the items that follow are gathered under QLEFT_PARENTHESIS markers; otherwise e2
        /// becomes the last argument of the list.
        /// </summary>
        protected virtual int processClobberComma(KStack stack, int depth, bool backquote) 
        {
			if (!backquote)
				throw new CommaException(getStartLocationInfo(), getFileName());

			// Extract the previous values;
			Stack tempStack = new Stack();
			Sexp e1 = null;
			if (!stack.empty())
				e1 = (Sexp)stack.Pop();
			// Stops at the first list head or quote marker; failing that, e1 ends as the bottom
			// item, or as null when the stack was empty.
			while (e1 != SymbolTable.LIST && e1 != SymbolTable.QUOTE && e1 != SymbolTable.BACKQUOTE && !stack.empty()) {
				tempStack.Push(e1);
				e1 = (Sexp)stack.Pop();
			} // /while(...)

			if (e1 == SymbolTable.LIST) 
				stack.Push(SymbolTable.LISTT);

			while (tempStack.Count > 0)
				stack.Push(tempStack.Pop());

			Sexp e2 = parse();
			Token t = st.nextToken();

			if (t.tag != Token.RIGHT_PARENTHESIS && t.tag != Token.RIGHT_BRACKET) {
				// Without a list head below, the splice becomes a single (APPEND e2) form pushed
				// as-is.
				if (e1 != SymbolTable.QUOTE && e1 != SymbolTable.BACKQUOTE && e1 != null) {
					stack.Push(SymbolTable.QLEFT_PARENTHESIS);
					stack.Push(SymbolTable.APPEND);
					stack.Push(e2);
					stack.Push(SymbolTable.QLEFT_PARENTHESIS);
					stack.Push(SymbolTable.LIST);
				}
				else {
					Compound l = new Compound(SymbolTable.APPEND, new Compound(e2, Compound.nil));
					stack.Push(l);
				}
			}
			else {
				// When the splice is the only element, LISTT and the item under it are dropped,
				// and depth falls by one if that item is an open marker; e2 then stands for the
				// whole list.
				if (stack.Peek() == SymbolTable.LISTT) {
					stack.Pop();
					object n = stack.Pop();
					if (n == SymbolTable.LEFT_PARENTHESIS || n == SymbolTable.LEFT_BRACKET) {
						if (depth > System.Int32.MinValue)
							depth--;
						else 
							throw new Exception("Internal error, `depth` reached its minimum value");
					}
				}
				else {
					// Otherwise the last element is lifted off. If LISTT sits right under it,
					// meaning exactly one element precedes the splice, the head becomes CONS:
					// [LISTT, 'a] turns into [CONS, 'a, e2].
					object n = stack.Pop();
					if (stack.Peek() == SymbolTable.LISTT) {
						stack.Pop();
						stack.Push(SymbolTable.CONS);
					}
					stack.Push(n);
				}
				stack.Push(e2);
			}
			return depth;
		}

        /// <summary>
        /// Used for numbers, strings, booleans, AT, nil and the QUOTE head; other helpers construct
        /// QuotedAtom directly, so overriding this does not affect them.
        /// </summary>
        protected virtual Sexp quoteSexp(Sexp exp)
        {
            return new QuotedAtom(exp);
        }

        /// <summary>
        /// A dotted name expands to a THE form, which is handed to QuoteFunctions.quoteCompound
        /// with globals; a plain name is wrapped in a QuotedAtom.
        /// </summary>
        protected virtual void quoteSymbol(KStack stack, Token token) 
        {
			Sexp e = expandKablokDotSymbols(token.thevalue);
			if (e is Compound && e != Compound.nil){
				ListAtom l = (ListAtom)Zenletia.Kablok.Runtime.evaluator.primitives.QuoteFunctions.quoteCompound((Compound)e, globals);
				stack.Push(l);
				return;
			}

			QuotedAtom q = new QuotedAtom(e);
			stack.Push(q);
		}

        protected virtual void quoteFPNUMBER(KStack stack, Token token)
        {
            Sexp e = quoteSexp(new FloatAtom(token.fpvalue));
            stack.Push(e);
        }

        protected virtual void quoteRNUMBER(KStack stack, Token token)
        {
            // A ratio whose denom() reports 1 is pushed as an IntegerAtom of num(), the same rule
            // parse() applies.
            RationalAtom r = new RationalAtom(token.nvalue, token.nvalue2);
            stack.Push(quoteSexp(r.denom() == 1 ? new IntegerAtom(r.num()) : r));
        }

        protected virtual void quoteBooleanConstant(KStack stack, bool thevalue)
        {
            Sexp e;
            if (thevalue)
                e = quoteSexp(Globals.TRUE);
            else
                e = quoteSexp(Globals.FALSE);
            stack.Push(e);
        }

        protected virtual void quoteString(KStack stack, Token token)
        {
            Sexp e = quoteSexp(new StringAtom(token.thevalue));
            stack.Push(e);
        }

        protected virtual void quoteNumber(KStack stack, Token token)
        {
            Sexp e = quoteSexp(new IntegerAtom(token.nvalue));
            stack.Push(e);
        }

        /// <summary>
        /// Quotes the next datum and builds (list 'TERMINAL datum), the counterpart of the unquoted
        /// (TERMINAL datum) that parse() builds.
        /// </summary>
        protected virtual void quoteTerminalExpresion(KStack stack, bool backquote) 
        {
			processBackQuote(stack, backquote);
			Compound list = new Compound(
				SymbolTable.LIST,
				new Compound(
						new QuotedAtom(SymbolTable.TERMINAL),
						new Compound((Sexp)stack.Pop(), Compound.nil)));
			stack.Push(list);
		}

        /// <summary>
        /// The operand is parsed normally and pushed without quoting, so it is left for evaluation
        /// inside the surrounding (list ...) form; a null from parse means the input ended.
        /// </summary>
        protected virtual void processComma(KStack stack, bool backquote) 
        {
			if (!backquote)
				throw new CommaException(getStartLocationInfo(), getFileName());

			Sexp e = parse();
			if (e == null)
				throw new UnexpectedEOFException(st.getReader(), st.getFileName());
			stack.Push(e);
		}

        protected virtual int quoteVectorConstructor(KStack stack, int depth, bool backquote) 
        {
			/* A vector constructor is #(...)
			 * We can make this (list 'vector ... )
			 * and then process just like an ordinary list. To do this, we
			 * add a 'vector to the stack*/
			stack.Push(SymbolTable.LEFT_PARENTHESIS);
			stack.Push(SymbolTable.LIST);
			stack.Push(new QuotedAtom(SymbolTable.VECTOR));

			// The next token is consumed without checking its tag; the open marker is already on
			// the stack, so only the matching close token ends this list.
			st.nextToken();
			if (depth < System.Int32.MaxValue)
				depth++;
			else
				throw new Exception("Internal error, `depth` reached its maximum value");
			return depth;
		}

        /// <summary>
        /// processComplex leaves (MAKE_RECTANGULAR ...) on the stack, and the whole form is then
        /// wrapped in one QuotedAtom, so its arguments are not quoted one by one.
        /// </summary>
        protected virtual void quoteComplexConstructor(KStack stack) 
        {
			processComplex(stack);
			stack.Push(new QuotedAtom((Sexp)stack.Pop()));
		}

        protected virtual void quoteCharacter(KStack stack, Token token) 
        {
			// Only the first character of the token text is kept.
			QuotedAtom qa = new QuotedAtom(new CharacterAtom(token.thevalue[0]));
			stack.Push(qa);
		}

        /// <summary>
        /// Splits on '.'. For "a.b.c", the first pass takes a and leaves "b.c" with result (a); the
        /// second takes b and leaves "c" with result (b a); the final result is (THE c b a).
        /// Prefixes come out in reverse order. A name with no dot, or one starting with a dot
        /// (offset 0), comes back as a single symbol.
        /// </summary>
        protected virtual Sexp expandKablokDotSymbols(string name)
        {
			int offset;
			offset = name.IndexOf('.');
			Compound result = Compound.nil;
			if (offset > 0)
			{
				while (offset > 0)
				{
					SymbolAtom subname = SymbolTable.getSymbol(name.Substring(0,offset));
					name = name.Substring(offset + 1);
					result = new Compound(subname, result);
					offset = name.IndexOf('.');
				}
				result = new Compound(SymbolTable.THE,
					new Compound(SymbolTable.getSymbol(name),
					result));                    
			}else
				return SymbolTable.getSymbol(name);

			return result;
		}

        /// <summary>
        /// The following datum must be a list, and its elements become the arguments: (1 2) gives
        /// (MAKE_RECTANGULAR 1 2). Anything else throws SyntaxException.
        /// </summary>
        protected virtual void processComplex(KStack pstack) 
        {
			Sexp e = parse();
			if (e == null)
				throw new UnexpectedEOFException(st.getReader(), st.getFileName());
			if (e is Compound) {
				pstack.Push(new Compound(SymbolTable.MAKE_RECTANGULAR, (Compound)e));
				return;
			} else {
				throw new SyntaxException(getStartLocationInfo(), st.getFileName());
			}
		}

        /// <summary>
        /// Same shape as processComplex with VECTOR as the head: (1 2) gives (VECTOR 1 2).
        /// </summary>
        protected virtual void processVector(KStack pstack)
        {
			Sexp e1 = parse();
			if (e1 == null)
				throw new UnexpectedEOFException(st.getReader(), st.getFileName());
			
			if(e1 is Compound)
			{
				Compound l = (Compound) e1;
				pstack.Push(new Compound(SymbolTable.VECTOR, l));
				return;
			}

			throw new SyntaxException(getStartLocationInfo(), st.getFileName());
		}

        /// <summary>
        /// Reads two data with nested parse calls: the feature expression, then the guarded
        /// expression. The guarded one is always consumed but pushed only when the feature result
        /// matches isPlus. When nothing is pushed, parse() keeps reading, so the next datum takes
        /// its place.
        /// </summary>
        protected virtual void processConditional(KStack stack, bool isPlus)
        {
			Sexp condition = parse();
			if (condition == null)
				throw new UnexpectedEOFException(st.getReader(), st.getFileName());

			Sexp expcondition = parse();
			if (expcondition == null)
				throw new UnexpectedEOFException(st.getReader(), st.getFileName());
			bool yesorno;
			if (condition is Compound && condition != Compound.nil) {
				yesorno = evaluateFeatureExpression((Compound) condition);
			}else {
				yesorno = searchFeature(condition);
			}
			if (isPlus)
			{
				if (yesorno)
				{
					stack.Push(expcondition);
					return;
				}
			}
			else
			{
				if (!yesorno) {
					stack.Push(expcondition);
				}
			}
		}

        /// <summary>
        /// Compares by reference, so a feature counts only when it is the same object as a FEATURES
        /// entry; the whole list is walked even after a hit.
        /// </summary>
        protected virtual bool searchFeature(Sexp feature) 
        {
			// Search feature in FEATURES list
			Compound fe = globals.FEATURES;
			bool its = false;
			while (fe != Compound.nil) {
				if (fe.getCar() == feature) {
					its = true;
				}
				fe = fe.getCdr();
			}
	

			return its;
		}

        /// <summary>
        /// Dispatches on the head's ToString() text. Nested non-nil lists recurse, while other
        /// items, nil included, go to searchFeature; any other head throws
        /// InvalidConditionalExpression.
        /// </summary>
        protected virtual bool evaluateFeatureExpression(Compound ccondition) 
        {
			
			Compound e1 = ccondition;
			if (e1.getCar().ToString().Equals("and")) {
				e1 = e1.getCdr();
				// Stops at the first false item; an empty (and) yields true.
				while (e1 != Compound.nil) {
					if (e1.getCar() is Compound && e1.getCar() != Compound.nil) {
						if (!evaluateFeatureExpression((Compound) e1.getCar()))
							return false;
					} else {
						if (!searchFeature(e1.getCar()))
							return false;
					}

					e1 = e1.getCdr();
				}	
				
				return true;
				
			}else if(e1.getCar().ToString().Equals("or")) {
				bool its = false;
				e1 = e1.getCdr();
				while (e1 != Compound.nil) {
					if (e1.getCar() is Compound && e1.getCar() != Compound.nil) {
						// Because of ||, later items are not evaluated once its is true; an empty
						// (or) yields false.
						its = its || evaluateFeatureExpression((Compound) e1.getCar());
					} else {
						its = its || searchFeature(e1.getCar());
					}

					e1 = e1.getCdr();
				}
				return its;
				
			}else if(e1.getCar().ToString().Equals("not")) {
				// Only the first argument is used; any others are ignored.
				Sexp arg = e1.getCdr().getCar();
				if (arg is Compound && arg != Compound.nil) {
					return !evaluateFeatureExpression((Compound) arg);
				} else {
					return !searchFeature(arg);
				}	
			}
			throw new InvalidConditionalExpression(getStartLocationInfo(), st.getFileName());
		}

        /// <summary>
        /// Reads the tokenizer's current location, so it reflects how far the last parse consumed
        /// input.
        /// </summary>
        public LocationInfo getEndLocationInfo()
        {
            return st.getLocationInfo();
        }

        public LocationInfo getStartLocationInfo()
        {
            return this.startLocationInfo;
        }

        /// <summary>
        /// Reads exactly one datum and returns null when input ends before one starts. Every nested
        /// parse call made by helpers uses its own stack but the same tokenizer.
        /// </summary>
        public virtual Sexp parse() 
        {
			try {
				KStack stack = new KStack();
				// Copied field by field into the shared instance before the first token and again
				// after every comment, so the start skips leading comments.
				startLocationInfo.column = st.getLocationInfo().column;
				startLocationInfo.row = st.getLocationInfo().row;
				startLocationInfo.offset = st.getLocationInfo().offset;

				Token t = st.nextToken();

				while (t.tag != Token.NONE) {
					if (t.tag == Token.LINE_COMMENT || t.tag == Token.BLOCK_COMMENT) {
						startLocationInfo.column = st.getLocationInfo().column;
						startLocationInfo.row = st.getLocationInfo().row;
						startLocationInfo.offset = st.getLocationInfo().offset;
					} else {
						switch (t.tag) {
							case Token.SYMBOL:
								// Dotted names push their THE form unquoted; the symbol NIL
								// becomes the empty list Compound.nil.
								Sexp e = expandKablokDotSymbols(t.thevalue);
								if (e is SymbolAtom) {
									if (e == SymbolTable.NIL)
										stack.Push(Compound.nil);
									else
										stack.Push((SymbolAtom)e);
								} else {
									stack.Push(e);
								}
								break;
							case Token.RNUMBER: {
									RationalAtom r = new RationalAtom(t.nvalue, t.nvalue2);
									if (r.denom() == 1)
										stack.Push(new IntegerAtom(r.num()));
									else
										stack.Push(r);
									break;
								}
							case Token.FPNUMBER:
								stack.Push(new FloatAtom(t.fpvalue));
								break;
							case Token.NUMBER:
								stack.Push(new IntegerAtom(t.nvalue));
								break;
							case Token.STRING:
								stack.Push(new StringAtom(t.thevalue));
								break;
							case Token.CHARACTER:
								stack.Push(new CharacterAtom(t.thevalue[0]));
								break;
							case Token.AT_SYMBOL:
								stack.Push(SymbolTable.AT);
								break;
							case Token.QUOTE:
								processBackQuote(stack, false);
								break;
							case Token.BACKQUOTE:
								processBackQuote(stack, true);
								break;
							case Token.TERMINAL:
								// The nested parse overwrites startLocationInfo, so later errors
								// here report the inner datum's start.
								Sexp se = parse();
								if (se == null)
									throw new UnexpectedEOFException(st.getReader(), st.getFileName());

								stack.Push(new Compound(SymbolTable.TERMINAL, new Compound(se, Compound.nil)));
								break;
							case Token.COMMA:
								throw new CommaException(getStartLocationInfo(), getFileName());
							case Token.CLOBBER_COMMA:
								throw new CommaException(getStartLocationInfo(), getFileName());
							case Token.TRUE_CONSTANT:
								stack.Push(Globals.TRUE);
								break;
							case Token.FALSE_CONSTANT:
								stack.Push(Globals.FALSE);
								break;
							// The open token pushes only a marker; elements pile on top until the
							// matching close token.
							case Token.LEFT_PARENTHESIS:
								stack.Push(SymbolTable.LEFT_PARENTHESIS);
								break;
							case Token.RIGHT_PARENTHESIS:
								Compound l = Compound.nil;
								Sexp s;
								// Conses from the top, so the list keeps source order. A bracket
								// marker met on the way means mismatched delimiters: "[a)" pops a,
								// then hits LEFT_BRACKET and throws.
								while (stack.Peek() != SymbolTable.LEFT_PARENTHESIS) {
									s = (Sexp)stack.Pop();
									if (s == SymbolTable.LEFT_BRACKET) {
										throw new MissingParenthesisException(getStartLocationInfo(), getFileName());
									}
									l = new Compound(s, l);
								}
								stack.Pop();
								stack.Push(l);
								break;
							case Token.LEFT_BRACKET:
								stack.Push(SymbolTable.LEFT_BRACKET);
								break;
							case Token.RIGHT_BRACKET:
								Compound l2 = Compound.nil;
								Sexp s2;

								while (stack.Peek() != SymbolTable.LEFT_BRACKET) {
									s2 = (Sexp)stack.Pop();
									if (s2 == SymbolTable.LEFT_PARENTHESIS) {
										throw new MissingParenthesisException(getStartLocationInfo(), getFileName());
									}
									l2 = new Compound(s2, l2);
								}
								stack.Pop();
								stack.Push(l2);
								break;
							case Token.FUNCTION:
								throw new SyntaxException(getStartLocationInfo(), st.getFileName());
							case Token.CONDITIONAL_PLUS:
								processConditional(stack, true);
								break;
							case Token.CONDITIONAL_MINUS:
								processConditional(stack, false);
								break;
							case Token.VECTOR_CONSTRUCTOR:
								processVector(stack);
								break;
							case Token.COMPLEX_CONSTRUCTOR:
								processComplex(stack);
								break;
							default:
								throw new InvalidTokenException(t.tag, getStartLocationInfo(), getFileName());
						}
						// One finished item with no open marker ends the datum, leaving the
						// following token unread.
						if (stack.size() == 1 && stack.Peek() != SymbolTable.LEFT_PARENTHESIS && stack.Peek() != SymbolTable.LEFT_BRACKET) {
							break;
						}
					}
					t = st.nextToken();

				} // /while(...)

				// Null signals end of input to callers such as processComma, processComplex and
				// processVector.
				if (stack.empty())
					return null;

				Sexp ss = (Sexp)stack.Pop();
				// "(" at end of input leaves only the marker and throws here; "(a" leaves
				// [LEFT_PARENTHESIS, a], pops a, and reaches the SyntaxException below.
				if (ss == SymbolTable.LEFT_PARENTHESIS || ss == SymbolTable.LEFT_BRACKET) {
					throw new MissingParenthesisException(getStartLocationInfo(), getFileName());
				}

				if (stack.empty())
					return ss;
				else
					throw new SyntaxException(getStartLocationInfo(), st.getFileName());

			} catch (EmptyStackException) {
				// Stack underflow reported as EmptyStackException, such as a close token with
				// nothing open, is turned into a missing-parenthesis error.
				throw new MissingParenthesisException(getStartLocationInfo(), getFileName());
			} catch (KablokException e) {
				throw e;
			} catch {
				throw;
			}

		}

        public virtual Sexp parse(String s) 
        {
			// Replaces the tokenizer for good, so later parse() calls keep reading from this
			// string.
			this.st = new KTokenizer(new StringReader(s));
			return parse();
		}

        /// <summary>
        /// Follows whichever tokenizer is current, including one installed by parse(String).
        /// </summary>
        public virtual String getFileName()
        {
            return this.st.getFileName();
        }
    }
}
