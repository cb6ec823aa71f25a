using System;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.parser.sexpressions;

namespace Zenletia.Kablok.Runtime.exceptions
{
	/// <summary> Exceptions thrown when a primitive function breaks</summary>
	public class PrimitiveFunctionException:EvaluatorException
	{
		/// <summary>
		/// Overload for keys whose text takes no format arguments.
		/// </summary>
		public PrimitiveFunctionException(System.String key, bool evaluating):base(key, NO_PARAM, evaluating)
		{
		}
		public PrimitiveFunctionException(System.String key, object[] args, bool evaluating):base(key, args, evaluating)
		{
		}
	}

	// PrimitiveFunctionException specializations for each exception thrown by the primitives

	/// <summary> Exception to notify the lack of a primitive formating token </summary>
	public class InvalidFormatTokenException:PrimitiveFunctionException
	{
		/// <summary>
		/// Key 3150, always evaluating. {0} is the token text and {1} the expression.
		/// </summary>
		public InvalidFormatTokenException(System.String s, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp):base("3150", new System.Object[]{s, exp}, true)
		{
		}
	}

	/// <summary> Exception when the length of a list is invalid</summary>
	public class InvalidNumberParametersException:PrimitiveFunctionException
	{
		/// <summary>
		/// The caller chooses the key, and the expression is the only format argument.
		/// </summary>
		public InvalidNumberParametersException(System.String key, Zenletia.Kablok.Runtime.evaluator.streams.Flowable exp):base(key, new System.Object[]{exp}, true)
		{
		}
	}

	/// <summary> Exception 3005 of a wrong type in a primitive</summary>
	public class InvalidParameterTypeException:PrimitiveFunctionException
	{
		/// <summary>
		/// Key 3005, always evaluating. {0} is the expression and {1} the offending object.
		/// </summary>
		public InvalidParameterTypeException(Flowable exp, Sexp obj):base("3005", new System.Object[]{exp, obj}, true)
		{
		}
	}

	/// <summary> Exception inform about a wrong Param Value in a Primitive</summary>
	public class InvalidParameterValueException:PrimitiveFunctionException
	{
		/// <summary>
		/// The argument order is object then expression, the reverse of
		/// InvalidParameterTypeException.
		/// </summary>
		public InvalidParameterValueException(System.Object obj, Flowable exp):base("3140", new System.Object[]{obj, exp}, true)
		{
		}
	}

	public class IOPortException:PrimitiveFunctionException
	{
		public IOPortException(System.String key, object[]args, bool evaluating):base(key, args, evaluating)
		{
		}
	}

	/// <summary>
	/// Derives from EvaluatorException directly, not from PrimitiveFunctionException, and has its
	/// own prefixes.
	/// </summary>
	public class MatcherException:EvaluatorException
	{
		public MatcherException(System.String key, bool evaluating):base(key, NO_PARAM, evaluating)
		{
		}
		public MatcherException(System.String key, object[]args, bool evaluating):base(key, args, evaluating)
		{
		}
		
		override public System.String Message
		{
			get
			{
				// Matcher prefixes replace the general evaluation and compilation ones.
				System.String s = evaluating?"MatcherEvaluationErrorKey":"MatcherCompilationErrorKey";
				if (fileName == null)
					return MessageStrings.getString(s) + " #" + key + ": " + System.String.Format(MessageStrings.getString(key), args);
				return MessageStrings.getString(s) + " #" + key + ": " + System.String.Format(MessageStrings.getString(key), args);
			}
			
		}
	}

	/// <summary> Exception 3145 for a wrong numeric class of a parameter</summary>
	public class NumericException:PrimitiveFunctionException
	{
		/// <summary>
		/// Key 3145, always evaluating. The message is its only format argument.
		/// </summary>
		public NumericException(System.String message):base("3145", new object[]{message}, true)
		{
		}
	}

	/// <summary> Exception 3430 for calls received when no method was found.
	/// 
	/// </summary>
	public class MethodNotFoundException:ExternalErrorException
	{
		/// <summary>
		/// Goes through ExternalErrorException, so it is evaluating and carries the external error
		/// prefix.
		/// </summary>
		public MethodNotFoundException(object[] args):base("3430", args)
		{
		}
	}
}
