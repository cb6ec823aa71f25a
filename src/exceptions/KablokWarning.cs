/*
 * Writes a warning to standard error: the localized warning label, "#" and the key, then the key's
 * message template formatted with args.
 */
using System;

namespace Zenletia.Kablok.Runtime.exceptions
{
    public abstract class KablokWarning
    {
        public static void Warning(string key, object[] args)
        {
            Console.Error.WriteLine(MessageStrings.getString("WarningKey") + " #" + key + ": " +
                                    String.Format(MessageStrings.getString(key), args));
        }
	
    }
}
