/*
 * Declares a character reader that tracks line, column and offset and can push a character back.
 */
namespace Zenletia.Kablok.Runtime.io
{
	public interface PositionReaderInterface
	{
		int getLineNumber();
		int getColumnNumber();
		int getOffset();
		int read();
		void unread(int c);

		

	}
}
