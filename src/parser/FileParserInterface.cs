/*
 * Adds the source file name and the start and end LocationInfo positions to the parser contract.
 */
using Zenletia.Kablok.Runtime.utils;

namespace Zenletia.Kablok.Runtime.parser
{
	public interface FileParserInterface : ParserInterface
	{
		string getFileName();
		LocationInfo getStartLocationInfo();
		LocationInfo getEndLocationInfo();
	}
}
