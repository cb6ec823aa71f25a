using System;
namespace Zenletia.Kablok.Runtime.exceptions
{
	/// <summary> This exception is thrown when EXIT is called or when the prompt must be terminated</summary>
	public class StopExecutionException:System.Exception
	{
	}
}
