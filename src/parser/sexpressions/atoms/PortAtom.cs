using System;
using System.Text;
using System.IO;
using System.Globalization;

using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.io;
using Zenletia.Kablok.Runtime.exceptions;

namespace Zenletia.Kablok.Runtime.parser.sexpressions.atoms
{
	[Serializable()]
	public class PortAtom:Atom
	{

		/// <summary>
		/// Flag values: IO is 3, meaning both INPUT and OUTPUT bits are set.
		/// </summary>
		public enum Direction     
		{
			INPUT = 1,
			OUTPUT = 2,
			IO = INPUT | OUTPUT
		};

		
		
		public PortAtom(string filename, Direction mode, String encoding)
		{
			this.filename = filename;
			this.closed = false;

			object [] parms;
			switch (mode)
			{
				case Direction.INPUT:
					// An input file must already exist. Error 3315 is raised before any reader is
					// opened.
					if (!new FileInfo (filename).Exists ) 
					{
						parms = new object [] { filename, "Unknown" } ;
						throw new IOPortException ( "3315" , parms, true );
					}
					
					direction = Direction.INPUT;
					if (encoding == null)
						inStream = new NamedBufferedReader(filename);
					else
						inStream = new NamedBufferedReader(filename, Encoding.GetEncoding(encoding));
					break;

				case Direction.OUTPUT:
					// Creates missing directories and an empty file before the stream is opened.
					validateOutFile(filename);
					direction = Direction.OUTPUT;
					// A null encoding falls back to the current culture's ANSI code page.
					// FileMode.Create truncates an existing file, and FileShare.ReadWrite lets
					// other handles open it meanwhile.
					Encoding outEncoding = (encoding == null) ? Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.ANSICodePage) : Encoding.GetEncoding(encoding);
					FileStream ofs = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);					
					outStream = new StreamWriter(ofs, outEncoding);
					break;

				case Direction.IO:
					validateOutFile(filename);
					Encoding ioEncoding = (encoding == null) ? Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.ANSICodePage) : Encoding.GetEncoding(encoding);
					// OpenOrCreate keeps existing content. The reader and writer share one
					// FileStream, so they also share its position.
					FileStream fs = new FileStream(filename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);					
					outStream = new StreamWriter(fs, ioEncoding);
					inStream = new StreamReader(fs, ioEncoding);
					
					direction = Direction.IO;
					break;
			
