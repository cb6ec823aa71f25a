/*
 * Thrown by KStack when Peek or Pop is called on a stack whose count is zero.
 */
using System;

namespace Zenletia.Kablok.Runtime.containers
{
	public sealed class EmptyStackException : Exception
	{
		public EmptyStackException() : base()
		{
		}
	}
}
