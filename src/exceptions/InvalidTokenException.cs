/*
 * Parser error 2020 for an unexpected token, given either as an int code or as text; the token's
 * string form is the single format argument.
 */
using System;
using Zenletia.Kablok.Runtime.io;
using Zenletia.Kablok.Runtime.utils;

namespace Zenletia.Kablok.Runtime.exceptions
{
	/// <summary> Parser exception for invalid tokens.</summary>
	public class InvalidTokenException:ParserException
	{
		public InvalidTokenException(int token, LocationInfo location, System.String FileInfo):base("2020", new System.Object[]{token.ToString()})
		{
			setLocationInfo(location);
			setFileName(FileInfo);
		}
		public InvalidTokenException(System.String token, System.Object reader, System.String FileInfo):base("2020", new System.Object[]{token})
		{
			// Location is set only when the reader exposes line, column and offset; any other
			// object leaves location null, so formatLocation reports that no location is known.
			if (reader is PositionReaderInterface)
			{
				PositionReaderInterface r = (PositionReaderInterface)reader;
				setLocationInfo(r.getLineNumber(), r.getColumnNumber(), r.getOffset());
			}
			setFileName(FileInfo);
		}
	}
}
