using System;
using System.Reflection;
using System.Diagnostics;
using System.Text;
using Zenletia.Kablok;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.utils;

namespace Zenletia.Kablok.Runtime.exceptions
{
	/// <summary> Thrown exception by a user. Provides: Message and StackTrace</summary>
	public class UserThrownKablokException:System.Exception
	{
		/// <summary> field type: type of the exception </summary>
		public Sexp type;

		/// <summary> field contents: contents of the exception</summary>
		public Sexp contents;


        private string StackTraceValue;

        /// <summary> Answer the location in code where the Caller function is located, with the following format:
        /// filename(line,column) </summary> 
        protected string CallerLocation;

		///<summary> Constructs a thrown exception with a type and a content. 
		///</summary>
		public UserThrownKablokException(Sexp type, Sexp contents)
        {
			this.type=type;
			this.contents=contents;
            // Both values are captured here, at construction. They point at where the exception
            // was created, not where it was thrown.
            this.InitStackTraceValue();
            this.InitCallerLocationValue();
		}

		///<summary> Constructs a thrown exception with a content and the type being the same object. 
		///</summary>
		public UserThrownKablokException(Sexp type):this(type,type)
		{
		}

		/// <summary> Constructs a thrown exception without type or content. This constructor is used by KablokException.</summary>
		protected UserThrownKablokException():this(Compound.nil)
		{
		}

		/// <summary> Get the usual error message when the throw is not catched. This method is redefined in KablokException.
		/// This method is intended to be overwritten by every user exception class
		/// </summary>
		public virtual System.String getNonCatchedMessage()
		{
			// This is reference equality, not Equals. Only the very same object leaves out the
			// contents part.
			if (Object.ReferenceEquals(contents,type))
			{
				return System.String.Concat("Non catched THROW of ", type);
			}
			else
			{
				return System.String.Concat("Non catched THROW of ", type, ": ", contents);
			}
		}

		/// <summary> Answer my contents </summary>
		public virtual Sexp getContents()
		{
			return contents;
		}

        /// <summary> overwriting Exception.getMessage </summary>
        public override string Message
        {
            get
            {
                return getNonCatchedMessage();
            }
        }

        /// <summary> overwriting Exception.getStackTrace </summary>
        public override string StackTrace
        {
            get
            {
                // An empty captured trace falls back to the runtime trace, e.g. when no frame had
                // line information. That trace is null before the exception is thrown.
                if (this.StackTraceValue != null && !this.StackTraceValue.Equals(""))
                {
                    return this.StackTraceValue;
                }
                return base.StackTrace;
            }
        }

        private void InitStackTraceValue()
        {
            // Skips this method and the constructor that called it. Frames without line
            // information are dropped.
            StackTrace theStackTrace = new StackTrace(2, true);
            StringBuilder result = new StringBuilder();
            for (int index = 0; index < theStackTrace.FrameCount; index++)
            {
                StackFrame frame = theStackTrace.GetFrame(index);
                if (frame.GetFileLineNumber() != 0)
                {
                    String filename = frame.GetFileName();
                    if (filename != null)
                    {
                        // Frames from .lsp files show file and position only. Other frames also
                        // name the method.
                        if (filename.ToLower().EndsWith(".lsp"))
                        {
                            result.AppendFormat("   at {0}({1},{2})\n", filename, frame.GetFileLineNumber(), frame.GetFileColumnNumber());
                        }
                        else
                        {
                            result.AppendFormat("   at {0} in {1}({2},{3})\n", frame.GetMethod().Name, filename, frame.GetFileLineNumber(), frame.GetFileColumnNumber());
                        }
                    }
                }
            }
            this.StackTraceValue = result.ToString();
        }

        private void InitCallerLocationValue()
        {
            // The first frame with both a file and a line becomes the caller location, e.g.
            // "a.lsp(3,5)".
            StackTrace theStackTrace = new StackTrace(2, true);
            for (int index = 0; index < theStackTrace.FrameCount; index++)
            {
                StackFrame frame = theStackTrace.GetFrame(index);
                if (frame.GetFileLineNumber() != 0)
                {
                    System.String filename = frame.GetFileName();
                    if (filename != null)
                    {
                        this.CallerLocation = String.Format("{0}({1},{2})", filename, frame.GetFileLineNumber(), frame.GetFileColumnNumber());
                        return;
                    }
                }
            }
            // Fallback used when no frame carries file and line information.
            this.CallerLocation = "<location unavailable>";
        }

    }
}