				default:
					// Reached only for values outside the three defined flags, for example an int
					// cast to Direction.
					throw new UnknownErrorException ("InvalidPortDefinitionError");
					
			}
		}

		public PortAtom(string filename, Direction mode) : this(filename, mode, null)
		{
		}
		
		/// <summary>
		/// Only outStream is set whatever direction is passed, so inStream stays null here.
		/// </summary>
		public PortAtom (System.IO.Stream output, PortAtom.Direction direction)
		{
			closed = false;
			this.direction = direction;
			stdout = false;
			stdin = false;
			this.outStream = new StreamWriter(output, Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.ANSICodePage));
		}

		// Istream input
		public PortAtom (System.IO.TextReader input)
		{
			// Console.In is flagged so that close() leaves it open.
			stdin = (input == Console.In);
			this.closed = false;
			direction = Direction.INPUT;
			this.inStream = input;
		}

		
		// Ostream output
		public PortAtom (System.IO.TextWriter output)
		{
			closed = false;
			direction = Direction.OUTPUT;
			stdout = (output == Console.Out);
			this.outStream = output;
		}


		/// <summary>
		/// Creates a new outout port with a specific encoding
		/// </summary>
		public PortAtom (System.IO.Stream output , String encoding, PortAtom.Direction direction)
		{
			closed = false;

			this.direction = direction;
			
			stdout = false;

			try
			{
				// Only IOException is translated here. Other exceptions from the encoding lookup
				// propagate unchanged.
				this.outStream = new StreamWriter(output, Encoding.GetEncoding(encoding));
			}
			catch (IOException e)
			{
				throw new UnknownErrorException (e.ToString());
			}
		}

		
		// constructor I/O redirection for exec
		public  PortAtom (System.IO.Stream input, System.IO.Stream output)
		{
			closed = false;
			direction = Direction.IO;
			stdin = false;
			stdout = false;
			this.outStream = new StreamWriter(output, Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.ANSICodePage));
			this.inStream = new StreamReader(input, Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.ANSICodePage));
		}

		/// <summary>
		/// Console streams are never closed. Dropping the parser and setting closed makes a later
		/// parse fail with 3340.
		/// </summary>
		public virtual void close()
		{
			if ((this.outStream != null) && (!stdout))
				outStream.Close();
			if ((this.inStream != null) && (!stdin))
				inStream.Close();
			this.parser = null;
			closed = true;
		}

		public override System.String ToString()
		{
			// Format is "#<", the optional filename and a space, then the stream text, then ">".
			// IO ports put a space between reader and writer.
			System.Text.StringBuilder r = this.closed ? new System.Text.StringBuilder("#<Closed Stream ") : new System.Text.StringBuilder("#<");
			if (this.filename != null)
			{
				r.Append(this.filename);
				r.Append(' ');
			}
			switch (this.direction)
			{
				
				case Direction.INPUT:
					
					if (this.inStream != null)
						r.Append(inStream.ToString());
					break;
				
				case Direction.OUTPUT:
					if (this.outStream != null)
						r.Append(outStream.ToString());
					break;
				
				case Direction.IO:
					if (this.inStream != null)
						r.Append(inStream.ToString());
					r.Append(' ');
					if (this.outStream != null)
						r.Append(outStream.ToString());
					break;
				
				default:
					throw new FatalErrorException ("Unknown port direction: " + this.direction);
				
			}
			return r.Append('>').ToString();
		}

		/// <summary>
		/// Mirrors ToString; the two must be changed together.
		/// </summary>
		public override void  printObject(TextWriter port)
		{
			if (this.closed)
				port.Write("#<Closed Stream ");
			else
				port.Write("#<");
			if (this.filename != null)
			{
				port.Write(this.filename);
				port.Write(' ');
			}
			switch (this.direction)
			{
				
				case Direction.INPUT:
					if (this.inStream != null)
						port.Write(inStream.ToString());
					break;
				
				case Direction.OUTPUT:
					if (this.outStream != null)
						port.Write(outStream.ToString());
					break;
				
				case Direction.IO:
					if (this.inStream != null)
						port.Write(inStream.ToString());
					port.Write(' ');
					if (this.outStream != null)
						port.Write(outStream.ToString());
					break;
				
				default:
					throw new FatalErrorException ("Unknown port direction: " + this.direction);
				
			}
			port.Write('>');
		}

		/// <summary> reads a character . 
		/// 
		/// </summary>
		public virtual Sexp read()
		{
			// Read returns -1 at end of input, which maps to EOF_OBJECT rather than a character.
			int character = this.inStream.Read();
			if (character == - 1)
				return SymbolTable.EOF_OBJECT;
			else
				return new CharacterAtom((char)character);
		}

		/// <summary>
		/// Like read, but the character is not consumed.
		/// </summary>
		public virtual Sexp Peek() 
		{
			int character = this.inStream.Peek();
			if (character == - 1)
				return SymbolTable.EOF_OBJECT;
			else
				return new CharacterAtom((char) character);
		}

		/// <summary> writes a string .
		/// </summary>
		/// <param name="s">the string to write
		/// </param>
		public virtual void write(System.String s)
		{
			// Not flushed, unlike write(Flowable).
			this.outStream.Write(s);
		}

		/// <summary> writs a flowable.
		///
		/// Notice that the stream is flushed after write. 
		/// </summary>
		/// <param name="f">the flowable to write
		/// </param>
		public virtual void  write(Flowable f)
		{
			f.printObject(this.outStream);
			this.outStream.Flush();
		}

		public virtual void  newLine()
		{
			outStream.WriteLine();
		}

		public override Atom typeOf()
		{
			return Sexp.SS_PORT;
		}

		public Direction getDirection()
		{
			return direction;
		}

		/// <summary>
		/// Returns the input stream associated with this object as a reader
		/// </summary>
		/// <returns>TextReader input</returns>
		public TextReader getAsReader()
		{
			return inStream;
		}

		/// <summary>
		/// Returns the output strem associated with this object as a writer
		/// </summary>
		/// <returns>TextWriter output</returns>
		public TextWriter getAsWriter()
		{
			return outStream;
		}


		public System.String getFilename()
		{
			if (filename == null)
				return "<unspecified>";
			else
				return filename;
		}



		/// <summary>
		/// IO and disposed-object errors from close are ignored here, so the finalizer does not
		/// throw them.
		/// </summary>
		~PortAtom()
		{
			try
			{
				this.close();
				this.outStream = null;
				this.inStream = null;
				this.filename = null;
			}
			catch (IOException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
		}
		/// <summary>
		/// Tranfers to KParser the control of returning the next Sexpression.
		/// Takes Care of creating the parser if is necesary.
		/// </summary>
		/// <returns>The next Sexpression</returns>
		public virtual Sexp parse(Globals globals)
		{
			object [] parms;

			if (closed) 
			{
				parms = new object [] { filename };
				throw new IOPortException ( "3340",  parms , true );
			}
			try
			{
				// The parser is created on the first parse and reused afterwards, so its
				// read-ahead state carries over between calls.
				if(parser == null)
					parser = new KParser(this.inStream, globals);
			}
			catch(IOException)
			{
				parms = new object [] { filename };
				throw new IOPortException ( "3365" , parms, true );
			}
				
			Sexp retValue = parser.parse();

			// A null from the parser means end of input.
			if (retValue == null)
				return SymbolTable.EOF_OBJECT;
			else
				return retValue;
		}
		
		public override bool equal(Sexp eqto)
		{
			return eq(eqto);
		}

		public override bool equalp(Sexp eqto)
		{
			return this == eqto;
		}

		public static void  validateOutFile(String fullPathname) 
		{
			FileInfo f = new FileInfo(fullPathname) ;
			// A path with no directory part, such as a root, creates nothing.
			if (f.Directory != null) 
			{
				String dir = f.Directory.FullName;
				if (!f.Exists)
				{
					Directory.CreateDirectory(dir);
					f.Create().Close();
				}
			}
		}

		public virtual bool isClosed()
		{
			return closed;
		}

		public virtual bool canClose()
		{
			// Console-backed ports cannot be closed.
			return !(this.stdin || this.stdout);
		}

		private PortAtom.Direction direction;
		protected System.String filename;

		/// <summary>
		/// outstream is for an I/O port, where it stores the Output   port. 
		/// For an output port, only outstream is used. For an input port, only 
		/// instream is used.
		/// </summary>		
		[NonSerializedAttribute()]
		protected TextWriter outStream = null;

		/// <summary>
		/// instream is for an I/O port, where it stores the Input port. 
		/// For an input port, only instream is used. For an output port, only 
		/// outstream is used.
		/// </summary>		
		[NonSerializedAttribute()]
		protected TextReader inStream = null;
		
		
		/// <summary>
		/// Starts true; every constructor sets it to false.
		/// </summary>
		protected bool closed = true;
		
		private bool stdin = false;
		private bool stdout = false;
		
		/// <summary>
		/// It stores an instance of the parser to be used specifically for this file
		/// </summary>
		protected FileParserInterface parser = null;

	}
}
