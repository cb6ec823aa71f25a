using System;
using System.Resources;
using Zenletia.Kablok;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.utils;

namespace Zenletia.Kablok.Runtime.exceptions
{
    /// <summary>Createad to make life much easier</summary>
    [Serializable()]
    public abstract class KablokException : UserThrownKablokException
    {

        /// <summary>
        /// Shared empty argument array for keys whose text takes no format arguments. The one
        /// instance is used by every subclass.
        /// </summary>
        protected static object[] NO_PARAM;

        static KablokException()
        {
            object[] empty = { };
            NO_PARAM = empty;
        }


        /// <summary> key of the message to be show </summary>
        protected string key;


        /// <summary> Location, null if could not be set </summary>
        protected LocationInfo location;

        /// <summary> A file name for the exception. Maybe no loaded file at all </summary>
        protected string fileName;

        /// <summary> Formatting arguments </summary>
        protected object[] args;

        /// <summary>Constructor</summary>
        protected KablokException()
        {
            // Every constructor here chains to UserThrownKablokException(). So type and contents
            // are nil, and the stack trace and caller location are captured now, not when thrown.
            key = null;
            args = null;
            fileName = null;
        }

        /// <summary>General constructor, with a message and no arguments</summary>
        public KablokException(String message)
        {
            // The message text is kept as the key. Message shows it raw rather than looking it up.
            key = message;
            args = null;
            fileName = null;
        }

        /// <summary>General constructor </summary>
        public KablokException(String key, object[] args)
        {
            this.key = key;
            this.args = args;
            fileName = null;
        }

        /// <summary>Answer the message related to the exception</summary>
        override public String Message
        {
            get
            {
                // A null key gives the no-message text instead of an empty suffix.
                if (key == null)
                    return MessageStrings.getString("ErrorKey") + ": " + MessageStrings.getString("NoMessageKey");
                return MessageStrings.getString("ErrorKey") + ": " + key;
            }
        }
        /// <summary>Format the location into something nice </summary>
        virtual protected String formatLocation()
        {
            String un = MessageStrings.getString("UnknownKey");
            // Without a file name the unknown placeholder is used. For example, "a.lsp" at row 3,
            // column 5 gives "a.lsp(3,5)".
            if (fileName != null)
                un = fileName;
            if (location != null)
                return un + '(' + location.row + ',' + location.column + ')';
            // With no location the file name is dropped, and only the no-location text is
            // returned.
            return MessageStrings.getString("NoLocationInfo");
        }

        /// <summary>Answer the key</summary>
        virtual public String getKey()
        {
            return key;
        }

        /// <summary>Answer the associated file name </summary>
        virtual public String getFileName()
        {
            return fileName;
        }

        /// <summary>attach a file name to the exception</summary>
        public void setFileName(String fileName)
        {
            this.fileName = fileName;
        }

        /// <summary> formatting parameters </summary>
        virtual public object[] getArgs()
        {
            return args;
        }

        /// <summary> Set the location info to the exception.</summary>
        public void setLocationInfo(int row, int column, int offset)
        {
            location = new LocationInfo(column, row, offset);
        }

        /// <summary> Set the location info to the exception </summary>
        public void setLocationInfo(LocationInfo location)
        {
            this.location = location;
        }
    }
}
