/*
 * A hash table atom mapping Sexp keys to Sexp values, where each key is wrapped in a KeyObject
 * carrying the table's compID so the underlying Hashtable matches keys with equal, equalp or plain
 * Equals. put, get and remove each build a fresh KeyObject with the table's compID for every call,
 * so the mode fixed at construction governs all lookups. For printing and evaluation the table is
 * rebuilt as a list expression headed by a hash-table symbol, whose elements are key/value
 * ListAtom pairs, and evaluate runs that expression. equalp compares two tables entry by entry
 * when their modes and sizes match.
 */
namespace Zenletia.Kablok.Runtime.parser.sexpressions.atoms
{
    using System;
    using System.Collections;

    using Compound = Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound;

    using evaluator.primitives;

    [Serializable]
    public class Khash : Atom
    {
        [Serializable]
        public class KeyObject
        {
            public Sexp key;
            /// <summary>
            /// Selects the comparison that Equals applies when Hashtable matches this key against
            /// another.
            /// </summary>
            private int compID;
            public void setKey(Sexp key)
            {
                this.key = key;
            }
            public void setCompID(int compID)
            {
                this.compID = compID;
            }
            public KeyObject(Sexp key, int compID)
            {
                this.key = key;
                this.compID = compID;
            }
            /// <summary>
            /// The comparison comes from this key's own compID: EQUAL uses equal, EQUALP uses
            /// equalp, and any other value uses Equals on the wrapped Sexp. obj is cast to
            /// KeyObject without a check.
            /// </summary>
            public override bool Equals(Object obj)
            {
                bool res = true;
                switch (this.compID)
                {

                    case EQUAL:
                        res = this.key.equal(((KeyObject)obj).key);
                        break;
                    case EQUALP:
                        res = this.key.equalp(((KeyObject)obj).key);
                        break;
                    default:
                        res = this.key.Equals(((KeyObject)obj).key);
                        break;

                }
                return res;
            }
            public override int GetHashCode()
            {
                // Typed expressions hash by their expanded expression, and real numbers hash by
                // their double value, so IntegerAtom 3 and FloatAtom 3.0 get the same hash code
                // and the chosen comparison decides whether they match.
                Sexp hashed = this.key.typedExpressionp() ? this.key.getExpression() : this.key;
                return hashed is RealNumberAtom ? ((RealNumberAtom) hashed).doubleValue().GetHashCode() : hashed.GetHashCode();
            }
            public override string ToString()
            {
                string res = "";
                res = this.key.ToString();
                return res;
            }
        }
        /// <summary>
        /// Pairs a KeyObject with its value; the DictionaryEntry constructor casts the entry's Key
        /// and Value to those types, and ToString shows only the key.
        /// </summary>
        public class Entry
        {
            private KeyObject key;
            private Sexp thevalue;
            public Entry(System.Collections.DictionaryEntry entry)
            {
                this.key = (KeyObject)entry.Key;
                this.thevalue = (Sexp)entry.Value;
            }
            public Entry(KeyObject key, Sexp thevalue)
            {
                this.key = key;
                this.thevalue = thevalue;
            }
            public override string ToString()
            {
                string res = "";
                res = this.key.ToString();
                return res;
            }
        }
        /// <summary>
        /// Any compID other than these two falls back to plain Equals, and it also prints and
        /// expands under the plain hash-table header.
        /// </summary>
        public const int EQUAL = 1;
        public const int EQUALP = 2;
        protected int compID;
        // this is where the hashtable is stored and manipulated
        public Hashtable hashTable;
        /// <summary>
        /// Leaves hashTable unassigned, so any caller of this constructor has to set the table
        /// itself.
        /// </summary>
        protected Khash()
        {
        }
        public Khash(int compID)
        {
            this.hashTable = new Hashtable();
            this.compID = compID;
        }
        public Khash(int compID, int initialSize)
        {
            this.hashTable = new Hashtable(initialSize);
            this.compID = compID;
        }
        /// <summary>
        /// Keys and values are shared, not copied: the same KeyObject and Sexp references go into
        /// the new table, and compID only affects keys created by later calls.
        /// </summary>
        public Khash(Hashtable sourceHashtable, int compID)
        {
            this.hashTable = new Hashtable(sourceHashtable.Count);
            IDictionaryEnumerator e = sourceHashtable.GetEnumerator();
            while (e.MoveNext())
            {
                DictionaryEntry de = (DictionaryEntry) e.Current;
                this.hashTable.Add(de.Key, de.Value);
            }
            this.compID = compID;
        }
        // add a key on to this structure
        public virtual void put(Sexp key, Sexp thevalue)
        {
            KeyObject newKey = new KeyObject(key, this.compID);
            // The indexer set replaces the value of an existing matching key instead of throwing
            // on a duplicate.
            this.hashTable[newKey] = thevalue;
        }
        public virtual Sexp get(Sexp key)
        {
            // A missing key gives null, because the Hashtable indexer returns null when no key
            // matches.
            return (Sexp) this.hashTable[new KeyObject(key, this.compID)];
        }
        public virtual Sexp remove(Sexp key)
        {
            Sexp o = null;
            KeyObject newKey = new KeyObject(key, this.compID);
            // The value is read before Remove so it can be returned; for an absent key this gives
            // null, and Remove does nothing.
            o = (Sexp) this.hashTable[newKey];
            this.hashTable.Remove(newKey);
            return o;
        }
        public virtual void clear()
        {
            this.hashTable.Clear();
        }
        public override Atom typeOf()
        {
            return SS_HASHTABLE;
        }
        public override System.String ToString()
        {
            System.String exp = this.getExpression().ToString();
            // Strips the first and last characters of the expression's text and wraps the rest in
            // square brackets, which assumes the text is at least two characters long.
            return '[' + exp.Substring(1, (exp.Length - 1) - (1)) + ']';
        }
        public override void printObject(System.IO.TextWriter port)
        {
            port.Write('[');
            System.Collections.IEnumerator e;
            DictionaryEntry thee;
			// Only EQUALP gets its own header; EQUAL and every other mode print as hash-table.
			switch(this.compID){
				case EQUALP:
					port.Write("hash-table-equal");
					break;
				default:
					port.Write("hash-table");
					break;
			}
            for (e = this.hashTable.GetEnumerator(); e.MoveNext(); )
            {
                thee = (DictionaryEntry) e.Current;
                port.Write(' ');
                // Each entry is printed as a pair cell with the key as car and the value as cdr,
                // rendered by ListAtom.printObject.
                new ListAtom(((KeyObject) thee.Key).key, (Sexp) thee.Value).printObject(port);
            }
            port.Write(']');

        }
        public override Zenletia.Kablok.Runtime.evaluator.streams.Flowable evaluate(Zenletia.Kablok.Runtime.evaluator.environments.Environment env, Zenletia.Kablok.Runtime.evaluator.Globals globals)
        {
            return this.getExpression().evaluate(env, globals);
        }
        public override bool typedExpressionp()
        {
            return true;
        }
        public override Sexp getExpression()
        {
            // Consing onto the front reverses the enumeration order, and nreverse below restores
            // it; that order is the Hashtable's own and need not match insertion order.
            Compound res = Compound.nil;
            IEnumerator e = this.hashTable.GetEnumerator();
            DictionaryEntry d;
            while (e.MoveNext())
            {
                d = (DictionaryEntry)e.Current;
                res = new Compound(new ListAtom(((KeyObject)d.Key).key, ((Sexp)d.Value)), res);
            }
		switch(this.compID){
			case EQUALP:
				return new Compound(SymbolTable.HASH_TABLE_EQUAL,res.nreverse());
			default:
				return new Compound(SymbolTable.HASH_TABLE,res.nreverse());
		}
        }
        public virtual Khash getCopy()
        {
            // Shallow copy: the new table starts empty with the same mode, then receives the same
            // KeyObject and value references.
            Khash k = new Khash(this.compID);
            System.Collections.IDictionaryEnumerator e = this.hashTable.GetEnumerator();
            while (e.MoveNext())
            {
                DictionaryEntry de = (DictionaryEntry) e.Current;
                k.hashTable.Add(de.Key, de.Value);
            }
            return k;
        }
        public int getCompID()
        {
            return this.compID;
        }
        public override bool equal(Sexp eqto)
        {
            // For tables, equal is identity: two separate tables with identical contents are not
            // equal.
            return this.eq(eqto);
        }
        public override bool equalp(Sexp eqto)
        {
            if (this.eq(eqto))
            {
                return true;
            }
            else if ((eqto is Khash)&& this.compID==((Khash)eqto).compID)
            {
                if (this.hashTable.Count == ((Khash) eqto).hashTable.Count)
                {
                    bool res = true;
                    Khash tmp = (Khash) eqto;
                    System.Collections.IEnumerator it = this.hashTable.Keys.GetEnumerator();
                    // With equal sizes, finding every key of this table in the other proves the
                    // two key sets are the same, so the loop stops at the first missing key or
                    // unequal value.
                    while (it.MoveNext() && (res != false))
                    {
                        KeyObject k = (KeyObject) it.Current;
                        Sexp valueTmp = tmp.get(k.key);
                        //original hash and hashTmp have the same number of elements, so we know
                        //that valueTmp cannot be null. Unless tmp has a null value stored inside
                        if (valueTmp == null || ! this.get(k.key).equalp(valueTmp))
                        {
                            res = false;
                        }
                    }
                    return res;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Anything other than a table in the same mode goes to the general
                // typed-expression comparison.
                return GeneralFunctions.compareTypedExpressionsP(this, eqto);
            }
        }
    }
}
