/*
 * A last-in-first-out stack of objects, built as a singly linked chain of nodes whose value and
 * link are set once. A separate counter tracks its size. Push puts a new node in front of the top.
 * Peek and Pop read the top node and throw EmptyStackException when the counter is zero.
 */
namespace Zenletia.Kablok.Runtime.containers
{
	public sealed class KStack 
	{
		private Node stack;
		private int elementCount;

		public KStack()
		{
			stack = null;
			elementCount = 0;
		}

		public bool empty() 
		{
			return elementCount==0;
		}
   
		public object Peek() 
		{
			if (elementCount == 0)
				throw new EmptyStackException();
			return stack.getValue();
		}
   
		public object Pop() 
		{
			if (elementCount==0)
				throw new EmptyStackException();
			object retValue = stack.getValue();
			stack = stack.getNext();
			elementCount--;
			return retValue;
		}

		public object Push(object item) 
		{
			// The new node points at the old top, so the earlier chain stays intact beneath it and
			// Pop only has to move the head back.
			stack = new Node(item, stack);
			elementCount++;
			return item;
		}
   
		public int size() 
		{
			return elementCount;
		}

		public void removeAllElements() 
		{
			stack = null;
			elementCount = 0;
		}

		private sealed class Node
		{
			private object thevalue;
			private Node next;

			public Node getNext()
			{
				return next;
			}


			public object getValue()
			{
				return thevalue;
			}


			public Node(object thevalue, Node next)
			{
				this.thevalue = thevalue;
				this.next = next;
			}
		}
	}
}
