/*
 * Registers the interpreter's hash-table primitives as one function group. Each nested
 * PrimitiveFunction checks its argument types, then works on the HashAtom (Khash) it receives or
 * creates; that atom's hashTable field stores keys wrapped in KeyObject instances. The key comes
 * before the table in puthash, gethash and remhash. A type mismatch raises
 * InvalidParameterTypeException carrying the calling expression. Maphash alone needs the shared
 * Globals, which it uses to apply a closure to each entry.
 */
using System;
using System.Collections;

using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using HashAtom = Zenletia.Kablok.Runtime.parser.sexpressions.atoms.Khash;
using HashKeyObject = Zenletia.Kablok.Runtime.parser.sexpressions.atoms.Khash.KeyObject;

namespace Zenletia.Kablok.Runtime.evaluator.primitives
{
	[Serializable]
	public class HashtableFunctions : FunctionGroup
	{
		public HashtableFunctions(Globals globals)
		{
			// Every primitive except Maphash holds no state, so one instance of each is built
			// here; Maphash gets globals because applying a closure requires it.
			functionTable = new PrimitiveFunction[]
				{
					new MakeHash(),
					new MakeHashEqual(),
					new Puthash(),
					new Gethash(),
					new HashTableCopy(),
					new HashtableToSegment(),
					new HashtableP(),
					new HashTableCount(),
					new Clrhash(),
					new Remhash(),
					new HashTable(),
					new HashTableEqual(),
					new Maphash(globals)
				};
			this.globals = globals;
		}

		#region MakeHash

		[Serializable]
		private class MakeHash : PrimitiveFunction
		{
			public MakeHash()
			{
				parameters = 0;
				opParameters = 0;
			}

			public override Flowable apply(Compound args, Flowable exp)
			{
				// Creates an empty table with constructor argument 1, the same argument hash-table
				// uses; makehash-equal and hash-table-equal pass 2 instead.
				return (new HashAtom(1));
			}

			public override String ToString()
			{
				return "makehash";
			}
		}

		#endregion

		#region MakeHashEqual

		[Serializable]
		private class MakeHashEqual : PrimitiveFunction
		{
			public MakeHashEqual()
			{
				parameters = 0;
				opParameters = 0;
			}

			public override Flowable apply(Compound args, Flowable exp)
			{
				return (new HashAtom(2));
			}

			public override String ToString()
			{
				return "makehash-equal";
			}
		}


		#endregion

		#region Puthash

		[Serializable]
		private class Puthash : PrimitiveFunction
		{
			public Puthash()
			{
				parameters = 3;
				opParameters = 0;
			}

			public override Flowable apply(Compound args, Flowable exp)
			{
				// Arguments arrive as (key table value), so the second element must be the table
				// before anything is stored.
				if (args.getCdr().getCar() is HashAtom)
				{
					((HashAtom) args.getCdr().getCar()).put(args.getCar(), args.getCdr().getCdr().getCar());
					// Returns the stored value rather than the table, so (puthash k h v) evaluates
					// to v.
					return args.getCdr().getCdr().getCar();
				}
				throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
			}

			public override String ToString()
			{
				return "puthash";
			}
		}

		#endregion

		#region Gethash

		[Serializable]
		private class Gethash : PrimitiveFunction
		{
			public Gethash()
			{
				// Key and table are required; a trailing default value is optional.
				parameters = 2;
				opParameters = 1;
			}

			public override Flowable apply(Compound args, Flowable exp)
			{
				Sexp result = null;
				if (args.getCdr().getCar() is HashAtom)
				{
					result = ((HashAtom) args.getCdr().getCar()).get(args.getCar());
				}
				else
				{
					throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
				}
				// A null from get means the key is absent. The optional third argument is then the
				// result, or nil when it was not given; for example (gethash k h 0) on an empty
				// table gives 0.
				if (result == null)
				{
					if (!ReferenceEquals(args.getCdr().getCdr(),Compound.nil))
					{
						return args.getCdr().getCdr().getCar();
					}
					return Compound.nil;
				}
				return result;
			}

			public override String ToString()
			{
				return "gethash";
			}
		}

