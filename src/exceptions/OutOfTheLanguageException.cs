/*
 * Exception for code that leaves the language; its message names where it was raised, and
 * getContents returns that message as a string atom.
 */
using System;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;

namespace Zenletia.Kablok.Runtime.exceptions
{
	/// <summary> Exception thrown when a user calls the OUT_OF_THE_LANGUAGE function</summary>
	public class OutOfTheLanguageException:KablokException
	{
		override public Sexp getContents()
		{
			return new StringAtom(Message);
		}
		override public System.String Message
		{
			get
			{
				return "Out of the language: " + base.CallerLocation;
			}
		}
		/// <summary>
		/// The key becomes "Unspecified" for null, the unquoted text for a string atom, and
		/// ToString otherwise; Message ignores the key and uses CallerLocation.
		/// </summary>
		public OutOfTheLanguageException(Flowable exp):base((exp == null)?"Unspecified":((exp is StringAtom)?((StringAtom) exp).toUnquotedString():(exp.ToString())))
		{
		}
	}
}
