/*
 * A mutable cons cell atom (car, cdr) used as a list value separate from the evaluator's Compound
 * forms. A chain of cells ending in Compound.nil is a proper list, and any other final cdr makes
 * it improper. getExpression, and with it evaluate, convert the chain to a Compound headed by the
 * LIST or LISTT symbol. ToString and printObject render it in bracket syntax, using a quoted
 * '[...] form when every element is quoted. Other methods walk the cdr chain to reverse it,
 * compare it with equal or equalp, expand it, or turn it into a lazily forced KStream.
 */
namespace Zenletia.Kablok.Runtime.parser.sexpressions.atoms
{
    using System;

    using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;

    using evaluator.environments;
    using evaluator;
    using evaluator.streams;
    using evaluator.streams.promises;
    using evaluator.primitives;
    [Serializable]
    public class ListAtom : Atom
    {
        /// <summary>
        /// Public and mutable; setCar and setCdr change the cell in place, so every holder of this
        /// cell or of a list sharing it sees the change.
        /// </summary>
        public Sexp car;
        public Sexp cdr;
        protected ListAtom()
        {
        }
        public ListAtom(Sexp car, Sexp cdr)
        {
            this.car = car;
            this.cdr = cdr;
        }
        /// <summary>
        /// Follows cdr links until nil or a non-cell tail: (1 2) ends at nil and is proper, while
        /// (1 2 . 3) stops at 3 and is not.
        /// </summary>
        public virtual bool isProper()
        {
            Sexp result = this;
            while (result != Compound.nil && result is ListAtom)
            {
                result = ((ListAtom) result).cdr;
            }
            return result == Compound.nil;
        }
        /// <summary>
        /// The cell itself is not evaluated; its LIST or LISTT expression is built and evaluated in
        /// its place.
        /// </summary>
        public override Flowable evaluate(Zenletia.Kablok.Runtime.evaluator.environments.Environment env, Globals globals)
        {
            return this.getExpression().evaluate(env, globals);
        }
        public virtual Sexp getCar()
        {
            return this.car;
        }
        /// <summary>
        /// Chosen when the argument's static type is Sexp, and it returns false without looking at
        /// the argument; structural comparison needs Equals(ListAtom), equal or equalp.
        /// </summary>
        public virtual bool Equals(Sexp other)
        {
            return false;
        }
        public virtual bool Equals(ListAtom other)
        {
            return this.car.Equals(other.car) && this.cdr.Equals(other.cdr);
        }
        public virtual Sexp setCar(Sexp car)
        {
            this.car = car;
            // Returns the new value, not the cell.
            return car;
        }
        public virtual Sexp setCdr(Sexp cdr)
        {
            this.cdr = cdr;
            return cdr;
        }
        public virtual Sexp getCdr()
        {
            return this.cdr;
        }
        public override Atom typeOf()
        {
            return SS_LIST;
        }
        public override bool typedExpressionp()
        {
            return true;
        }
        public override Sexp getExpression()
        {
            // toCons flattens an improper tail into the last element, so the LISTT head is what
            // keeps (1 2 . 3) distinct from (1 2 3).
            Compound res = this.toCons();
            if(this.isProper())
                return new Compound(SymbolTable.LIST, res);
            return new Compound(SymbolTable.LISTT,res);
        }
        #region "toString functions"

