using System;
using Zenletia.Kablok.Runtime.utils;

namespace Zenletia.Kablok.Runtime.exceptions
{
	/// <summary> Parser exception for Invalid conditional expression.
	/// 
	/// </summary>
	public class InvalidConditionalExpression:ParserException
	{
		/// <summary>
		/// Key 2040 takes no format arguments. The caller's location and file name are attached
		/// afterwards.
		/// </summary>
		public InvalidConditionalExpression(LocationInfo location, System.String FileInfo):base("2040", NO_PARAM)
		{
			setLocationInfo(location);
			setFileName(FileInfo);
		}
	}
}
