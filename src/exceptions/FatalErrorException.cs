using System;
namespace Zenletia.Kablok.Runtime.exceptions
{
    // This exceptions are reported as fatal errors.
	public class FatalErrorException:System.Exception
	{
		/// <summary> Fatal error message </summary>
		protected System.String exceptionMessage;
		/// <summary>
		/// Not part of the Kablok hierarchy, so a catch of UserThrownKablokException does not catch
		/// it.
		/// </summary>
		public FatalErrorException(System.String message)
		{
			exceptionMessage = message;
		}
		override public System.String Message
		{
			get
			{
				return MessageStrings.getString("FatalErrorKey") + ": " + exceptionMessage;
			}
			
		}
	}
}