        /// <summary>
        /// Wraps a fixed Sexp as a FunctionAtom whose funcall returns that Sexp.
        /// </summary>
        private class toConsWRAFun : FunctionAtom
        {
            Sexp x;
            public toConsWRAFun(Sexp x)
            {
                this.x = x;
            }
            public override Flowable funcall()
            {

                return x;
            }

        }
        /// <summary>
        /// Renders nested quoted content without its quote markers. A (quote x) form prints x, or a
        /// quote mark followed by the nested list; any other cell prints its elements in
        /// parentheses. Elements that are neither QuotedAtom nor ListAtom raise an exception, and
        /// the cdr chain is cast to ListAtom until nil.
        /// </summary>
        protected System.String quotedToStringHelper()
        {
            if (this.car is QuotedAtom && this.cdr is ListAtom && ((ListAtom)this.cdr).cdr == Compound.nil && ((QuotedAtom)this.car).getQuotedSexp().Equals("quote"))
            {
                if (((ListAtom)this.cdr).car is QuotedAtom)
                {
                    return ((QuotedAtom)((ListAtom)this.cdr).car).ToString();
                }
                else if (((ListAtom)this.cdr).car is ListAtom)
                {
                    return "'" + ((ListAtom)((ListAtom)this.cdr).car).quotedToStringHelper();
                }
                throw new Exception("Unexpected thing");
            }
            else
            {

                System.Text.StringBuilder res = new System.Text.StringBuilder("(");
                ListAtom currentList = this;
                bool close = false;
                while (!close)
                {
                    if (currentList.car is QuotedAtom)
                    {
                        res.Append(((QuotedAtom)currentList.car).getQuotedSexp().ToString());
                    }
                    else if (currentList.car is ListAtom)
                    {
                        res.Append(((ListAtom)currentList.car).quotedToStringHelper());
                    }
                    else
                    {
                        throw new Exception("Unexpected element: " + currentList.getCar());
                    }
                    if (currentList.cdr == Compound.nil)
                    {
                        close = true;
                    }
                    else
                    {
                        res.Append(" ");
                        currentList = (ListAtom)currentList.cdr;
                    }
                }
                res.Append(")");
                return res.ToString();
            }
        }
        /// <summary>
        /// True only if every car is a QuotedAtom or a ListAtom that passes this test itself, and
        /// the chain ends in nil; an improper tail makes it false.
        /// </summary>
        public bool checkAllQuoted()
        {
            ListAtom currentList = this;
            bool exit = false;
            bool isQuoted = true;
            while (!exit && isQuoted)
            {
                if (currentList.car is ListAtom)
                {
                    isQuoted = ((ListAtom)currentList.car).checkAllQuoted();
                }
                else if (!(currentList.car is QuotedAtom))
                {
                    isQuoted = false;
                }
                if (isQuoted)
                {
                    if (currentList.cdr is ListAtom)
                    {
                        currentList = (ListAtom)currentList.cdr;
                    }
                    else if (currentList.cdr == Compound.nil)
                    {
                        exit = true;
                    }
                    else
                    {
                        isQuoted = false;
                    }
                }
            }
            return isQuoted;
        }
        public override System.String ToString()
        {
            System.Text.StringBuilder res = new System.Text.StringBuilder();
            ListAtom currentList = this;
            bool close = false;
            // All-quoted lists print as '[...] with the quote markers dropped, so quoted a, quoted
            // b and a nested list of quoted c print as '[a b (c)].
            if (this.checkAllQuoted())
            {
                res.Append("'[");
                while (!close)
                {
                    if (currentList.car is QuotedAtom)
                    {
                        res.Append(((QuotedAtom)currentList.car).getQuotedSexp().ToString());
                    }
                    else if (currentList.car is ListAtom)
                    {
                        res.Append(((ListAtom)currentList.car).quotedToStringHelper());
                    }
                    else
                    {
                        throw new Exception("Unexpected element!: "+currentList.car+" "+currentList.car.GetType());

                    }
                    if (currentList.cdr == Compound.nil)
                    {
                        close = true;
                    }
                    else
                    {
                        res.Append(" ");
                        currentList = (ListAtom)currentList.cdr;
                    }
                }
                res.Append("]");
            }
            else
            {
                // Other lists print each car through its own ToString, for example (1 2) as [list
                // 1 2] and (1 2 . 3) as [list* 1 2 3].
                if (this.isProper())
                {
                    res.Append("[list ");
                }
                else
                {
                    res.Append("[list* ");
                }

                while (!close)
                {


                    res.Append(currentList.car);

                    if (currentList.cdr is ListAtom)
                    {
                        res.Append(" ");
                        currentList = (ListAtom)currentList.cdr;
                    }
                    else if (currentList.cdr == Compound.nil)
                    {
                        close = true;

                    }
                    else
                    {
                        res.Append(" ");
                        res.Append(currentList.cdr.ToString());	// to support improper lists
                        close = true;
                    }
                }
                res.Append("]");
            }
            return res.ToString();
        }

