using System;
using Zenletia.Kablok.Runtime.io;

namespace Zenletia.Kablok.Runtime.exceptions
{
	
	/// <summary> Base class of all the exceptions thrown by the scanner (a.k.a. tokenizer)
	/// Here we set the possiblity of repporting also the location of the error, maybe this
	/// should go somewhere else, but we really don't see the point at this moment
	/// </summary>
    public abstract class TokenizerException : KablokSystemException
    {
        /// <summary>
        /// Leaves location and file name unset, so the message ends with the no-location text.
        /// </summary>
        public TokenizerException(String key, object[] args) : base(key, args)
        {
        }
        public TokenizerException(String key, object[] args, object reader, String FileInfo) : base(key, args)
        {
            // Only a reader that tracks position supplies a location. Any other reader leaves it
            // null.
            if (reader is PositionReaderInterface)
            {
                PositionReaderInterface r = (PositionReaderInterface)reader;
                setLocationInfo(r.getLineNumber(), r.getColumnNumber(), r.getOffset());
            }
            setFileName(FileInfo);
        }
        public override String Message
        {
            get
            {
                // Location goes last here, unlike parser errors, e.g. "... #1020: <formatted text>
                // a.lsp(3,5)".
                return MessageStrings.getString("TokenizingErrorKey") + " #" + key + ": " + System.String.Format(MessageStrings.getString(key), args) + ' ' + formatLocation();
            }
        }
    }

	
	/// <summary> Tokenizer exception for illegal characters</summary>
	public class IllegalCharException:TokenizerException
	{
		/// <summary>
		/// The character is passed both as a char and as a string, for {0} and {1}.
		/// </summary>
		public IllegalCharException(char c, System.Object reader, String FileInfo):base("1010", new System.Object[]{c, c.ToString()}, reader, FileInfo)
		{
		}
	}
    /// <summary> Tokenizer exception for incorrect numbers (not valid double, float, integer)</summary>
    public class IncorrectNumericFormatException : TokenizerException
    {
        public IncorrectNumericFormatException(System.String numberString, System.Object reader, String FileInfo)
            : base("1020", new System.Object[] { numberString }, reader, FileInfo)
        {
        }
    }
	
	/// <summary> Tokenizer exception for invalid macro characters</summary>
	/// <version>  30 November 1997
	/// </version>
	public class InvalidMacroCharException:TokenizerException
	{
		/// <summary>
		/// The code is passed both as a char and as its number, e.g. 65 gives 'A' and "65".
		/// </summary>
		public InvalidMacroCharException(int ch, System.Object reader, String FileInfo):base("1000", new System.Object[]{(char) ch, ch.ToString()}, reader, FileInfo)
		{
		}
		/// <summary>
		/// Key 1001 reports a whole element rather than a single character.
		/// </summary>
		public InvalidMacroCharException(System.String element, System.Object reader, String FileInfo):base("1001", new System.Object[]{element}, reader, FileInfo)
		{
		}
	}
	
	/// <summary> Exception thrown when nothing matching can be read in the stream.</summary>
	/// <version>  30 November 1997
	/// </version>
	public class UnexpectedEOFException:TokenizerException
	{
		/// <summary>
		/// Takes no format arguments. Only the reader position tells where the input ended.
		/// </summary>
		public UnexpectedEOFException(System.Object reader, String FileInfo):base("1030", NO_PARAM, reader, FileInfo)
		{
		}
	}
	
	public class InvalidUnicodeStringException:TokenizerException
	{
		/// <summary>
		/// Key 1040. The offending string is the only format argument.
		/// </summary>
		public InvalidUnicodeStringException(System.String theString, PushbackPositionReader reader, String FileInfo):base("1040", new System.Object[]{theString}, reader, FileInfo)
		{
		}
	}


    [Serializable()]
    public class SyntaxException:ParserException
	{
		/// <summary>
		/// Key 2010 takes no format arguments. Location and file name are set afterwards.
		/// </summary>
		public SyntaxException(Zenletia.Kablok.Runtime.utils.LocationInfo location, String FileInfo):base("2010", NO_PARAM)
		{
			setLocationInfo(location);
			setFileName(FileInfo);
		}
	}
}
