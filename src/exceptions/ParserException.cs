using System;
namespace Zenletia.Kablok.Runtime.exceptions
{
	/// <summary> Exception related to everything we can find in the scanner.  This is located below Kablok Exception
	/// intead of over them.
	/// </summary>
    [Serializable()]
	public abstract class ParserException:KablokSystemException
	{
		public ParserException(System.String key, object[]args):base(key, args)
		{
		}
		public override System.String Message
		{
			get
			{
				// Location comes first, e.g. "a.lsp(3,5): ", then the parsing error text, the key
				// and the formatted message.
				return formatLocation() + ": " + MessageStrings.getString("ParsingErrorKey") + " #" + key + ": " + System.String.Format(MessageStrings.getString(key), args);
			}
		}
	}
}
