namespace Zenletia.Kablok.Runtime.parser.sexpressions.atoms
{
    using Zenletia.Kablok.Runtime.utils;
    using System;
    using System.IO;
    using static Zenletia.Kablok.Runtime.utils.NumericUtils;

    [Serializable]
    public class CharacterAtom : Atom
    {
        private char thevalue;

        public CharacterAtom(char c)
        {
            this.thevalue = c;
        }

        public override Atom typeOf()
        {
            return Sexp.SS_CHARACTER;
        }

        public virtual char getChar()
        {
            return this.thevalue;
        }

        public override string ToString()
        {
            if (thevalue == ' ')
                return "#\\SPACE";
            if (Char.IsWhiteSpace(thevalue))
            {
                switch (thevalue)
                {
                    case '\n':
                        return "#\\NEWLINE";
                    case '\t':
                        return "#\\TAB";
                    case '\r':
                        // The carriage return is named LINEFEED here, and printObject uses the
                        // same name, so both forms agree.
                        return "#\\LINEFEED";
                    default:
                        return unicodeString();
                }
            }
            else if (thevalue < 256 && thevalue > 31)
                return "#\\" + thevalue;
            else
                return unicodeString();
        }

        private string unicodeString()
        {
            String codeString = toHexstring(thevalue).ToLower();
            switch (codeString.Length)
            {
                case 3:
                    codeString = "0" + codeString;
                    break;
                case 2:
                    codeString = "00" + codeString;
                    break;
                case 1:
                    codeString = "000" + codeString;
                    break;
            }
            return "#\\u" + codeString;
        }

        public override void printObject(TextWriter port)
        {
            port.Write('#');
            port.Write('\\');
            if (thevalue == ' ')
                port.Write("SPACE");
            else if (Char.IsWhiteSpace(thevalue))
            {
                switch (thevalue)
                {
                    case '\n':
                        port.Write("NEWLINE");
                        break;
                    case '\t':
                        port.Write("TAB");
                        break;
                    case '\r':
                        port.Write("LINEFEED");
                        break;
                    default:
                        port.Write('u');
                        port.Write(unicodeString().Substring(3));
                        break;
                }
            }
            else if (thevalue < 256 && thevalue > 31)
            {
                port.Write(thevalue);
            }
            else
            {
                // "#\" was already written, so Substring(2) drops it and keeps "u" with the
                // digits.
                port.Write(unicodeString().Substring(2));
            }
        }

        public override string toUnquotedString()
        {
            return thevalue.ToString();
        }

        public override bool eq(Sexp eqto)
        {
            return this.Equals(eqto);
        }

        public override bool equal(Sexp eqto)
        {
            return eq(eqto);
        }

        public override bool equalp(Sexp eqto)
        {
            bool ret = true;
            // Identical characters match at once. Otherwise two CharacterAtoms match if their
            // lowercase forms agree, so 'A' equalp 'a' is true while equal is false.
            if (!eq(eqto))
            {
                if (eqto is CharacterAtom)
                    ret = (Char.ToLower(thevalue) == Char.ToLower(((CharacterAtom)eqto).thevalue));
                else
                    ret = false;
            }
            return ret;
        }

        public override bool Equals(Object obj)
        {
            return obj is CharacterAtom && ((CharacterAtom)obj).thevalue == this.thevalue;
        }

        public virtual IntegerAtom charInt()
        {
            return new IntegerAtom(this.thevalue);
        }

        /// <summary>
        /// Hashing the lowercase form gives characters that are equalp the same hash and also keeps
        /// the hash consistent with Equals.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return Char.ToLower(thevalue);
        }
    }
}
