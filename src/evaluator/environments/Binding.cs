/*
 * A symbol paired with a value flow. The pair is itself an s-expression, so environments can
 * store, compare and print it. The equal method tests identity only. The equalp method compares
 * the symbol and the value structurally when the value is a Sexp, and compares the value by
 * reference otherwise. Printing gives (symbol . value), but a stream value is wrapped in a stream
 * tag and list-atom and compound values are shown only as short placeholders.
 */
namespace Zenletia.Kablok.Runtime.evaluator.environments {
    using Zenletia.Kablok.Runtime.evaluator.streams;
    using Zenletia.Kablok.Runtime.exceptions;
    using Zenletia.Kablok.Runtime.parser.sexpressions;
    using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
    using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
    using System;
    using System.IO;
    using System.Text;

    [Serializable]
    public class Binding : Sexp {
        public SymbolAtom symbol;
        public Flowable thevalue;

        public Binding(SymbolAtom s, Flowable thevalue) {
            this.symbol = s;
            this.thevalue = thevalue;
        }

        /// <summary>
        /// Returns the first element of the bound value; for a plain Sexp value, getHead is the
        /// value itself.
        /// </summary>
        public virtual Sexp firstValue() {
            return this.thevalue.getHead();
        }

        public override bool equal(Sexp eqto) {
            return this.eq(eqto);
        }

        public override bool equalp(Sexp eqto) {
            // The flag starts true, so the same object is equal without further checks; any other
            // Binding must match in both symbol and value, and a non-Binding never matches.
            bool flag = true;
            if (!this.eq(eqto)) {
                if (eqto is Binding) {
                    if (this.thevalue is Sexp) {
                        flag = this.symbol.equalp(((Binding) eqto).symbol) && ((Sexp) this.thevalue).equalp((Sexp) ((Binding) eqto).thevalue);
                    } else {
                        // A value that is not a Sexp, such as a stream, counts as equal only when
                        // both bindings refer to the same object.
                        flag = this.symbol.equalp(((Binding) eqto).symbol) && (this.thevalue == ((Binding) eqto).thevalue);
                    }
                } else {
                    flag = false;
                }
            }
            return flag;
        }

        public override void printObject(TextWriter port) {
            port.Write('(');
            this.symbol.printObject(port);
            port.Write(' ');
            port.Write('.');
            port.Write(' ');
            // The checks run in this order, so a value that is a KStream always gets the stream
            // tag with its own printed text inside it.
            if (this.thevalue is KStream) {
                port.Write("<#stream ");
                this.thevalue.printObject(port);
                port.Write('>');
            } else if (this.thevalue is ListAtom) {
                port.Write("<#list>");
            } else if (this.thevalue is Compound) {
                port.Write("<#compound>");
            } else {
                this.thevalue.printObject(port);
            }
            port.Write(')');
        }

        public override Atom typeOf() {
            return Sexp.SS_BINDING;
        }

        public override bool typedExpressionp() {
            return false;
        }

        public override string ToString() {
            StringBuilder builder = new StringBuilder();
            builder.Append("(" + this.symbol + " . ");
            if (this.thevalue is KStream) {
                builder.Append("<#stream " + this.thevalue.ToString() + ">");
            } else if (this.thevalue is ListAtom) {
                builder.Append("<#list>");
            } else if (this.thevalue is Compound) {
                builder.Append("<#compound>");
            } else {
                builder.Append(this.thevalue);
            }
            builder.Append(")");
            return builder.ToString();
        }
    }
}
