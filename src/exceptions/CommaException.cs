/*
 * Parser error 2000, with no format arguments, that records the caller's source location and file
 * name.
 */
using System;
using Zenletia.Kablok.Runtime.utils;

namespace Zenletia.Kablok.Runtime.exceptions
{
    public class CommaException:ParserException
    {
        public CommaException(LocationInfo location, String FileInfo):base("2000", NO_PARAM)
        {
            setLocationInfo(location);
            setFileName(FileInfo);
        }
    }
}
