namespace Zenletia.Kablok.Runtime.io
{
	/// <summary> A tailored PushbackReader with source tracking for reporting errors and information
	/// about the exact position </summary>
	public class PushbackPositionReader
	{
		

        /// <summary> Gets the column number.</summary>
        /// <returns>A int expression.</returns>
		virtual public int getColumnNumber()
		{
			// A newline resets the column to 0, so after one the column of the line just ended is
			// reported.
			if (lastChar == '\n')
				return lastColumn;
			else
				return column;
		}
		
        /// <summary> Gets the line number.</summary>
        /// <returns>A int expression.</returns>
		virtual public int getLineNumber()
		{
			return line;
		}
		
		virtual public int getOffset()
		{
			return offset;
		}
		
		/// <summary> Reads the next character. A CR/LF pair is treated as a single newline.
		/// </summary>
		virtual public int read()
		{
			if (shouldUnread)
			{
				shouldUnread = false;
				// Undoes the decrement made by unread. Line and column are untouched because
				// unread never changed them.
				offset++; // compensate for unread
			}
			else
			{
				lastChar = reader.Read();
				if (lastChar == '\r')
				{
					// Both "\r\n" and a lone "\r" become '\n', so each line break counts as one
					// line. A "\r\n" pair advances offset by one.
					lastChar = reader.Peek() == '\n' ? reader.Read() : '\n';
					// Note: Per the Read() semantics, it is never valid to return '\r'
					// as this read'er output.  We have internalized the '\r' only to
					// we don't get tricked into a '\n' on the next Read() method.
					// Therefore, we are guaranteed that reads of '\r's will always
					// return some other character or, if the lastChar is EOF, r.Read()
					// will in fact return -1.
				}
				
				if (lastChar == '\n')
				{
					lastColumn = column;
					column = 0;
					line++;
				}
				else
					column++;
				
				offset++;
			}
			return lastChar;
		}
		
		virtual public void  unread(int c)
		{
			// One character of pushback only: a second unread before read replaces the first. The
			// next read answers c, whatever was actually read.
			lastChar = c;
			shouldUnread = true;
			offset--;
		}
		
		virtual public void  close()
		{
			reader.Close();
		}
		private System.IO.TextReader reader;
		private int line; // initialized in constructor
		private int column; // initialized in constructor
		private int offset; // initialized in constructor
		private bool shouldUnread; // initialized in constructor
		private int lastChar;
		private int lastColumn;
		
		
		public PushbackPositionReader(System.IO.TextReader r)
		{
			this.column = 0;
			this.offset = 0;
			this.shouldUnread = false;
			this.lastChar = -1;
			// Lines and columns are counted from 0.
			this.line = 0;
			reader = r;
		}
	}
}
