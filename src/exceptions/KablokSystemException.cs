/*
 * System error whose message is the system-error label, then the key, then the key's resource text
 * formatted with the arguments. getContents wraps that message in a string atom, so it can be
 * handed back to Kablok code as a value.
 */
using System;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;

namespace Zenletia.Kablok.Runtime.exceptions
{
    [Serializable()]
    public class KablokSystemException:KablokException
    {
        public KablokSystemException(String key, object[] args):base(key, args)
        {
            this.key = key;
            this.args = args;
        }

        // Answer the contents of the error not the metadata of the exception.
        public override Zenletia.Kablok.Runtime.parser.sexpressions.Sexp getContents()
        {
            return new StringAtom(Message);
        }

        // Answer the message of the exception
        override public String Message
        {
            get
            {
                // For key 2030 with no arguments, the text is the SystemErrorKey resource, then "
                // #2030: ", then the 2030 resource string unchanged.
                if (fileName == null)
                    return MessageStrings.getString("SystemErrorKey") + " #" + key + ": " + System.String.Format(MessageStrings.getString(key), args);
                return MessageStrings.getString("SystemErrorKey") + " #" + key + ": " + System.String.Format(MessageStrings.getString(key), args);
            }
        }
    }
}
