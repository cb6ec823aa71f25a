/*
 * Kvector is a fixed-length vector of s-expressions backed by a plain array. It prints in
 * `#1A(...)` form and compares by identity (`eq`), element-wise `equal` or element-wise `equalp`.
 * To evaluate, it is rewritten into a list headed by `SymbolTable.VECTOR`, and that list is
 * evaluated.
 */
namespace Zenletia.Kablok.Runtime.parser.sexpressions.atoms
{
    using System;

    using evaluator.environments;
    using evaluator;
    using evaluator.streams;
    using evaluator.primitives;
    using compounds;

    [Serializable]
    public class Kvector : Atom
    {

        /// <summary>
        /// Backing store; its length is fixed at construction, and `setElement` replaces slots in
        /// place.
        /// </summary>
        private Sexp[] data;

        /// <summary>
        /// Every slot gets the same `filler` reference, so a length of 3 with filler x gives [x, x,
        /// x], all one shared object.
        /// </summary>
        public Kvector(IntegerAtom Length, Sexp filler)
        {
            this.data = new Sexp[(int)Length.thevalue];
            for (int k = 0; k < Length.thevalue; k++)
                this.data[k] = filler;
        }
        /// <summary>
        /// Keeps the caller's array reference, so later writes through either side are seen by
        /// both.
        /// </summary>
        public Kvector(Sexp[] array)
        {
            this.data = array;
        }
        public override Atom typeOf()
        {
            return SS_VECTOR;
        }
        /// <summary>
        /// Elements are separated by single spaces with none trailing, so an empty vector renders
        /// as `#1A()`.
        /// </summary>
        public override System.String ToString()
        {
            System.Text.StringBuilder res = new System.Text.StringBuilder("#1A(");
            for (int i = 0; i < this.data.Length; i++)
            {
                res.Append(this.data[i].ToString());
                if (i < this.data.Length - 1)
                {
                    res.Append(" ");
                }
            }
            return res.ToString() + ")";
        }
        /// <summary>
        /// Writes the same layout as `ToString`, but each element prints itself through
        /// `printObject` rather than its `ToString` text.
        /// </summary>
        public override void printObject(System.IO.TextWriter port)
        {
            port.Write("#1A(");
            for (int i = 0; i < this.data.Length; i++)
            {
                this.data[i].printObject(port);

                if (i < this.data.Length - 1)
                {
                    port.Write(' ');
                }
            }
            port.Write(')');

        }
        public virtual long getLength()
        {
            return this.data.Length;
        }

        public virtual Sexp getElement(long index)
        {
            // The index is cast to int and indexes the array directly, so an out-of-range index
            // throws `IndexOutOfRangeException`.
            return this.data[(int)index];
        }

        public virtual Sexp setElement(long index, Sexp theObject)
        {
            return this.data[(int)index] = theObject;
        }
        public override bool typedExpressionp()
        {

            return true;
        }
        /// <summary>
        /// `MemberwiseClone` alone would share the backing array, so the array is cloned as well.
        /// The elements themselves stay shared, which makes this a shallow copy.
        /// </summary>
        public virtual Kvector getCopy()
        {
            Kvector copy = (Kvector) this.MemberwiseClone();
            copy.data = (Sexp[]) this.data.Clone();
            return copy;
        }

        /// <summary>
        /// The list is built by consing from the last element backwards, so [a, b] becomes (a b),
        /// and `VECTOR` is then pushed on the front to give (VECTOR a b).
        /// </summary>
        public override Sexp getExpression()
        {
            int i;
            Compound res = Compound.nil;
            for (i = this.data.Length - 1; i >= 0; i--) {
                res = new Compound(this.data[i], res);
            }
            res = new Compound(SymbolTable.VECTOR, res);
            return res;
        }
        public override Flowable evaluate(Zenletia.Kablok.Runtime.evaluator.environments.Environment env, Globals globals)
        {
            return this.getExpression().evaluate(env, globals);
        }
        public override bool eq(Sexp eqto)
        {
            return this == eqto;
        }

        /// <summary>
        /// True only for another Kvector of equal length whose elements are pairwise `equal`,
        /// stopping at the first mismatch.
        /// </summary>
        public override bool equal(Sexp eqto)
        {
            if (eqto is Kvector)
            {
                if (this.data.Length == ((Kvector) eqto).data.Length)
                {
                    for (int i = 0; i < this.data.Length; i++)
                    {
                        if (!this.data[i].equal(((Kvector) eqto).data[i]))
                        {
                            return false;
                        }
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Identity short-circuits to true. Another Kvector is compared element-wise with `equalp`,
        /// and any other kind of value is passed to `compareTypedExpressionsP`.
        /// </summary>
        public override bool equalp(Sexp eqto)
        {
            bool b = true;
            if (!this.eq(eqto))
            {
                if (eqto is Kvector)
                {
                    if (this.data.Length == ((Kvector) eqto).data.Length)
                    {
                        for (int i = 0; i < this.data.Length && (b != false); i++)
                        {
                            if (!this.data[i].equalp(((Kvector) eqto).data[i]))
                            {
                                b = false;
                            }
                        }
                    }
                    else
                    {
                        b = false;
                    }
                }
                else
                {
                    b = GeneralFunctions.compareTypedExpressionsP(this, eqto);
                }
            }
            return b;
        }
        /// <summary>
        /// Returns the live backing array, not a copy, so writes into it change this vector.
        /// </summary>
        public virtual Sexp[] getSexpArray()
        {
            return this.data;
        }
    }
}
