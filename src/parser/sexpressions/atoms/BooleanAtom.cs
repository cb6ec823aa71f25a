/*
 * Boolean atom that prints as #t or #f and compares by reference identity.
 */
namespace Zenletia.Kablok.Runtime.parser.sexpressions.atoms
{
    using Zenletia.Kablok.Runtime.evaluator;
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class BooleanAtom : Atom, IObjectReference
    {
        private bool thevalue;

        /// <summary>
        /// Through IObjectReference, .NET serialization replaces a deserialized instance with the
        /// shared Globals.FALSE or Globals.TRUE. This keeps the reference comparisons in equal and
        /// equalp working after a round trip.
        /// </summary>
        public object GetRealObject(StreamingContext sc)
        {
            if (!thevalue)
                return Globals.FALSE;
            return Globals.TRUE;
        }

        public BooleanAtom(bool b)
        {
            this.thevalue = b;
        }

        public override Atom typeOf()
        {
            return Sexp.SS_BOOLEAN;
        }

        public override string ToString()
        {
            return thevalue ? "#t" : "#f";
        }

        public override void printObject(System.IO.TextWriter port)
        {
            port.Write('#');
            port.Write(this.thevalue ? 't' : 'f');
        }

        public virtual bool getValue()
        {
            return this.thevalue;
        }

        public override int GetHashCode()
        {
            return thevalue.GetHashCode();
        }

        /// <summary>
        /// Reference equality: two separate BooleanAtom instances holding the same value are not
        /// equal here.
        /// </summary>
        public override bool equal(Sexp eqto)
        {
            return this == eqto;
        }

        public override bool equalp(Sexp eqto)
        {
            return this == eqto;
        }
    }
}
