using System;
using Zenletia.Kablok.Runtime.containers;

namespace Zenletia.Kablok.Runtime.utils
{
	/// <summary>
	/// Splits a string on a set of single-character separators.
	/// </summary>
	public class StringTokenizer
	{
		private HashSet separators;
		private String input;
		private int index;
		private bool returndelim;

		/**
		* Constructor for StringTokenizer that takes as an input the index from where
		* the string is going to be splited.
		* 
		* @param input is the String that we want to read.
		* @param delim is a set of all characters which are delimiters for that String.
		* @param returndelim where true means that the delimiters are each returned as tokens
		*            and false means that only tokens remain (default).
		* @param index is the number of characters from where the string is going to be readed.
		*/
		private StringTokenizer(String input, HashSet delim, int index, bool returndelim)
		{ 
			this.input = input;
			this.index = index;
			this.returndelim = returndelim;
			this.separators = delim;
		}

		/**
		 * Constructor for StringTokenizer, here you can create tokens from the String given.
		 * 
		 * @param input is the String that we want to read.
		 * @param delim is a set of all characters which are delimiters for that input.
		 * @param returndelim indicates if delimiters are returned as tokens.
		 */
		public StringTokenizer(String input, String delim, bool returndelim)
		{
			this.input = input;
			this.index = 0;
			this.returndelim = returndelim;
			this.separators = new HashSet();
			// Each character of delim is one separator. An empty delim makes the rest of the input
			// a single token.
			for (int cont = 0; cont < delim.Length; cont++)
			{
				separators.add(delim[cont]);
			}
		}
		
		/**
		* This is a constructor without the boolean attribute, so the delimiters returned
		* are false as default.
		*/
		public StringTokenizer(String input, String delim)
			: this(input, delim, false) { }
		
		/**
		* This is a constructor without the delimiterset as attribute, so the delimiters are the
		* default ones. Which are: " \t\n\r\f" (\t = tab character).
		* @param input is the String that we want to split up.
		*/
		public StringTokenizer(String input)
			: this(input, " \t\n\r\f") { }
		
		/**
		 * Method that receives a delimiters string and returns all the character that are not delimiters until it finds one,
		 * That's for the default constructor of Strings, which can take a delim parameter.
		 * @param delimiters: String that we want to use as separators.
		 * @return the next token found in the String 
		 */
		private String nextToken(HashSet delimiters)
		{ 
			bool gotOne = false;
			String ret = "";
			// input[index] is read without a bounds check, so call hasMoreTokens first. With
			// returndelim, a separator is returned as its own one-character token.
			if (delimiters.contains(input[index]) && returndelim)
			{
				ret = new String(input[index], 1);
				index++;
			}
			else
			{
				// Skips leading separators, then collects up to the next separator and leaves it
				// unconsumed. "a,,b" with "," gives "a", "b", or "a", ",", ",", "b" with
				// returndelim.
				while (index < input.Length && delimiters.contains(input[index]))
				{
					index++;
				}
				while (!gotOne && index < input.Length)
				{
					if (delimiters.contains(input[index]))
					{	
						gotOne = true;
					}
					else
					{
						ret = ret + input[index];
						index++;
					}
				}
			}
			return ret;
		}
		
		/**
		 * This method reads the next valid character until it finds a delimiter in the separators set.
		 * 
		 * @return the next word in the String defined by the separators.
		 */
		public String nextToken()
		{
			return nextToken(separators);
		}
		
		/**
		 * <p>This method reads the next valid character until it finds the character 
		 * delim given as a String.</p>
		 * 
		 * @return the next word in the String defined by the parameter delim.
		 */
		public String nextToken(String delim)
		{
			HashSet del = new HashSet();
			for (int cont = 0; cont < delim.Length ; cont++)
			{
				del.add(delim[cont]);
			}
			return nextToken(del);
		}
		
		/**
		 * This is a method that validates if there are more tokens to be read, or if it has ended.
		 * @return true if it has more elements, FALSE otherwise.
		 */
		public bool hasMoreTokens()
		{
			bool ret = false;
			ret = (index < input.Length);
			// With returndelim, any remaining character counts. Without it, trailing separators
			// alone give false.
			if (ret && !returndelim)
			{
				ret = false;
				for (int cont = index ; cont < input.Length ; cont++)
				{
					if (!separators.contains(input[cont]))
					{
						ret = true;
						break;
					}
				}
			}
			return ret;
		}
		
		/**
		 * It is implemented the interface Enumerate.
		 * @return true if there are more tokens to be readed.
		 */
		public bool hasMoreElements()
		{
			return hasMoreTokens();
		}
		
		public Object nextElement() 
		{
			return nextToken();
		}
		
		/**
		 * This is a method that evaluates the number of tokens that remains.
		 * 
		 * @return the number of tokens inside the input
		 */
		public int countTokens()
		{
			int ret = 0;
			// Counts on a copy, so this instance's index does not move.
			StringTokenizer st = new StringTokenizer(input, separators, index, returndelim);
			while (st.hasMoreTokens())
			{
				ret++;
				st.nextToken();
			}
			return ret;
		}
		
		public String rest()
		{
			// Includes separators that have not yet been skipped.
			return input.Substring(index);
		}
	}
}