        public override void printObject(System.IO.TextWriter port)
        {
            port.Write(ToString());
        }
        #endregion
        public virtual Sexp reverse()
        {
            // A non-cell tail is treated as one more element, so reversing (1 2 . 3) gives the
            // proper list (3 2 1).
            Sexp orig = this;
            Sexp result = Compound.nil;
            while (orig != Compound.nil)
            {
                if (!(orig is ListAtom))
                {
                    result = new ListAtom(orig, result);
                    orig = Compound.nil;
                }
                else
                {
                    result = new ListAtom(((ListAtom)orig).getCar(), result);
                    orig = ((ListAtom)orig).getCdr();
                }
            }
            return result;
        }
        //converts a pseudo ListAtom to legal Cons structure.
        public virtual Compound toCons()
        {
            // Uses the same walk as reverse but builds Compound cells and restores the order with
            // nreverse, so (1 2 . 3) becomes (1 2 3).
            Compound result = Compound.nil;
            Sexp orig = this;
            while (orig != Compound.nil)
            {
                if (!(orig is ListAtom))
                {
                    result = new Compound(orig, result);
                    orig = Compound.nil;
                }
                else
                {
                    result = new Compound(((ListAtom)orig).getCar(), result);
                    orig = ((ListAtom)orig).getCdr();
                }
            }

            return result.nreverse();
        }

        /// <summary>
        /// Walks both chains in lockstep, comparing cars with equal; a cell set against a non-cell
        /// fails at once. Reaching nil on either side matches only if both are nil, and non-cell
        /// tails are compared with equal. For (1 2) against (1 2 3), the third step finds nil
        /// against a cell and returns false.
        /// </summary>
        public override bool equal(Sexp eqto)
        {
            if (!(eqto is ListAtom))
            {
                return false;
            }

            bool properConditionMatched = true;
            bool equalCondition = true;
            Sexp first = this;
            Sexp second = eqto;

            while (properConditionMatched && equalCondition)
            {
                if ((first is ListAtom && !(second is ListAtom)) ||
                    (!(first is ListAtom) && second is ListAtom))
                {
                    return false;
                }
                if (first is ListAtom)
                {
                    if (first == Compound.nil || second == Compound.nil)
                    {
                        properConditionMatched = false;
                        equalCondition = first == second;
                    }
                    else
                    {
                        equalCondition = ((ListAtom)first).car.equal(((ListAtom)second).car);
                        first = ((ListAtom)first).cdr;
                        second = ((ListAtom)second).cdr;
                    }
                }
                else
                {
                    equalCondition = first.equal(second);
                    properConditionMatched = false;
                }
            }
            return equalCondition;
        }

        /// <summary>
        /// Identical objects match at once, and non-list arguments go to the general typed
        /// comparison. Lists use the same lockstep walk as equal, but compare cars and tails with
        /// equalp.
        /// </summary>
        public override bool equalp(Sexp eqto)
        {
            bool properConditionMatched = true;
            bool equalCondition = true;
            Sexp first = this;
            Sexp second = eqto;

            if (!this.eq(eqto))
            {
                if (!(eqto is ListAtom))
                {
                    equalCondition = GeneralFunctions.compareTypedExpressionsP(this, eqto);
                }
                else
                {
                    while (properConditionMatched && equalCondition)
                    {
                        if ((first is ListAtom && !(second is ListAtom)) ||
                            (!(first is ListAtom) && second is ListAtom))
                        {
                            equalCondition = false;
                        }
                        else if (first is ListAtom)
                        {
                            if (first == Compound.nil || second == Compound.nil)
                            {
                                properConditionMatched = false;
                                equalCondition= first==second;
                            }
                            else
                            {
                                equalCondition = ((ListAtom)first).car.equalp(((ListAtom)second).car);
                                first = ((ListAtom)first).cdr;
                                second = ((ListAtom)second).cdr;
                            }
                        }
                        else
                        {
                            equalCondition = first.equalp(second);
                            properConditionMatched = false;
                        }
                    }
                }
            }
            return equalCondition;
        }

