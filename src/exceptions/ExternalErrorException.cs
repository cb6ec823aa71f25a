/*
 * Evaluator error whose evaluating flag is always true and whose message uses the external-error
 * label in place of the evaluation or compilation one.
 */
using System;
namespace Zenletia.Kablok.Runtime.exceptions
{
    public class ExternalErrorException:EvaluatorException
    {
        public ExternalErrorException(System.String key, object[] args):base(key, args, true)
        {
        }
        override public System.String Message
        {
            get
            {
                return MessageStrings.getString("ExternalErrorKey") + " #" + key + ": " + System.String.Format(MessageStrings.getString(key), args);
            }
        }
    }
}
