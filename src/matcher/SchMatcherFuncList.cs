/*
 * Singly linked list of matchers; a null next marks the last node.
 */
namespace Zenletia.Kablok.Runtime.matcher
{
	public class SchMatcherFuncList
	{
		public SchMatcherFuncList next;
		public SchMatcherFunc thevalue;
		public SchMatcherFuncList(SchMatcherFunc thevalue, SchMatcherFuncList next)
		{
			this.thevalue = thevalue;
			this.next = next;
		}
	}

}