		#endregion

		#region HashTableCopy


		[Serializable]
		private class HashTableCopy : PrimitiveFunction
		{
			public HashTableCopy()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Flowable apply(Compound args, Flowable exp)
			{
				if (args.getCar() is HashAtom)
				{
					// Returns whatever getCopy builds; this method does not change the argument
					// table.
					return ((HashAtom) args.getCar()).getCopy();
				}
				throw new InvalidParameterTypeException(exp, args.getCar());
			}

			public override String ToString()
			{
				return "hash-table-copy";
			}
		}

		#endregion

		#region HashtableToSegment

		[Serializable]
		private class HashtableToSegment : PrimitiveFunction
		{
			public HashtableToSegment()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Flowable apply(Compound args, Flowable exp)
			{
				var value = args.getCar();
				if (!(value is HashAtom))
				{
					throw new InvalidParameterTypeException(exp, value);
				}
				// Each entry is prepended, so the list comes out in the reverse of the Hashtable's
				// enumeration order, and that order is itself unspecified.
				var result = (Compound) Compound.nil;
				IEnumerator en = ((HashAtom) value).hashTable.GetEnumerator();
				while (en.MoveNext())
				{
					var kv = (DictionaryEntry) en.Current;
					// Keys in hashTable are KeyObject wrappers, so the raw key is unwrapped and
					// looked up again through get; each pair holds the key and value as Kablok
					// objects.
					result = new Compound(new ListAtom(((HashKeyObject) kv.Key).key, ((HashAtom) value).get(((HashKeyObject) kv.Key).key)), result);
				}
				return new SegmentAtom(result, Compound.nil);
			}

			public override String ToString()
			{
				return "hashtable->segment";
			}
		}

		#endregion

		#region HashtableP

		[Serializable]
		private class HashtableP : PrimitiveFunction
		{
			public HashtableP()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Flowable apply(Compound args, Flowable exp)
			{
				// Answers with the Kablok booleans Globals.TRUE or Globals.FALSE rather than a C#
				// bool, and never throws on a wrong type.
				if (!(args.getCar() is HashAtom))
				{
					return Globals.FALSE;
				}
				else
				{
					return Globals.TRUE;
				}
			}

			public override String ToString()
			{
				return "hashtable?";
			}
		}

		#endregion

		#region HashTableCount

		[Serializable]
		private class HashTableCount : PrimitiveFunction
		{
			public HashTableCount()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Flowable apply(Compound args, Flowable exp)
			{
				var value = args.getCar();
				if (value is HashAtom)
				{
					// Reads the entry count straight from hashTable, so an empty table gives 0.
					return new IntegerAtom(((HashAtom) value).hashTable.Count);
				}
				throw new InvalidParameterTypeException(exp, value);
			}

			public override String ToString()
			{
				return "hash-table-count";
			}
		}

		#endregion

		#region Clrhash

		[Serializable]
		private class Clrhash : PrimitiveFunction
		{
			public Clrhash()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Flowable apply(Compound args, Flowable exp)
			{
				if (args.getCar() is HashAtom)
				{
					((HashAtom) args.getCar()).clear();
				}
				else
				{
					throw new InvalidParameterTypeException(exp, args.getCar());
				}
				// Returns the now-empty table itself.
				return args.getCar();
			}

			public override String ToString()
			{
				return "clrhash";
			}
		}

		#endregion

		#region Remhash

		[Serializable]
		private class Remhash : PrimitiveFunction
		{
			public Remhash()
			{
				parameters = 2;
				opParameters = 0;
			}

			public override Flowable apply(Compound args, Flowable exp)
			{
				if (args.getCdr().getCar() is HashAtom)
				{
					// remove returns null when no entry matched, so FALSE means nothing was
					// removed and TRUE means an entry existed.
					if (((HashAtom) args.getCdr().getCar()).remove(args.getCar()) == null)
					{
						return Globals.FALSE;
					}
					
						return Globals.TRUE;
					
				}
				throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
			}

			public override String ToString()
			{
				return "remhash";
			}
		}

		#endregion

		#region HashTable

