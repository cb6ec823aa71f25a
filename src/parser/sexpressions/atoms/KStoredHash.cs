/*
 * Hash table that keeps each value on disk instead of in memory. Every value is serialized with a
 * BinaryFormatter into its own temporary file, and the inherited table maps a KeyObject built from
 * the key and compID to that file's FileInfo. get and read deserialize from the file, remove
 * deletes it, and clear deletes all of them. Printing, getExpression and getCopy read every value
 * back from disk, so their cost grows with the stored data. The compID value 2 selects the "equal"
 * spelling in printed and expression forms.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;

namespace Zenletia.Kablok.Runtime.parser.sexpressions.atoms
{
		/// <summary>
		/// Khash variant that stores values in temporary files; entries map KeyObject to FileInfo.
		/// </summary>
		[Serializable]
		public class KStoredHash : Khash
		{
			/// <summary>
			/// One formatter instance handles every write in put and every read in read.
			/// </summary>
			private System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new BinaryFormatter();
			private int tempCount = 0;
			/// <summary>
			/// compID goes into every KeyObject, so it governs how keys match.
			/// </summary>
			public KStoredHash(int compID)
				: base()
			{
				this.hashTable = new System.Collections.Hashtable();
				this.compID = compID;
			}

			/// <summary>
			/// Writes the value to a fresh temporary file first, then removes any old entry
			/// (deleting its file) and adds the new mapping, so a key never maps to two files.
			/// </summary>
			public override void put(Sexp key, Sexp thevalue)
			{
				KeyObject obj = new KeyObject(key, compID);

				try
				{
					System.IO.FileInfo objFile = new FileInfo(Path.GetTempFileName());
					System.IO.FileStream objStream = objFile.Create();
					tempCount++;
					try
					{
						formatter.Serialize(objStream, thevalue);
						// Removing before Add matters because Hashtable.Add throws on an existing
						// key; remove also reads the old value back from disk.
						this.remove(key);
						this.hashTable.Add(obj, objFile);
					}
					catch (System.IO.IOException)
					{
						System.Console.Out.WriteLine("problems creating obj stream");
						throw;
					}
					finally
					{
						objStream.Close();
						// If serializing or Add failed, the table does not hold this FileInfo
						// (compared by reference), so the new temporary file is deleted rather
						// than left behind.
						if (this.hashTable[obj] != objFile)
							objFile.Delete();
					}
				}
				catch (System.IO.IOException)
				{
					System.Console.Out.WriteLine("Unknown problema in put");
					throw;
				}
			}


			/// <summary>
			/// Returns null both for a missing key and for a file that cannot be read, because read
			/// hides failures.
			/// </summary>
			public override Sexp get(Sexp key)
			{				
				FileInfo objFile = (FileInfo)hashTable[new KeyObject(key, compID)];
				if (objFile != null)
				{
					return read(objFile);
				}
				else
				{
					return null;
				}
			}

			/// <summary>
			/// The entry leaves the table before the file is read and deleted; the old value is
			/// returned, or null if there was no entry.
			/// </summary>
			public override Sexp remove(Sexp key)
			{
				KeyObject obj = new KeyObject(key, compID);

				FileInfo objFile = (FileInfo)hashTable[obj];
				if (hashTable.Contains(obj))
					hashTable.Remove(obj);
				if (objFile != null)
				{
					Sexp value = read(objFile);
					objFile.Delete();
					return value;
				}
				else
				{
					return null;
				}
			}

			/// <summary>
			/// Deletes every value file, then empties the table; the keys are only read during the
			/// loop, so enumeration stays valid.
			/// </summary>
			public override void clear()
			{
				System.Collections.IEnumerator keys = this.hashTable.Keys.GetEnumerator();
				while ((keys.MoveNext()))
				{
					FileInfo objFile = (FileInfo)hashTable[keys.Current];
					objFile.Delete();
				}
				hashTable.Clear();
			}

			/// <summary>
			/// Any exception while opening or deserializing is swallowed and gives null.
			/// </summary>
			private Sexp read(FileInfo info)
			{
				try
				{
					using (FileStream objStream = info.Open(FileMode.Open))
						return (Sexp)formatter.Deserialize(objStream);
				}
				catch (Exception)
				{
				}
				return null;
			}

			public override Atom typeOf()
			{
				return SymbolTable.getSymbol(Sexp.SS_STORED_HASHTABLE.ToString());
			}

			/// <summary>
			/// Writes "[stored-hash-table" (or "-equal" when compID is 2) and then each key/value
			/// pair in the Hashtable's enumeration order, not insertion order.
			/// </summary>
			public override void printObject(TextWriter port)
			{
				port.Write('[');
				int cid = this.compID;
				if (cid == 2)
					port.Write("stored-hash-table-equal");
				else port.Write("stored-hash-table");
				System.Collections.IEnumerator keys = this.hashTable.Keys.GetEnumerator();
				while (keys.MoveNext())
				{
					KeyObject obj = (KeyObject)keys.Current;
					port.Write(' ');
					new ListAtom(obj.key, this.get(obj.key)).printObject(port);
				}
				port.Write(']');
			}

			public override String ToString()
			{
				System.Text.StringBuilder st = new System.Text.StringBuilder(100);
				st.Append('[');
				int cid = this.compID;
				if (cid == 2)
					st.Append("stored-hash-table-equal");
				else st.Append("stored-hash-table");
				System.Collections.IEnumerator keys = this.hashTable.Keys.GetEnumerator();
				while (keys.MoveNext())
				{
					KeyObject obj = (KeyObject)keys.Current;
					st.Append(' ');
					st.Append(new ListAtom(obj.key, this.get(obj.key)));
				}
				st.Append(']');
				return st.ToString();
			}

			/// <summary>
			/// Builds a list by prepending pairs and then reverses it with nreverse, so the pairs
			/// follow enumeration order under a hash-table or hash-table-equal head symbol.
			/// </summary>
			public override parser.sexpressions.Sexp getExpression()
			{
				Compound result = parser.sexpressions.compounds.Compound.nil;
				System.Collections.IEnumerator keys = this.hashTable.Keys.GetEnumerator();
				while (keys.MoveNext())
				{
					KeyObject obj = (KeyObject)keys.Current;
					result = new Compound(new ListAtom(obj.key, this.get(obj.key)), result);
				}
				int cid = this.compID;
				if (cid == 2)
					return new Compound(SymbolTable.getSymbol("hash-table-equal"), result.nreverse());
				return new Compound(SymbolTable.getSymbol("hash-table"), result.nreverse());
			}

			/// <summary>
			/// Each value is read and written again by put into new temporary files, so the copy
			/// shares no files with this table.
			/// </summary>
			public override Khash getCopy()
			{
				KStoredHash copy = new KStoredHash(this.compID);
				System.Collections.IEnumerator keys = this.hashTable.Keys.GetEnumerator();
				while (keys.MoveNext())
				{
					Sexp key = ((KeyObject)keys.Current).key;
					copy.put(key, this.get(key));
				}
				return copy;
			}

		} // end of KStoredHash
}
