/*
 * Error raised with a message supplied by the user, shown after the user-defined-error label both
 * as Message and as the text for an uncaught throw.
 */
using System;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;

namespace Zenletia.Kablok.Runtime.exceptions
{
    public class UserDefinedErrorException:UserThrownKablokException
    {
        private System.String message;
        public UserDefinedErrorException(System.String message)
        {
            this.message = message;
            // Contents is built from Message, so message must be assigned first; type stays
            // Compound.nil from the parameterless base constructor.
            this.contents = new StringAtom(Message);
        }
        override public System.String Message
        {
            get
            {
                return MessageStrings.getString("UserDefinedErrorKey") + ": " + message;
            }

        }
        override public String getNonCatchedMessage()
        {
            return MessageStrings.getString("UserDefinedErrorKey") + ": " + message;
        }
    }
}