		[Serializable]
		private class HashTable : PrimitiveFunction
		{
			public HashTable()
			{
				parameters = 0;
				opParameters = ZERO_OR_MORE;
			}

			public override Flowable apply(Compound args, Flowable exp)
			{
				Compound param = args;
				// With more than 10 pairs, the length is passed as an initial capacity. For
				// example, 25 pairs create new HashAtom(1, 25), while 10 or fewer use the default
				// size.
				int argLenth = args.Length();
				var result = (argLenth > 10) ? new HashAtom(1, argLenth) : new HashAtom(1);
				while (!ReferenceEquals(param,Compound.nil))
				{
					if (param.getCar() is ListAtom)
					{
						// Each argument must be a pair whose car is the key and whose cdr is the
						// value, so (a . 1) stores 1 under a.
						result.put(((ListAtom) param.getCar()).getCar(), ((ListAtom) param.getCar()).getCdr());
					}
					else
					{
						// A non-pair aborts the whole call, and the table built so far is never
						// returned.
						throw new InvalidParameterTypeException(exp, param.getCar());
					}
					param = param.getCdr();
				}
				return result;
			}

			public override String ToString()
			{
				return "hash-table";
			}
		}

		#endregion

		#region HashTableEqual

		[Serializable]
		private class HashTableEqual : PrimitiveFunction
		{
			public HashTableEqual()
			{
				parameters = 0;
				opParameters = ZERO_OR_MORE;
			}

			public override Flowable apply(Compound args, Flowable exp)
			{
				Compound param = args;
				// Runs the same loop as hash-table, but with constructor argument 2 and no
				// capacity hint.
				var result = new HashAtom(2);
				while (!ReferenceEquals(param,Compound.nil))
				{
					if (param.getCar() is ListAtom)
					{
						result.put(((ListAtom) param.getCar()).getCar(), ((ListAtom) param.getCar()).getCdr());
					}
					else
					{
						throw new InvalidParameterTypeException(exp, param.getCar());
					}
					param = param.getCdr();
				}
				return result;
			}

			public override String ToString()
			{
				return "hash-table-equal";
			}
		}

		#endregion

		#region Maphash

		[Serializable]
		private class Maphash : PrimitiveFunction
		{
			private Globals globals;

			public Maphash(Globals globals)
			{
				this.globals = globals;
				parameters = 2;
				opParameters = 0;
			}

			public override Flowable apply(Compound args, Flowable exp)
			{
				if (!(args.getCar() is ClosureAtom))
				{
					throw new InvalidParameterTypeException(exp, args.getCar());
				}
				if (!(args.getCdr().getCar() is HashAtom))
				{
					throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
				}
				var closure = (ClosureAtom) args.getCar();
				// Entries are first copied into aux, so the closure may change the original table
				// without breaking the enumeration below; a System.Collections.Hashtable
				// enumerator fails once its table is modified.
				var aux = new Hashtable(((HashAtom) args.getCdr().getCar()).hashTable.Count);
				Hashtable table = ((HashAtom) args.getCdr().getCar()).hashTable;
				IDictionaryEnumerator etr = table.GetEnumerator();
				while (etr.MoveNext())
				{
					var kvp = (DictionaryEntry) etr.Current;
					// aux keeps the KeyObject as its key, while the value is read through get
					// using the unwrapped key.
					aux.Add(kvp.Key, ((HashAtom) args.getCdr().getCar()).get(((HashAtom.KeyObject) kvp.Key).key));
				}
				IEnumerator el = aux.GetEnumerator();
				while (el.MoveNext())
				{
					// Each call receives (key value). forceAllSolutions runs the closure's whole
					// result stream now, so its side effects happen during maphash, and the
					// results are discarded.
					var kvp = (DictionaryEntry) el.Current;
					//Arguments here are already evaluated
					closure.apply(
						new Compound(((HashAtom.KeyObject) kvp.Key).key,
						             new Compound((Sexp) kvp.Value, Compound.nil)),
						exp, globals).forceAllSolutions();
				}
				// Returns the table argument.
				return args.getCdr().getCar();
			}

			public override String ToString()
			{
				return "maphash";
			}
		}

		#endregion
	}
}
