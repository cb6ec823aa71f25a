/*
 * Converts between interpreter values and .NET values in both directions. Lists come in two forms:
 * low-level Compound chains ending at Compound.nil, and high-level ListAtom chains. Both are
 * turned into Sexp arrays, and rebuilt from arrays or any ICollection of Sexp. Hash tables,
 * vectors, integers, floats, booleans, characters and strings each get a pair of helpers that
 * unwrap or wrap the value.
 */
using System;
using System.Collections;

using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;

namespace Zenletia.Kablok.Runtime.kni
{
	public class Kablok2Java
	{
		/// <summary>
		/// Follows cdr links until it reaches the shared Compound.nil object, so an empty list
		/// yields an empty array.
		/// </summary>
		public static Sexp[] lowLevelListToarray(Compound list) 
		{
			ArrayList l =new ArrayList();
			for (Compound cons= list;  
				Compound.nil != cons; 
				cons = cons.getCdr()) 
			{
				l.Add(cons.getCar());
			}
            Sexp[] newArr = new Sexp[l.Count];
            newArr=(Sexp[])l.ToArray(typeof(Sexp));
            return newArr;
		}

        public static Compound arrayToLowLevelList(Sexp[] list)
        {
            Compound l=Compound.nil;
			
			// Consing from the last element backwards keeps the order: [a, b] becomes (a . (b .
			// nil)), and an empty array returns Compound.nil.
			for(int i=list.Length-1;i>=0;i--)
				l = new Compound(list[i], l);
			
			return l;
        }
        
		/// <summary>
		/// Copies the elements in enumeration order; any element that is not a Sexp makes the cast
		/// throw.
		/// </summary>
		public static Compound CollectionToLowLevelList(System.Collections.ICollection list)
        {
            Sexp[] l=new Sexp[list.Count];
            IEnumerator enumerator=list.GetEnumerator();
            for(int i=0;i<list.Count;i++)
            {
                enumerator.MoveNext();
                l[i]=(Sexp)enumerator.Current;
            }
            return arrayToLowLevelList(l);
        }

		public static Sexp[] highLevelListToarray(ListAtom list) 
		{
			ArrayList l =new ArrayList();
			// Stops at the first cdr that is not a ListAtom, so whatever ends the chain is not put
			// in the array.
			for (Sexp cons= list ; cons is ListAtom; cons = ((ListAtom)cons).getCdr()) 
			{
				l.Add(((ListAtom)cons).getCar());
			}
            Sexp[] newArr = new Sexp[l.Count];
            newArr=(Sexp[])l.ToArray(typeof(Sexp));
            return newArr;
		}

        public static Sexp arrayToHighLevelList(Sexp[] list)
        {
            // The chain of ListAtom cells ends with Compound.nil, which is also the result for an
            // empty array.
            Sexp l=Compound.nil;
			
			for(int i=list.Length-1;i>=0;i--)
				l = new ListAtom(list[i], l);
			
			return l;
        }
        
		public static Sexp CollectionToHighLevelList(ICollection list)
        {
            Sexp[] l=new Sexp[list.Count];
            IEnumerator enumerator=list.GetEnumerator();
            for(int i=0;i<list.Count;i++)
            {
                enumerator.MoveNext();
                l[i]=(Sexp)enumerator.Current;
            }
            return arrayToHighLevelList(l);
        }

		public static Hashtable khashToHashMap(Khash hash) 
		{
			// Returns the Khash's own Hashtable object, so changes through it affect the Khash.
			return hash.hashTable;
		}

		public static Khash HashMapToKHash(Hashtable hash, int compId) 
		{
			Khash khash = new Khash(compId);
			foreach (DictionaryEntry entry in hash)
				khash.put(entry.Key is Khash.KeyObject ? ((Khash.KeyObject) entry.Key).key : (Sexp) entry.Key, (Sexp) entry.Value);
			return khash;
		}

		public static Sexp[] kvectorToarray(Kvector vector) 
		{
			return vector.getSexpArray();
		}

		public static Kvector arrayToKVector(Sexp[] array) 
		{
			return new Kvector(array);
		}

		public static long integerAtomToInt(IntegerAtom atom) 
		{
			return atom.thevalue;
		}

		public static IntegerAtom intToIntegerAtom(long thevalue) 
		{
			return new IntegerAtom(thevalue);
		}

		public static double floatAtomToDouble(FloatAtom atom) 
		{
			return atom.thevalue;
		}

		public static FloatAtom doubleToFloatAtom(double thevalue) 
		{
			return new FloatAtom(thevalue);
		}

		public static bool booleanAtomToBoolean(BooleanAtom atom) 
		{
			return atom.getValue();
		}

		/// <summary>
		/// Returns the shared TRUE and FALSE atoms from Globals instead of building new ones.
		/// </summary>
		public static  BooleanAtom booleanToBooleanAtom(bool thevalue) 
		{
			if (!thevalue)
				return Zenletia.Kablok.Runtime.evaluator.Globals.FALSE;
			
			return Zenletia.Kablok.Runtime.evaluator.Globals.TRUE;
		}

		public static char characterAtomToChar(CharacterAtom atom) 
		{
			return atom.getChar();
		}

		public static CharacterAtom charToCharacterAtom(char thevalue) 
		{
			return new CharacterAtom(thevalue);
		}

		public static String stringAtomToString(StringAtom atom) 
		{
			return atom.toUnquotedString();
		}

		public static StringAtom stringToStringAtom(String thevalue) 
		{
			return new StringAtom(thevalue);
		}

	}//endOfClass

	

}//end of Package
