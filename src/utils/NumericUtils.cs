using System;
using Zenletia.Kablok.Runtime.exceptions;

namespace Zenletia.Kablok.Runtime.utils
{
	public class NumericUtils
	{
		/// <summary>
		/// A character's index is its digit value, so radix can be at most 36.
		/// </summary>
		private static char[] symbols = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9'
			,'A','B','C','D','E','F','G','H','I','J','K','L','M','N','O','P','Q','R','S','T','U','V','W','X','Y','Z'};
		
		/**
		 * It parses a String to produce a long.
		 * @param numero String to be read as a number.
		 * @param radix The radix used to read the number, it should be between 2 and 36
		 * @return the Long value.
		 */
		public static long parseLong(String numero, int radix)
		{
			long cum = 0;
			long power = 1;
			// Upper-cased so lowercase letters match the table.
			numero = numero.ToUpper();
			int digit;
			bool isNegative = false;
			// An empty string throws on this index. A lone sign leaves no digits and yields 0.
			if (numero[0] == '-')
			{
				numero = numero.Substring(1);
				isNegative = true;
			}
			else if (numero[0] == '+')
			{
				numero = numero.Substring(1);
			}
			// Reads from the right. "1F" in radix 16 gives 15*1 + 1*16 = 31.
			for (int i = numero.Length - 1; i >= 0; i--)
			{
				digit = System.Array.IndexOf((System.Array)symbols,numero[i]);
				// Any character that is not a digit of this radix throws, including a second sign
				// or a space.
				if (digit == -1 || digit >= radix)
				{
					throw new NumericException("Array index out of bounds");
				}
				// Arithmetic is unchecked here, so values beyond the long range wrap around.
				cum += digit * power;
				power *= radix;
			}
			if (!isNegative)
			{
				return cum;
			}
			else
			{
				return cum * -1;
			}		
		}
		
		/**
		 * This is a short form for 
		 * <code>parseLong(numero,10)</code> since it's the
		 * decimal system, the radix is 10 by default.
		 * 
		 * @see parseLong(String,int) 
		 */
		public static long parseLong(String numero)
		{
			return parseLong(numero,10);
		}
		
		/**
		 * It parses a String to produce an int.
		 * @param numero String to be read as a number.
		 * @param radix The radix used to read the number, it should be between 2 and 36
		 * @return the int value.
		 */
		public static int parseInt(String numero, int radix)
		{
			// The cast keeps only the low 32 bits of the long.
			return (int)parseLong(numero,radix);
		}
		
		/**
		 * It parses a String to produce an int, since it's the default, and the radix is 10 it will work in the decimal system.
		 * It's the same as parseInt(String,int) but with the decimal system as default.
		 * @param numero String to be read as a number.
		 * @return the int value.
		 */
		public static int parseInt(String numero)
		{
			return (int)parseLong(numero);
		}
		
		/// <summary>
		/// Collects digits least significant first. 255 in radix 16 collects 15, then 15, giving
		/// "FF". 0 gives "0".
		/// </summary>
		private static String toRadixString(long number, int radix)
		{
			bool neg = false;
			if (number < 0)
			{
				number *= -1;
				neg = true;
			}
			long div;
			System.Collections.ArrayList tmp = new System.Collections.ArrayList();
			while ((div = number / radix) > 0)
			{
				// Stored as boxed long. The (long) unboxing below depends on that exact type.
				tmp.Add(number % radix);
				number = div;
			}
			tmp.Add(number);
			System.Text.StringBuilder buf = new System.Text.StringBuilder(tmp.Count + 1);
			if (neg)
			{
				buf.Insert(0,"-");
			}
			int index = 0;
			if (neg)
			{
				index = 1;
			}
			for (int i = tmp.Count - 1; i >= 0 ; i--)
			{
				// Inserting at index keeps the digits after the leading "-".
				buf.Insert(index, symbols[(long)tmp[i]]);
				index++;
			}
			return buf.ToString();
		}
			
		/**
		 * It generates the hex String of a given int.
		 * @param number from which we want to generate the hex String.
		 * @return the hex String of the number given.
		 */
		public static String toHexstring(int number)
		{
			return toRadixString(number,16);
		}
		
		public static String ToString(long number, int radix)
		{
			// Radix 10, and any radix outside 2..36, use the decimal ToString.
			if(radix == 10 || radix > symbols.Length || radix < 2)
			{
				return number.ToString();
			}
			return toRadixString(number,radix);
		}		
		
		public static String floatToString(float f)
		{
			// Whole values get ".0" so they print as floating point: 3 gives "3.0", 2.5 stays
			// "2.5". Exponent forms are left alone. NaN and infinities make the difference nonzero
			// or NaN, so they print unchanged.
			if (f - Math.Round(f) != 0 || f.ToString(System.Globalization.CultureInfo.InvariantCulture).IndexOf('E') != -1)
			{
				return f.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
			return f.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".0";
		}
		
		public static String floatToString(double f)
		{
			if(f - Math.Round(f) != 0 || f.ToString(System.Globalization.CultureInfo.InvariantCulture).IndexOf('E') != -1)
			{
				return f.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
			return f.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".0";
		}			
	}
}
