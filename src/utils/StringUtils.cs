/*
 * Reverses a string by appending its chars from last to first, so "abc" gives "cba".
 */
using System;

namespace Zenletia.Kablok.Runtime.utils
{
	public class StringUtils
	{
		public static String reverse(String toreverse)
		{
			System.Text.StringBuilder ret = new System.Text.StringBuilder("");
			for(int cont=toreverse.Length-1; cont >= 0; cont--)
			{
				ret.Append(toreverse[cont]);
			}
			return ret.ToString();
		}
	}
}
