/*
 * Error whose key holds free message text rather than a resource key; that text is shown as is and
 * is also returned as the contents.
 */
using System;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;

namespace Zenletia.Kablok.Runtime.exceptions
{
    public class UnknownErrorException:KablokException
    {
        override public Sexp getContents()
        {
            return new StringAtom(key);
        }
        override public System.String Message
        {
            get
            {
                // A location is appended only when a file name was set; formatLocation then shows
                // file(row,column) or the no-location text.
                if (fileName == null)
                    return MessageStrings.getString("ErrorKey") + ": " + key;
                return MessageStrings.getString("ErrorKey") + ": " + key + ' ' + formatLocation();
            }
        }
        public UnknownErrorException(System.String message):base(message)
        {
        }
    }
}
