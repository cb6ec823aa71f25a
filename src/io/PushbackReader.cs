/*
 * Wraps a TextReader with a fixed-size stack of pushed-back characters: read returns the most
 * recently unread value first and uses the underlying reader once the stack is empty.
 */
using System;
using System.IO;

namespace Zenletia.Kablok.Runtime.io
{
	public class PushbackReader
	{
		private int buffsize;
		private int currentIndex;
		private int[] arreglo;
		private System.IO.TextReader reader;

		public PushbackReader(System.IO.TextReader reader)
		{
			this.reader = reader;
			// A currentIndex of -1 means the stack is empty; otherwise it points at the top slot.
			this.currentIndex = -1;
			this.buffsize = 1;
			this.arreglo = new int[1];
		}

		public PushbackReader(System.IO.TextReader reader, int size)
		{
			this.reader = reader;
			this.currentIndex = -1;
			this.buffsize = size;
			this.arreglo = new int[size];
		}

		virtual public void close()
		{
			reader.Close();
		}

		virtual public int read()
		{
			if (currentIndex > -1)
			{
				return arreglo[currentIndex--];
			}
			else
				return reader.Read();
		}

		virtual public void unread(int c)
		{

			if ((currentIndex + 1) == buffsize)
			{
				throw new System.IndexOutOfRangeException();
			}
			arreglo[++currentIndex] = c;
		}

		virtual public void unread(char[] arr)
		{
			// Overflow throws before anything is pushed. Characters are pushed last to first so
			// that reads return them in array order: unreading "ab" and then reading twice gives
			// 'a', then 'b'.
			if (((currentIndex + arr.Length) + 1) > buffsize)
			{
				throw new System.IndexOutOfRangeException();
			}
			for (int i = arr.Length - 1; i >= 0; i--)
			{
				arreglo[++currentIndex] = arr[i];
			}
		}
	}
}
