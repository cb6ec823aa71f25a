using System;
using System.Resources;
 
namespace Zenletia.Kablok.Runtime.exceptions
{
	/// <summary> Class to handle all different message stings.</summary>
	public class MessageStrings
	{
		/// <summary> All the message formats are located here </summary>
		public static System.Resources.ResourceManager intlstrings;
		
		/// <summary>
		/// Resources are looked up under the base name "Kablok.Runtime" in this assembly. A missing
		/// resource surfaces only when getString is called.
		/// </summary>
		static MessageStrings()
		{
			// Initialize the resource manager
			intlstrings = new ResourceManager("Kablok.Runtime", typeof(MessageStrings).Assembly);
		}
		
		/// <summary> Answer a message from the message resources of this assembly
		/// </summary>
		public static System.String getString(System.String key)
		{
			// Exceptions pass through unchanged. GetString answers null for a key that is not
			// present.
			try
			{
				return intlstrings.GetString(key);
			}
			catch
			{
				throw;
			}
		}
	}
}
