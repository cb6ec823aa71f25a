/*
 * Set of objects kept as keys of a Hashtable, each mapped to itself, so adding a duplicate only
 * overwrites its entry.
 */
using System;
using System.Collections;

namespace Zenletia.Kablok.Runtime.containers
{
	public sealed class HashSet
	{
		private Hashtable elements;

		public HashSet()
		{
			elements = new Hashtable();
		}

		public void add(object o)
		{
			elements[o] = o;
		}

		public bool contains(object o)
		{
			return elements.ContainsKey(o);
		}
	}
}
