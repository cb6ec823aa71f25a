/*
 * Declares a tokenizer that yields one Token per call and exposes its reader as an untyped object.
 */
namespace Zenletia.Kablok.Runtime.tokenizer
{
	public interface TokenizerInterface
	{
		Token nextToken();

		object getReader();
	}

}
