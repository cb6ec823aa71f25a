/*
 * Abstract base for evaluation and compilation errors: the key and arguments are formatted through
 * the MessageStrings resources, and the evaluating flag chooses the label placed in front.
 */
using System;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;

namespace Zenletia.Kablok.Runtime.exceptions
{
    public abstract class EvaluatorException:KablokSystemException
    {
        protected bool evaluating;
        public EvaluatorException(String key, object[] args, bool evaluating):base("key", args)
        {
            // The body sets key and args itself, so the fields hold this constructor's arguments
            // whatever the base call stored.
            this.key = key;
            this.args = args;
            this.evaluating = evaluating;
        }

        // Answer the contents of the error not the metadata of the exception.
        public override Sexp getContents()
        {
            return new StringAtom(Message);
        }

        // Answer the message of the exception
        override public String Message
        {
            get
            {
                // For key 3005 with evaluating true, the text is the EvaluationErrorKey resource,
                // then " #3005: ", then resource 3005 formatted with args.
                String s = evaluating ? "EvaluationErrorKey" : "CompilationErrorKey";
                return MessageStrings.getString(s) + " #" + key + ": " + System.String.Format(MessageStrings.getString(key), args);
            }
        }
    }
}