        //NOTE: la implementación actual es incompleta... solo funciona con listas que tengan como ultimo
        //elemento la lista vacia... por ejemplo (cons 1 (cons 1 2)) => "bad argument type compound"
        public virtual Flowable toStream(Globals globals)
        {
            // Reached only when the list has a further tail; a list whose cdr is nil returns its
            // car itself, not a one-element stream.
            if (this.cdr != Compound.nil && this.cdr != Compound.nil)
            {

                // A function in the cdr position produces the rest of the list when called. A nil
                // result ends the stream; otherwise the result is cast to ListAtom and wrapped in
                // a promise that converts it later.
                if (this.cdr is FunctionAtom)
                {
                    FunctionAtom sexp = (FunctionAtom)cdr;

                    Sexp tmp = (Sexp)sexp.funcall();
                    KStream result;
                    if (tmp != Compound.nil)
                    {
                        result = new KStream(this.car, new KonsToStreamFunction((ListAtom)tmp, globals));
                    }
                    else
                    {
                        result = new KStream(this.car, KStream.theEmptyStream);
                    }
                    return result;
                }
                else if (this.cdr is ClosureAtom)
                {
                    ClosureAtom closure = (ClosureAtom)cdr;
                    // A closure tail is applied with no arguments and treated like the function
                    // case.
                    Sexp tmp = (Sexp)closure.apply(Compound.nil, KStream.theEmptyStream, globals);
                    return tmp != Compound.nil ? new KStream(this.car, new KonsToStreamFunction((ListAtom)tmp, globals)) : new KStream(this.car, KStream.theEmptyStream);

                }
                else
                {
                    // A plain cell tail is converted right away by recursion and cast to Forzable
                    // for the stream's rest.
                    return new KStream(this.car, (Forzable)((ListAtom)this.cdr).toStream(globals));
                }

            }
            else
            {
                return this.car;
            }
        }

        /// <summary>
        /// Delays converting the rest of the list until the stream forces it, keeping globals for
        /// that later toStream call.
        /// </summary>
        private class KonsToStreamFunction : Promise
        {
            private ListAtom list;
            private Globals globals;
            public KonsToStreamFunction(ListAtom list, Globals globals)
            {
                this.list = list;
                this.globals = globals;
            }

            public override Flowable force()
            {
                return list.toStream(globals);
            }
        }

        /// <summary>
        /// Collects every car and then appends the final cdr as one more element, so (1 2) gives (1
        /// 2 nil) and (1 2 . 3) gives (1 2 3).
        /// </summary>
        public virtual Compound getExpandedListContent()
        {
            Sexp currentList = this;
            Compound result = Compound.nil;
            bool end = false;
            while (!end)
            {
                if (currentList != Compound.nil)
                {
                    result = new Compound(((ListAtom)currentList).car, result);
                    if (((ListAtom)currentList).cdr is ListAtom)
                    {
                        currentList = ((ListAtom)currentList).cdr;
                    }
                    else
                    {
                        end = true;

                        result = new Compound(((ListAtom)currentList).cdr, result);
                    }
                }
                else
                {
                    end = true;
                    result = new Compound(Compound.nil, result);
                }
            }
            return result.nreverse();
        }
    }
}
