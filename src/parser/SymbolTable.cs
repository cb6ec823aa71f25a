/*
 * Interns symbols: every name is lowercased and mapped to a single SymbolAtom in a process-wide
 * static table, so lookups that differ only in case return the same object and atoms can be
 * compared by reference. The public fields create the symbols the runtime names directly; they are
 * built when the class is first initialized. getSymbol creates an atom on the first request for a
 * name and returns that same atom on later requests; clear empties the table.
 */
using System;
using System.Collections;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;

namespace Zenletia.Kablok.Runtime.parser
{

	/// <summary> Symbol lookup table.
	/// 
	/// </summary>
	[Serializable]
	public sealed class SymbolTable
	{
		/// <summary>
		/// This field must stay above the atom fields: static field initializers run in textual
		/// order, so moving it below them would leave table null when their getSymbol calls run.
		/// </summary>
		private static System.Collections.Hashtable table = new System.Collections.Hashtable();
		
		/// <summary>
		/// Each field is the atom getSymbol returns for its name, so getSymbol("NIL") elsewhere
		/// yields the same object as NIL, for example.
		/// </summary>
		public static readonly SymbolAtom MAYBE=getSymbol("maybe");
		public static readonly SymbolAtom EOF_OBJECT=getSymbol("eof-object");
		public static readonly SymbolAtom KABLOK_SYSTEM_INDICATOR=getSymbol("*kablok-console-indicator*");
		public static readonly SymbolAtom KABLOK_NO_LIST_MATCH=getSymbol("*kablok-no-list-match*");
		public static readonly SymbolAtom KABLOK_SYSTEM_APPLICATION=getSymbol("*kablok-console-application*");
		public static readonly SymbolAtom NIL=getSymbol("nil");
		public static readonly SymbolAtom THE=getSymbol("^the");
		public static readonly SymbolAtom TERMINAL=getSymbol("terminal");
		public static readonly SymbolAtom CALLXOPERATOR=getSymbol("callxoperator");
		public static readonly SymbolAtom LEFT_BRACKET=SymbolTable.getSymbol("[");
		public static readonly SymbolAtom LEFT_PARENTHESIS=getSymbol("(");
		public static readonly SymbolAtom QLEFT_PARENTHESIS=getSymbol("->");
		public static readonly SymbolAtom CONS=getSymbol("cons");
		public static readonly SymbolAtom LIST=getSymbol("list");
		public static readonly SymbolAtom LISTT=getSymbol("list*");
		public static readonly SymbolAtom QUOTE=getSymbol("quote");
		public static readonly SymbolAtom BACKQUOTE=getSymbol("`");
		public static readonly SymbolAtom VECTOR=getSymbol("vector");
		public static readonly SymbolAtom SEGMENT=getSymbol("segment");
		public static readonly SymbolAtom AT=getSymbol("@");
		public static readonly SymbolAtom APPEND=getSymbol("append");
		public static readonly SymbolAtom MAKE_RECTANGULAR=getSymbol("make-rectangular");
		public static readonly SymbolAtom EXPR=getSymbol("expr");
		public static readonly SymbolAtom CLASS=getSymbol("class");
		public static readonly SymbolAtom SELF=getSymbol("self");
		public static readonly SymbolAtom SUPER=getSymbol("super");
		public static readonly SymbolAtom HASH_TABLE_EQUAL;
		public static readonly SymbolAtom HASH_TABLE;
		public static readonly SymbolAtom NATIVE_OBJECT;
		public static readonly SymbolAtom IGNORE;
		/// <summary>
		/// This body runs after all the field initializers above, so these four atoms enter the
		/// table after the others.
		/// </summary>
		static SymbolTable()
		{
			HASH_TABLE_EQUAL = getSymbol("hash-table-equal");
			HASH_TABLE = getSymbol("hash-table");
			NATIVE_OBJECT = getSymbol("native-object");
			IGNORE = getSymbol("ignore");
		}
		
		public static SymbolAtom getSymbol(string name)
		{
			// ToLower uses the current culture, so the stored key for a name containing non-ASCII
			// letters can depend on machine settings. A null name throws here.
			name = name.ToLower();
			// Lookup in table
			SymbolAtom s = (SymbolAtom) table[name];
			if (s != null)
			{
				return s;
			}
			// Only a name with no entry yet gets a new atom; it is stored under its lowercased
			// text.
			s = new SymbolAtom(name);
			table.Add(name, s);
			return s;
		}

		public static int getSize()
		{
			return table.Count;
		}

        /// <summary>
        /// After clearing, getSymbol builds fresh atoms, so they are no longer reference-equal to
        /// the static fields of the same name, and getSize returns 0.
        /// </summary>
        public static void clear()
        {
            table.Clear();
        }

	} // SymbolTable
}
