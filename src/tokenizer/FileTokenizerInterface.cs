/*
 * Adds the source file name and the current LocationInfo to the tokenizer contract.
 */
using Zenletia.Kablok.Runtime.utils;

namespace Zenletia.Kablok.Runtime.tokenizer
{
	public interface FileTokenizerInterface : TokenizerInterface
	{
        string getFileName();
        LocationInfo getLocationInfo();
	}

}
