using System;
using Zenletia.Kablok.Runtime.evaluator.primitives;

namespace Zenletia.Kablok.Runtime.evaluator
{
	/// <summary>
	/// Implementations receive any exception raised during Kablok evaluation in one place.
	/// </summary>
	public interface ErrorHandler
	{	
		/**
		 * This method is an interface used in a catch clause that the argument is instance of this interface
		 * then it is a generalization of exception handling
		 * 
		 * @param t the exception maight be thrown in Kablok
		 * */
		void handleThrowable(Exception t);
	}
}
