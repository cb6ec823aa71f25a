/*
 * Parser error 2030 for a missing parenthesis; it takes no format arguments and records the given
 * location and file name, which ParserException's message puts first.
 */
using System;
using Zenletia.Kablok.Runtime.utils;

namespace Zenletia.Kablok.Runtime.exceptions
{
	/// <summary> Parser exception for a missing parenthesis.
	/// 
	/// </summary>
    [Serializable()]
    public class MissingParenthesisException : ParserException
    {
        public MissingParenthesisException(LocationInfo location, System.String FileInfo)
            : base("2030", NO_PARAM)
        {
            setLocationInfo(location);
            setFileName(FileInfo);
        }
    }
}
