using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Reflection;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.io;
using Zenletia.Kablok.Runtime.parser;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.utils;
using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;

namespace Zenletia.Kablok.Runtime.evaluator.primitives
{
	/// <summary> This class contains the ports' functions of the kablok language.</summary>
	[Serializable]
	public class PortsFunctions : FunctionGroup
	{
		/// <summary> Constructs the PortsFunctions and fills the
		/// functionTable.
		/// </summary>
		/// <param name="globals">The kablok's globals.</param>
		public PortsFunctions(Globals globals)
		{
			// The table holds one instance of each primitive. Those that need interpreter state
			// receive globals here.
			functionTable = new PrimitiveFunction[]
			{
				new CallWithInputFile(globals),
				new CallWithOutputFile(globals),
				new InputPortP(),
				new OutputPortP(),
				new ProbeFile(),
				new RenameFile(),
				new CurrentInputPort(globals),
				new CurrentOutputPort(globals),
				new OpenInputFile(),
				new OpenOutputFile(),
				new CloseInputPort(),
				new CloseOutputPort(),
				new EofObjectP(),
				new ReadFromString(globals),
				new Read(globals),
				new ReadChar(globals),
				new PeekChar(globals),
				new Write(globals),
				new Display(globals),
				new Newline(globals),
				new WriteChar(globals),
				new Format(globals),
				new Load(globals),
				new KablokMakeFileP(),
				new Close(),
				new LoadCompiled(globals)
			};
			this.globals = globals;
		}
		
		/// <summary>
		/// Opens the named file as an input port, calls the procedure with it, and closes the port
		/// afterwards.
		/// </summary>
		[Serializable]
		private sealed class CallWithInputFile : PrimitiveFunction
		{
			private Globals globals;

			public CallWithInputFile(Globals globals)
			{
				this.globals = globals;
				// Two arguments are required, the file name and the procedure, plus one optional
				// file type string.
				parameters = 2;
				opParameters = 1;
			}

			/// <summary> This function accepts a file as a parameter and
			/// procedure is called with the port as the argument.
			/// When procedure returns, the port is closed automatically.
			/// The value returned is the value returned by procedure with theinputPort pot as its argument.
			/// </summary>
			/// <param name="args">The procedure's name and its ports.</param>
			/// <param name="exp">The expression containing this procedure.</param>
			/// <returns> the value returned by procedure with theinputPort pot as
			/// its argument.
			/// </returns>
            public override Flowable apply(Compound args, Flowable exp)
            {
				// Arguments are checked before any port is opened, so a type error leaves nothing
				// open.
				if (!(args.getCar() is StringAtom))
                {
					throw new InvalidParameterTypeException(exp, args.getCar());
				}

				if (!(args.getCdr().getCar() is ClosureAtom))
                {
					throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
				}

				Sexp filetype;
				// The file type is optional. When it is absent, the two-argument PortAtom
				// constructor is used.
				if (args.getCdr().getCdr() != Compound.nil)
                {
					filetype = args.getCdr().getCdr().getCar ();

					if (!(filetype is StringAtom))
                    {
						throw new InvalidParameterTypeException(exp, filetype);
					}
				}
                else
                {
					filetype = Compound.nil;
				}
				try
				{
					PortAtom port;
					if (filetype == Compound.nil)
                    {
						port = new PortAtom(((StringAtom) args.getCar ()).toUnquotedString(), PortAtom.Direction.INPUT);
                    }
					else
                    {
						port = new PortAtom(((StringAtom) args.getCar()).toUnquotedString(),
						                    PortAtom.Direction.INPUT,
						                    ((StringAtom) filetype).toUnquotedString());
					}
					// finally closes the port whether the procedure returns or throws. A port the
					// procedure keeps is therefore already closed once this call ends.
					try
					{
						// The port is passed to the procedure as a one-element argument list.
						return ((ClosureAtom) args.getCdr().getCar()).apply(new Compound (port, Compound.nil), exp, globals);
					}
					finally
					{
						port.close();
					}
				}
				catch (KablokException theKablokException)
				{
					// Interpreter exceptions are rethrown unchanged.
					throw theKablokException;
				}
				catch (UserThrownKablokException theUserThrownKablokException)
				{
					throw theUserThrownKablokException;
				}
				catch (System.ArgumentException e)
				{
					// An ArgumentException is reported with the file type text and the expression.
					// This applies whether it comes from creating the port or from the procedure
					// itself, since the try covers both.
					string id = "3465";
					object[] theParameters = new object[]{filetype.toUnquotedString(), exp};
					throw new IOPortException(id, theParameters, true);
				}
				catch
				{
					throw;
				}
			}

			public override System.String ToString()
			{
				return "call-with-input-file";
			}
		}
		
		/// <summary>
		/// Output counterpart of call-with-input-file, with the same argument rules, closing and
		/// error reporting.
		/// </summary>
		[Serializable]
		private sealed class CallWithOutputFile : PrimitiveFunction
		{
			private Globals globals;

			public CallWithOutputFile(Globals globals)
			{
				this.globals = globals;
				parameters = 2;
				opParameters = 1;
			}

			/// <summary> This functions provides a writeable port for a file referenced by filename.
			/// If file does not exist, a new file is created.
			/// If file exists, it will be truncated to zero bytes (re-written if necessary).
			/// When procedure returns, the port is closed automatically.
			/// The value returned is the value returned by procedure with theoutputPort pot as its argument.
			/// </summary>
			/// <param name="args">The procedure's name and its ports.</param>
			/// <param name="exp">The expression containing this procedure.</param>
			/// <returns> the value returned by procedure with theoutputPort pot as
			/// its argument.
			/// </returns>
            public override Flowable apply(Compound args, Flowable exp)
            {
				if (!(args.getCar() is StringAtom))
                {
					throw new InvalidParameterTypeException(exp, args.getCar());
				}

				if (!(args.getCdr().getCar() is ClosureAtom))
                {
					throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
				}

				Sexp filetype;
				if (args.getCdr().getCdr() != Compound.nil)
                {
					filetype = args.getCdr().getCdr().getCar ();
					if (!(filetype is StringAtom))
                    {
						throw new InvalidParameterTypeException(exp, filetype);
					}
				}
                else
                {
					filetype = Compound.nil;
				}
				try
				{
					PortAtom port;
					if (filetype == Compound.nil)
                    {
						port = new PortAtom(((StringAtom) args.getCar()).toUnquotedString(),
						                    PortAtom.Direction.OUTPUT);
                    }
					else
                    {
						port = new PortAtom(((StringAtom) args.getCar()).toUnquotedString(),
						                    PortAtom.Direction.OUTPUT,
						                    ((StringAtom) filetype).toUnquotedString());
					}
					// The port is closed in finally whether the procedure returns or throws.
					try
					{
						return ((ClosureAtom) args.getCdr().getCar()).apply(new Compound (port, Compound.nil), exp, globals);
					}
					finally
					{
						port.close();
					}
				}
				catch (KablokException theKablokException)
				{
					throw theKablokException;
				}
				catch (UserThrownKablokException theUserThrownKablokException)
				{
					throw theUserThrownKablokException;
				}
				catch (System.ArgumentException e)
				{
					string id = "3465";
					Object[] theParameters = new object[]{filetype.toUnquotedString(), exp};
					throw new IOPortException(id, theParameters, true);
				}
				catch
				{
					throw;
				}
			}

			public override System.String ToString()
			{
				return "call-with-output-file";
			}
		}
		
		[Serializable]
		private sealed class InputPortP : PrimitiveFunction
		{
			public InputPortP()
			{
				parameters = 1;
				opParameters = 0;
			}
			/// <summary> return #t if theobject is an input port, otherwise returns #f.</summary>
			/// <param name="args">The list containing the port object.</param>
			/// <param name="exp">The expression containing this procedure.</param>
			/// <returns> True if the object is input port, otherwise returns False.
			/// </returns>
            public override Flowable apply(Compound args, Flowable exp)
            {
				// Anything that is not a port gives #f rather than an error. An IO port also gives
				// #f, since only the input direction counts.
				if (!(args.getCar() is PortAtom) ||
					((PortAtom)args.getCar()).getDirection() != PortAtom.Direction.INPUT)
                {
					return Globals.FALSE;
				}
				return Globals.TRUE;
			}

			public override System.String ToString()
			{
				return "input-port?";
			}
		}
		[Serializable]
		private sealed class OutputPortP : PrimitiveFunction
		{
			public OutputPortP()
			{
				parameters = 1;
				opParameters = 0;
			}

			/// <summary> return #t if theobject is an output port, otherwise returns #f.</summary>
			/// <param name="args">The list containing the port object.</param>
			/// <param name="exp">The expression containing this procedure.</param>
			/// <returns> True if the object is output port, otherwise returns False.
			/// </returns>
            public override Flowable apply(Compound args, Flowable exp)
            {
				// Anything that is not a port gives #f. An IO port also gives #f, since only the
				// output direction counts.
				if (!(args.getCar() is PortAtom) ||
					((PortAtom)args.getCar()).getDirection() != PortAtom.Direction.OUTPUT)
                {
					return Globals.FALSE;
				}
				return Globals.TRUE;
			}

			public override System.String ToString()
			{
				return "output-port?";
			}
		}
		[Serializable]
		private sealed class ProbeFile : PrimitiveFunction
		{
			public ProbeFile()
			{
				parameters = 1;
				opParameters = 0;
			}
			///
			/// <summary> Checks whether the file exists.
			/// Can accept a file atom or port atom as an argument.
			/// </summary>
			/// <param name="args">List containing the filename or portname.</param>
			/// <param name="exp">The expression containing this procedure.</param>
			/// <returns> True if the file exists, otherwise returns False.
			/// </returns>
            public override Flowable apply(Compound args, Flowable exp)
            {
				FileInfo file;
				Sexp filename = args.getCar();
				if (filename is PortAtom)
                {
					string name = ((PortAtom) filename).getFilename();
					// A port without a real file name answers #f without touching the file system.
					if (!name.Equals("<unspecified>"))
                    {
						file = new FileInfo(name);
					}
                    else
                    {
						return Globals.FALSE;
					}
				}
                else if (filename is StringAtom)
                {
					file = new FileInfo(filename.toUnquotedString());
				}
                else
                {
					throw new InvalidParameterTypeException(exp, filename);
				}

				// FileInfo.Exists is false for directories and for paths it cannot check, so those
				// also answer #f.
				if (!file.Exists)
                {
					return Globals.FALSE;
				}
				return Globals.TRUE;
			}

			public override System.String ToString()
			{
				return "probe-file";
			}
		}
		
		[Serializable]
		private sealed class RenameFile : PrimitiveFunction
		{
			public RenameFile()
			{
				parameters = 2;
				opParameters = 0;
			}

			/// <summary> This function receives two files and allows you to
			/// change the name of a file.
			/// If the second filename already exists, the procedure fails.
			/// </summary>
			/// <param name="args">List containing the two files.</param>
			/// <param name="exp">The expression containing this procedure.</param>
			/// <returns> The changed file.
			/// </returns>
            public override Flowable apply(Compound args, Flowable exp)
            {
				FileInfo oldFile, newFile;
				Flowable result;
				if (args.getCar() is StringAtom)
                {
					oldFile = new FileInfo(args.getCar().toUnquotedString());
					// The source's existence is checked before the second argument's type, so a
					// missing source is reported first.
					if (!oldFile.Exists)
                    {
						string id = "3315";
						object[] theParameters = new object[]{oldFile, exp};
						throw new PrimitiveFunctionException(id, theParameters, true); 
					}
				}
                else
                {
					throw new InvalidParameterTypeException(exp, args.getCar());
				}
				
				if (args.getCdr().getCar() is StringAtom)
                {
					newFile = new FileInfo (args.getCdr().getCar().toUnquotedString());

					try
					{
						// MoveTo raises IOException when the target already exists, among other
						// cases. Only IOException is translated here, so other failures such as
						// denied access pass through as .NET exceptions.
						oldFile.MoveTo (newFile.FullName);
						// The result is the target's full path as a string.
						result = new StringAtom (newFile.FullName);
					}
					catch (System.IO.IOException) 
					{
						string id = "3300";
						object[] theParameters = new object[]{oldFile, newFile};
						throw new PrimitiveFunctionException(id, theParameters, true); 
					}
				}
                else
                {
					throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
				}


				return result;
			}

            public override System.String ToString()
            {
                return "rename-file";
            }
        }
		
		[Serializable]
		private sealed class CurrentInputPort : PrimitiveFunction
		{
			private Globals globals;

			public CurrentInputPort(Globals globals)
			{
				this.globals = globals;
				parameters = 0;
				opParameters = 0;
			}
			/// <summary> Return the console input port.</summary>
			/// <param name="args">List it is supost to contain nothing.</param>
			/// <param name="exp">The expression containing this procedure.</param>
			/// <returns> The CURRENT INPUT PORT.
			/// </returns>
			public override Flowable apply(Compound args, Flowable exp)
			{
				// The globals field is read on every call, so a rebound current input port is seen
				// at once.
				return globals.CURRENT_INPUT_PORT;
			}

			public override System.String ToString()
			{
				return "current-input-port";
			}
		}

		[Serializable]
		private sealed class CurrentOutputPort : PrimitiveFunction
		{
			private Globals globals;

			public CurrentOutputPort(Globals globals)
			{
				this.globals = globals;
				parameters = 0;
				opParameters = 0;
			}
			/// <summary> Return the console output port.</summary>
			/// <param name="args">List it is supost to contain nothing.</param>
			/// <param name="exp">The expression containing this procedure.</param>
			/// <returns> The CURRENT OUTPUT PORT.
			/// </returns>
			public override Flowable apply(Compound args, Flowable exp)
			{
				// The globals field is read on every call, so a rebound current output port is
				// seen at once.
				return globals.CURRENT_OUTPUT_PORT;
			}

			public override System.String ToString()
			{
				return "current-output-port";
			}
		}
		
		[Serializable]
		private sealed class OpenInputFile : PrimitiveFunction
		{
			public OpenInputFile()
			{
				parameters = 1;
				opParameters = 1;
			}

			/// <summary> This functions provides a readable port for a file referenced by filename.</summary>
			/// <param name="args">The list containing the filename and direction.</param>
			/// <param name="exp">The expression containing this procedure.</param>
			/// <returns> The new port.
			/// </returns>
            public override Flowable apply(Compound args, Flowable exp)
            {
				Sexp filename = args.getCar();
				Sexp filetype;
				// The file type is the second argument here, because only one argument is
				// required.
				if (args.getCdr() != Compound.nil)
                {
					filetype = args.getCdr().getCar();
					if (!(filetype is StringAtom))
                    {
						throw new InvalidParameterTypeException(exp, filetype);
					}
				}
                else
                {
					filetype = Compound.nil;
				}
				Flowable result;
				try
				{
					// A string names a file to open, and a closed port is reopened on its file
					// name. An open port is refused.
					if (filename is StringAtom)
                    {
						if (filetype == Compound.nil)
                        {
							result = new PortAtom(filename.toUnquotedString(), PortAtom.Direction.INPUT);
                        }
						else
                        {
							result = new PortAtom(filename.toUnquotedString(),
							                      PortAtom.Direction.INPUT, 
							                      ((StringAtom) filetype).toUnquotedString());
						}
					}
                    else if (args.getCar() is PortAtom)
                    {
						if (((PortAtom) args.getCar()).isClosed())
                        {
							if (filetype == Compound.nil)
                            {
								result = new PortAtom(((PortAtom) args.getCar()).getFilename(),
								                      PortAtom.Direction.INPUT);
                            }
							else
                            {
								result = new PortAtom(((PortAtom) args.getCar()).getFilename(),
								                      PortAtom.Direction.INPUT, 
								                      ((StringAtom) filetype).toUnquotedString());
							}
						}
                        else
                        {
									string id = "3335";
									object[] theParameters = new object[]{((PortAtom) args.getCar()).getFilename()};
									throw new IOPortException(id, theParameters, true);
						}
					}
                    else
                    {
						throw new InvalidParameterTypeException(exp, args.getCar());
					}
				}
				catch (KablokException theKablokException)
				{
					throw theKablokException;
				}
				catch (UserThrownKablokException theUserThrownKablokException)
				{
					throw theUserThrownKablokException;
				}
				catch (System.ArgumentException e)
				{
					string id = "3465";
					Object[] theParameters = new object[]{filetype.toUnquotedString(), exp};
					throw new IOPortException(id, theParameters, true);
				}
				catch
				{
					throw;
				}
				// Every branch above either assigns result or throws.
				return result;
			}

			public override System.String ToString()
			{
				return "open-input-file";
			}
		}
		[Serializable]
		private sealed class OpenOutputFile : PrimitiveFunction
		{
			public OpenOutputFile()
			{
				parameters = 1;
				opParameters = 1;
			}

			///<summary> This functions provides a writeable port for a file referenced by filename.
			/// If file does not exist, a new file is created.
			/// If file exists, it will be truncated to zero bytes (re-written if necessary).
			/// </summary>
			/// <param name="args">The list containing the filename and direction.</param>
			/// <param name="exp">The expression containing this procedure.</param>
			/// <returns> The new port.
			/// </returns>
            public override Flowable apply(Compound args, Flowable exp)
            {
				Sexp filename = args.getCar();
				Sexp filetype;
				if (args.getCdr() != Compound.nil)
                {
					filetype = args.getCdr().getCar();
					if (!(filetype is StringAtom))
                    {
						throw new InvalidParameterTypeException(exp, filetype);
					}
				}
                else
                {
					filetype = Compound.nil;
				}
				Flowable result;
				try
				{
					if (filename is StringAtom)
                    {
						if (filetype == Compound.nil)
                        {
							result = new PortAtom(((StringAtom) args.getCar()).toUnquotedString(), PortAtom.Direction.OUTPUT);
                        }
						else
                        {
							result = new PortAtom(((StringAtom) args.getCar()).toUnquotedString(),
							                      PortAtom.Direction.OUTPUT, 
							                      ((StringAtom) filetype).toUnquotedString());
						}
					}
                    else if (filename is PortAtom)
                    {
						// A closed port is reopened for output on its file name. An open port is
						// refused.
						if (((PortAtom) filename).isClosed())
                        {
							if (filetype == Compound.nil)
                            {
								result = new PortAtom(((PortAtom) args.getCar()).getFilename(),
								                      PortAtom.Direction.OUTPUT);
                            }
							else
                            {
								result = new PortAtom(((PortAtom) args.getCar()).getFilename(),
								                      PortAtom.Direction.OUTPUT, 
								                      ((StringAtom) filetype).toUnquotedString());
							}
						}
                        else
                        {
									string id = "3335";
									object[] theParameters = new object[]{((PortAtom) args.getCar()).getFilename()};
									throw new IOPortException(id, theParameters, true);
						}
					}
                    else
                    {
						throw new InvalidParameterTypeException(exp, args.getCar());
					}
				}
				catch (KablokException theKablokException)
				{
					throw theKablokException;
				}
				catch (UserThrownKablokException theUserThrownKablokException)
				{
					throw theUserThrownKablokException;
				}
				catch (System.ArgumentException e)
				{
					string id = "3465";
					Object[] theParameters = new object[]{filetype.toUnquotedString(), exp};
					throw new IOPortException(id, theParameters, true);
				}
				catch
				{
					throw;
				}
				return result;
			}

			public override System.String ToString()
			{
				return "open-output-file";
			}
		}
		
		[Serializable]
		private sealed class CloseInputPort : PrimitiveFunction
		{
			public CloseInputPort()
			{
				parameters = 1;
				opParameters = 0;
			}
			/// <summary> Closes the port.</summary>
			/// <param name="args">List containing the port to close.</param>
			/// <param name="exp">The expression containing this procedure.</param>
			/// <returns> True if goes well.
			/// </returns>
            public override Flowable apply(Compound args, Flowable exp)
            {
				// The direction is not checked, so close-input-port, close-output-port and close
				// all accept any port. Only IOException is translated.
				if (!(args.getCar() is PortAtom))
                {
					throw new InvalidParameterTypeException(exp, args.getCar());
				}
				try
				{
					((PortAtom) args.getCar()).close();
				}
				catch (System.IO.IOException e)
				{
					string id = "3345";
					Object[] theParameters = new object[]{((PortAtom) args.getCar()).getFilename()};
					throw new IOPortException(id, theParameters, true); 
				}
				return Globals.TRUE;
			}

			public override System.String ToString()
			{
				return "close-input-port";
			}
		}
		
		[Serializable]
		private sealed class CloseOutputPort : PrimitiveFunction
		{
			public CloseOutputPort()
			{
				parameters = 1;
				opParameters = 0;
			}

			/// <summary> Closes the port.</summary>
			/// <param name="args">List containing the port to close.</param>
			/// <param name="exp">The expression containing this procedure.</param>
			/// <returns> True if goes well.
			/// </returns>
            public override Flowable apply(Compound args, Flowable exp)
            {
				// The direction is not checked, so this closes input ports too.
				if (!(args.getCar() is PortAtom))
                {
					throw new InvalidParameterTypeException(exp, args.getCar());
				}
				try
				{
					((PortAtom) args.getCar()).close();
				}
				catch (System.IO.IOException e)
				{
					string id = "3345";
					Object[] theParameters = new object[]{((PortAtom) args.getCar()).getFilename()};
					throw new IOPortException(id, theParameters, true);
				}
				return Globals.TRUE;
			}

			public override System.String ToString()
			{
				return "close-output-port";
			}
		}
		
		[Serializable]
		private sealed class Close : PrimitiveFunction
		{
			public Close()
			{
				parameters = 1;
				opParameters = 0;
			}

			/// <summary> Closes the port.</summary>
			/// <param name="args">List containing the port to close.</param>
			/// <param name="exp">The expression containing this procedure.</param>
			/// <returns> True if goes well.
			/// </returns>
			public override Flowable apply(Compound args, Flowable exp)
			{
				if (!(args.getCar() is PortAtom))
				{
					throw new InvalidParameterTypeException(exp, args.getCar());
				}
				try
				{
					((PortAtom) args.getCar()).close();
				}
				catch (System.IO.IOException e)
				{
					// This behaves like close-input-port, but reports through
					// PrimitiveFunctionException with the port itself rather than its file name.
					string id = "3230";
					Object[] theParameters = new object[]{args.getCar()};
					throw new PrimitiveFunctionException(id, theParameters, true);
				}
				return Globals.TRUE;
			}

			public override System.String ToString()
			{
				return "close";
			}
		}
		
		[Serializable]
		private sealed class EofObjectP : PrimitiveFunction
		{
			public EofObjectP()
			{
				parameters = 1;
				opParameters = 0;
			}

			///<summary> return #t if theobject is the end of file object, otherwise returns #f.</summary>
			/// <param name="args">List containing the atom.</param>
			/// <param name="exp">The expression containing this procedure.</param>
			/// <returns> True if the object is the end of file object, otherwise returns False.
			/// </returns>
            public override Flowable apply(Compound args, Flowable exp)
            {
				// This is a reference comparison against the one shared EOF object. Every other
				// value, port or not, gives #f.
				if (args.getCar() != SymbolTable.EOF_OBJECT)
                {
					return Globals.FALSE;
				}
				return Globals.TRUE;
			}

			public override System.String ToString()
			{
				return "eof-object?";
			}
		}

		[Serializable]
		private sealed class ReadFromString : PrimitiveFunction
		{
			private Globals globals;

			public ReadFromString(Globals globals)
			{
				this.globals = globals;
				parameters = 1;
				opParameters = 0;
			}

			/// <summary> return the scheme value of the input string</summary>
			/// <param name="args">List containing the string.</param>
			/// <param name="exp">The expression containing this procedure.</param>
			/// <returns> Returns the String converted to scheme-handle values
			/// </returns>
			public override Flowable apply(Compound args, Flowable exp)
			{
								  
				if (!(args.getCar() is StringAtom))
				{
					throw new InvalidParameterTypeException(exp, args.getCar());
				}
				
				try
				{
					ParserInterface theParser = new KParser(new StringReader(((StringAtom) args.getCar()).toUnquotedString()), globals);
					// Only the first expression is parsed, and text after it is ignored. A null
					// parse means there was no expression, and it is returned as the EOF object.
					Sexp theSexp = theParser.parse();
					
					if (theSexp == null)
					{
						return SymbolTable.EOF_OBJECT;
					}
					else
						return theSexp;
				}
				catch (KablokException theKablokException)
				{
					throw theKablokException;
				}
				catch (UserThrownKablokException theUserThrownKablokException)
				{
					throw theUserThrownKablokException;
				}
				catch
				{
					throw;
				}
			}

			public override System.String ToString()
			{
				return "read-from-string";
			}
		}
		
		[Serializable]
		private sealed class Read : PrimitiveFunction
		{
			private Globals globals;

			public Read(Globals globals)
			{
				this.globals = globals;
				parameters = 0;
				opParameters = 1;
			}

			///<summary> Read the string or the symbol from the port, accounting for nested
			/// parentheses
			/// </summary>
			/// <param name="args">List containing the port.</param>
			/// <param name="exp">The expression containing this procedure.</param>
			/// <returns> Returns the read value converted to scheme-handle values.
			/// </returns>
            public override Flowable apply(Compound args, Flowable exp)
            {
                // With no argument, read uses the current input port.
                if (args == Compound.nil)
                {
                    return globals.CURRENT_INPUT_PORT.parse(globals);
                }
                else
                {
                    Sexp porttoreadfrom = args.getCar();
                    if (!(porttoreadfrom is PortAtom))
                    {
                        throw new InvalidParameterTypeException(exp, porttoreadfrom);
                    }
                    // Only output ports are refused, so input and IO ports are both parsed.
                    if (((PortAtom)porttoreadfrom).getDirection() == PortAtom.Direction.OUTPUT)
                    {
                        throw new PrimitiveFunctionException("3290", true);
                    }
                    else
                    {
                        return ((PortAtom)porttoreadfrom).parse(globals);
                    }
                }
            }

			public override System.String ToString()
			{
				return "read";
			}
		}
		
		[Serializable]
		private sealed class ReadChar : PrimitiveFunction
		{
			private Globals globals;

			public ReadChar(Globals globals)
			{
				this.globals = globals;
				parameters = 0;
				opParameters = 1;
			}

			/// <summary> Receives a port and returns the next character read.</summary>
			/// <param name="args">List containing the port.</param>
			/// <param name="exp">The expression containing this procedure.</param>
			/// <returns> The character read.
			/// </returns>
            public override Flowable apply(Compound args, Flowable exp)
            {
				// An empty-list port argument selects the current input port. Otherwise the
				// argument must be an input or IO port.
				if (args.getCar() != Compound.nil)
                {
					if (!(args.getCar() is PortAtom) ||
						(((PortAtom)args.getCar()).getDirection() != PortAtom.Direction.INPUT &&
						 ((PortAtom)args.getCar()).getDirection() != PortAtom.Direction.IO)) 
                    {
						throw new InvalidParameterTypeException(exp, args.getCar());
					}
				}
				Sexp result = null;
				try
				{
					if (args.getCar() == Compound.nil)
                    {
						result = globals.CURRENT_INPUT_PORT.read();
                    }
					else
                    {
						result = ((PortAtom) args.getCar()).read();
					}
				}
				catch (System.IO.IOException e)
				{
					string id = "3350";
					Object[] theParameters = new object[]{args.getCar() == Compound.nil?"CURRENT_INPUT_PORT":((PortAtom) args.getCar()).getFilename()};
					throw new IOPortException(id, theParameters, true); 
				}
				catch (System.ObjectDisposedException e)
				{
					string id = "3350";
					Object[] theParameters = new object[]{args.getCar() == Compound.nil?"CURRENT_INPUT_PORT":((PortAtom) args.getCar()).getFilename()};
					throw new IOPortException(id, theParameters, true); 
				}
				return result;
			}

			public override System.String ToString()
			{
				return "read-char";
			}
		}
		
		[Serializable]
		private sealed class PeekChar : PrimitiveFunction
		{
			private Globals globals;

			public PeekChar(Globals globals)
			{
				this.globals = globals;
				parameters = 0;
				opParameters = 1;
			}

			/// <summary> Returns the next char to read in the port.</summary>
			/// <param name="args">List containing the port.</param>
			/// <param name="exp">The expression containing this procedure.</param>
			/// <returns> The next character.
			/// </returns>
            public override Flowable apply(Compound args, Flowable exp)
            {
				if (args.getCar() != Compound.nil)
                    {
					if (!(args.getCar() is PortAtom) ||
						(((PortAtom)args.getCar()).getDirection() != PortAtom.Direction.INPUT &&
						 ((PortAtom)args.getCar()).getDirection() != PortAtom.Direction.IO)) 
                    {
						throw new InvalidParameterTypeException(exp, args.getCar());
					}
				}
				Sexp result = null;
				try
				{
					if (args.getCar() == Compound.nil)
                    {
						result = globals.CURRENT_INPUT_PORT.Peek();
                    }
					else
                    {
						result = ((PortAtom) args.getCar()).Peek();
					}
				}
				catch (System.IO.IOException e)
				{
					string id = "3355";
					Object[] theParameters = new object[]{args.getCar () == Compound.nil?"CURRENT_INPUT_PORT":((PortAtom) args.getCar()).getFilename()};
					throw new IOPortException(id, theParameters, true); 
				}
				return result;
			}

			public override System.String ToString()
			{
				return "Peek-char";
			}
		}
		
		[Serializable]
		private sealed class Write : PrimitiveFunction
		{
			private Globals globals;

			public Write(Globals globals)
			{
				this.globals = globals;
				parameters = 1;
				opParameters = 1;
			}

			/// <summary> Writes "what" to "thePort".
			/// Recognizes symbolAtoms, stringAtoms, pairAtoms and numberAtoms.
			/// Can accept nil as the "thePort" in which case it writes to the console
			/// </summary>
			/// <param name="args">List containing the object to write and the port.</param>
			/// <param name="exp">The expression containing this procedure.</param>
			/// <returns> The written object.
			/// </returns>
            public override Flowable apply(Compound args, Flowable exp)
            {
                Sexp what = args.getCar();
                Sexp thePort = null;

                if (args.getCdr() != Compound.nil)
                {
                    thePort = args.getCdr().getCar();

                    if (thePort != Compound.nil)
                    {
                        // The symbol t, matched case-insensitively, means the current output port,
                        // as the empty list does. Any other port argument must be a PortAtom.
                        if (!(thePort is SymbolAtom &&
                            string.Compare(((SymbolAtom)thePort).getName(), "t", true) == 0))
                        {
                            if (!(thePort is PortAtom))
                            {
                                throw new InvalidParameterTypeException(exp, thePort);
                            }
                        }
                    }
                }
                if (thePort is PortAtom)
                {
                    // Closed is tested before direction, so a closed input port is reported as
                    // closed.
                    if (((PortAtom)thePort).isClosed())
                    {
                        string id = "3340";
                        Object[] theParameters = new object[] { thePort, exp };
                        throw new PrimitiveFunctionException(id, theParameters, true);
                    }
                    else if (((PortAtom)thePort).getDirection() == PortAtom.Direction.INPUT)
                    {
                        string id = "3295";
                        Object[] theParameters = new object[] { thePort, exp };
                        throw new PrimitiveFunctionException(id, theParameters, true);
                    }
                }
                try
                {
                    // The only SymbolAtom that reaches this line is t.
                    if (thePort == null || thePort == Compound.nil || thePort is SymbolAtom)
                        globals.CURRENT_OUTPUT_PORT.write(what);
                    else
                        ((PortAtom)thePort).write(what);
                }
                catch (System.IO.IOException e)
                {
                    string id = "3360";
                    object[] theParameters = new object[1] { 
                        thePort == null || thePort == Compound.nil || thePort is SymbolAtom ?
                        "CURRENT_OUTPUT_PORT" : ((PortAtom)thePort).getFilename() };
                    throw new IOPortException(id, theParameters, true);
                }

                // The object written is returned, not the port.
                return what;
            }

			public override System.String ToString()
			{
				return "write";
			}
		}
		
		[Serializable]
		private sealed class Display : PrimitiveFunction
		{
			private Globals globals;

			public Display(Globals globals)
			{
				this.globals = globals;
				parameters = 1;
				opParameters = 1;
			}

			/// <summary> Writes an unquoted representation of an object to the port.
			/// Recognizes symbolAtoms, stringAtoms, pairAtoms and numberAtoms.
			/// Can accept nil as the "thePort" in which case it writes to theconsole
			/// </summary>
			/// <param name="args">List containing the object to write and the port.</param>
			/// <param name="exp">The expression containing this procedure.</param>
			/// <returns> The written object.
			/// </returns>
            public override Flowable apply(Compound args, Flowable exp)
            {
				if (!(args.getCdr().getCar() is PortAtom) &&
					args.getCdr().getCar() != Compound.nil)
                {
					// Here t is matched case-sensitively, whereas write ignores case.
					if (!(args.getCdr().getCar() is SymbolAtom &&
						string.Compare(((SymbolAtom) args.getCdr().getCar()).getName(), "t") == 0))
						throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
				}
				
				if (args.getCdr().getCar() is PortAtom)
                {
					// Direction is checked before closed, the reverse of write's order.
					if (((PortAtom) args.getCdr().getCar()).getDirection() == PortAtom.Direction.INPUT)
                    {
						string id = "3295";
						Object[] theParameters = new object[]{args.getCdr().getCar()};
						throw new PrimitiveFunctionException(id, theParameters, true);
					}

					if (((PortAtom) args.getCdr().getCar()).isClosed())
                    {
						string id = "3340";
						Object[] theParameters = new object[]{args.getCdr().getCar(), exp};
						throw new PrimitiveFunctionException(id, theParameters, true); 
					}

				}
				
				try
				{
					// display writes the unquoted form, where write passes the object itself.
					if (args.getCdr() == Compound.nil || args.getCdr().getCar() is SymbolAtom || args.getCdr().getCar() == Compound.nil)
						globals.CURRENT_OUTPUT_PORT.write(args.getCar().toUnquotedString());
					else
					{
						((PortAtom) args.getCdr().getCar()).write(args.getCar().toUnquotedString());
					}
				}
				catch (System.IO.IOException e)
				{
					string id = "3360";
					object[] theParameters = new object[]{(args.getCdr() == Compound.nil || args.getCdr().getCar() is SymbolAtom || args.getCdr().getCar() == Compound.nil)?"CURRENT_OUPUT_PORT":((PortAtom) args.getCdr().getCar()).getFilename()};
					throw new IOPortException(id, theParameters, true);
				}
				return args.getCar();
			}

			public override System.String ToString()
			{
				return "display";
			}
		}
		[Serializable]
		private sealed class KablokMakeFileP : PrimitiveFunction
		{
			public KablokMakeFileP()
			{
				parameters = 2;
				opParameters = 0;
			}

			/// <summary> Compares the modification times of two files.</summary>
			/// <param name="args">List containing the two files.</param>
			/// <param name="exp">The expression containing this procedure.</param>
			/// <returns> False if the first file does not exist. Otherwise True if the
			/// second file does not exist or was modified before the first one.
			/// </returns>
            public override Flowable apply(Compound args, Flowable exp)
            {
				FileInfo targetFile;
				if (args.getCar() is PortAtom)
                {
					// A port contributes its file name, with no special case for an unnamed port,
					// unlike probe-file.
					targetFile = new FileInfo(((PortAtom) args.getCar()).getFilename());
                }
				else if (args.getCar() is StringAtom)
                {
					targetFile = new FileInfo(args.getCar().toUnquotedString());
                }
				else
                {
					throw new InvalidParameterTypeException(exp, args.getCar());
				}
				FileInfo depFile;
				if (args.getCdr().getCar() is PortAtom)
                {
					depFile = new FileInfo(((PortAtom)args.getCdr().getCar()).getFilename());
                }
				else if (args.getCdr().getCar() is StringAtom)
                {
					depFile = new FileInfo(args.getCdr().getCar().toUnquotedString());
                }
				else
                {
					throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
				}

				// A missing target gives #f even when the dependency is missing too. A missing
				// dependency gives #t. Otherwise the answer is #t only when the target is strictly
				// newer, so equal times give #f.
				if (!targetFile.Exists)
                {
					return Globals.FALSE;
				}
				if (!depFile.Exists)
                {
					return Globals.TRUE;
				}
				if (targetFile.LastWriteTime > depFile.LastWriteTime)
                {
					return Globals.TRUE;
				}
				return Globals.FALSE;
			}

			public override System.String ToString()
			{
				return "kablok-make-file?";
			}
		}

		[Serializable]
		private sealed class Newline : PrimitiveFunction
		{
			private Globals globals;

			public Newline(Globals globals)
			{
				this.globals = globals;
				parameters = 0;
				opParameters = 1;
			}

			///<summary> Writes an end of line to port. Exactly the same as using write-char to
			/// write #\Newline to port.
			/// If port is omitted, it defaults to the value returned by current-
			/// output-port.
			/// </summary>
			/// <param name="args">List containing the the port to write in.</param>
			/// <param name="exp">The expression containing this procedure.</param>
			/// <returns> An empty list.
			/// </returns>
            public override Flowable apply(Compound args, Flowable exp)
            {
                // No argument or an empty list uses the current output port. Input ports are
                // refused, and IO ports are allowed.
                if (args != Compound.nil && !(args.getCar() is PortAtom) &&
                    args.getCar() != Compound.nil)
                {
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }
                if (args.getCar() is PortAtom && ((PortAtom)args.getCar()).getDirection() == PortAtom.Direction.INPUT)
                {
                    string id = "3295";
                    Object[] theParameters = new object[] { args.getCar() };
                    throw new PrimitiveFunctionException(id, theParameters, true);
                }
                try
                {
                    if (args == Compound.nil || args.getCar() == Compound.nil)
                        globals.CURRENT_OUTPUT_PORT.write("\n");
                    else
                    {
                        // A closed port is reported with the same IOPortException as a failed
                        // write.
                        if (((PortAtom)args.getCar()).isClosed())
                        {
                            string id = "3360";
                            Object[] theParameters = new object[] { 
                                (args == Compound.nil || args.getCar() == Compound.nil)?
                                "CURRENT_OUPUT_PORT":((PortAtom) args.getCar()).getFilename() };
                            throw new IOPortException(id, theParameters, true);
                        }
                        ((PortAtom)args.getCar()).write("\n");
                    }
                }
                catch (System.IO.IOException e)
                {
                    string id = "3360";
                    Object[] theParameters = new object[] { 
                        (args == Compound.nil || args.getCar() == Compound.nil)?
                        "CURRENT_OUPUT_PORT":((PortAtom) args.getCar()).getFilename() }; 
                    throw new IOPortException(id, theParameters, true);
                }
                // newline returns the empty list rather than the port.
                return Compound.nil;
            }

            public override System.String ToString()
            {
                return "newline";
            }
        }
		
		[Serializable]
		private sealed class WriteChar : PrimitiveFunction
		{
			private Globals globals;

			public WriteChar(Globals globals)
			{
				this.globals = globals;
				parameters = 1;
				opParameters = 1;
			}
			///<summary> Writes the character to thePort, or to the current output port
			/// when no port is given.
			/// </summary>
			/// <param name="args">List containing the the object and the port to write.</param>
			/// <param name="exp">The expression containing this procedure.</param>
			/// <returns> The written and returned object.
			/// </returns>
            public override Flowable apply(Compound args, Flowable exp)
            {
				// Only character atoms can be written.
				if (!(args.getCar() is CharacterAtom))
                {
					throw new InvalidParameterTypeException(exp, args.getCar());
				}
				
				if (args.getCdr() != Compound.nil)
                {
					// A port, when given, must be a PortAtom. The t and empty-list forms that
					// write accepts are not accepted here.
					if (!(args.getCdr().getCar () is PortAtom))
                    {
						throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
					}

					// Closed is tested before direction, as in write.
					if (((PortAtom) args.getCdr().getCar()).isClosed())
                    {
						string id = "3340";
						Object[] theParameters = new object[]{args.getCdr().getCar(), exp};
						throw new PrimitiveFunctionException(id, theParameters, true); 
					}
					
					if (((PortAtom) args.getCdr().getCar()).getDirection() == PortAtom.Direction.INPUT)
                    {
						string id = "3295";
						Object[] theParameters = new object[]{args.getCdr().getCar(), exp};
						throw new PrimitiveFunctionException(id, theParameters, true);
					}
				}
				
				try
				{
					if (args.getCdr() == Compound.nil)
						globals.CURRENT_OUTPUT_PORT.write(args.getCar().toUnquotedString());
					else
					{
						((PortAtom) args.getCdr().getCar()).write(args.getCar().toUnquotedString());
					}
				}
				catch (System.IO.IOException e)
				{
					string id = "3360";
					object[] theParameters = new object[]{(args.getCdr() == Compound.nil)?
						"CURRENT_OUPUT_PORT":((PortAtom) args.getCdr().getCar()).getFilename()};
					throw new IOPortException(id, theParameters, true);
				}
				return args.getCar();
			}

			///<summary> toString method for write-char primitive function</summary>
			/// <returns>returns the write-char string representation.
			/// </returns>
			public override System.String ToString()
			{
				return "write-char";
			}
		}
		
		[Serializable]
		private sealed class Format : PrimitiveFunction
		{
			/// <summary>
			/// These token type codes are compared against FormatToken.type, so they must match
			/// what FormatTokenizer assigns. Zero ends the control string. Literal text and
			/// directives use negative codes, so they are never taken for the end.
			/// </summary>
			private const int END_OF_INPUT = 0;
			private const int TOKEN_CHAR = -1;
			private const int TOKEN_PERCENT = -9;
			private const int TOKEN_A = -132;
			private const int TOKEN_D = -141;
			private const int TOKEN_F = -147;
			private const int TOKEN_X = -162;
			private const int TOKEN_S = -165;
			private const int TOKEN_T = -168;

			private Globals globals;

			public Format(Globals globals)
			{
				this.globals = globals;
				parameters = 2;
				// Destination and control string are required, and any number of format arguments
				// may follow.
				opParameters = ZERO_OR_MORE;
			}

			///<summary> Please refer to SRFI 28 SPECS.</summary>
			public override System.String ToString()
			{
				return "format";
			}

			/// <summary> Simple implementation of the Format primitive function based on
			/// SRFI 28 (http://srfi.schemers.org/srfi-28/srfi-28.html)
			/// Used GUILE's format implementation (http://www.gnu.org/software/guile/guile.html) as
			/// reference.
			/// </summary>
			/// <param name="args">The argument list with parameters to this primitive</param>
			/// <param name="exp">Current expression evaluting to this primitive</param>
			/// <returns> Output to console and file ports is written directly and an
			/// empty list is returned. When the destination is an empty list the
			/// formatted string is returned.
			/// </returns>
            public override Flowable apply(Compound args, Flowable exp)
            {
                System.IO.TextWriter output = null;
                FormatTokenizer controlString;
                Compound arguments;
                FormatToken token;
                StringBuilder temp;
                ArrayList newParameters;

                // An empty-list destination collects the output in a StringWriter and returns it
                // as a string. t writes to the current output port, and a port is written
                // directly. Anything else is rejected.
                if (args.getCar() == Compound.nil)
                {
                    output = new StringWriter();
                }
                else if (args.getCar().Equals("t"))
                {
                    output = globals.CURRENT_OUTPUT_PORT.getAsWriter();
                }
                else if (args.getCar() is PortAtom)
                {
                    if (((PortAtom)args.getCar()).isClosed())
                    {
                        string id = "3340";
                        Object[] theParameters = new object[] { args.getCar(), exp };
                        throw new PrimitiveFunctionException(id, theParameters, true);
                    }
                    else if (((PortAtom)args.getCar()).getDirection() == PortAtom.Direction.INPUT)
                    {
                        string id = "3295";
                        Object[] theParameters = new object[] { args.getCar(), exp };
                        throw new PrimitiveFunctionException(id, theParameters, true);
                    }
                    // Output is written directive by directive. If a later directive throws, text
                    // from the earlier ones is already on the port.
                    output = ((PortAtom)args.getCar()).getAsWriter();
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }

                if (!(args.getCdr().getCar() is StringAtom))
                {
                    string id = "3295";
                    Object[] theParameters = new object[] { args.getCdr().getCar(), exp };
                    throw new PrimitiveFunctionException(id, theParameters, true);
                }

                controlString = new FormatTokenizer(args.getCdr().getCar().toUnquotedString(), exp);
                // Arguments are consumed one per argument-taking directive. Any left over after
                // the control string ends are ignored without error.
                arguments = args.getCdr().getCdr();
                try
                {
                    for (token = controlString.next(); token.type != END_OF_INPUT;
                         token = controlString.next())
                    {
                        // A fresh builder per directive means the helpers' Insert(0, ...) calls
                        // place text at the start of this directive only, never in front of output
                        // already written.
                        temp = new StringBuilder();

                        switch (token.type)
                        {
                            case TOKEN_A:
                                // Running out of arguments for a directive raises
                                // InvalidNumberParametersException. The same check guards every
                                // argument-taking directive below.
                                if (arguments == Compound.nil)
                                {
                                    throw new InvalidNumberParametersException("3010", exp);
                                }
                                tokenA(temp, arguments.getCar(), token, exp);
                                output.Write(temp.ToString());
                                arguments = arguments.getCdr();
                                break;
                            case TOKEN_D:
                                if (arguments == Compound.nil)
                                {
                                    throw new InvalidNumberParametersException("3010", exp);
                                }
                                if (arguments.getCar() is NumberAtom)
                                {
                                    if (arguments.getCar() is IntegerAtom)
                                    {
                                        tokenD(temp, ((IntegerAtom)arguments.getCar()).thevalue, token, exp);
                                    }
                                    else
                                    {
                                        // A non-integer number under ~d is shown through the ~a
                                        // code. Only the width parameter is kept and @ is forced,
                                        // so the text is right-aligned like a number: 1.5 at width
                                        // 5 gives two spaces then 1.5. The token is changed in
                                        // place and is replaced by the next token straight after.
                                        newParameters = new ArrayList(1);
                                        if (token.theparams.Count >= 1)
                                        {
                                            newParameters.Add(token.theparams[0]);
                                        }
                                        token.theparams = newParameters;
                                        token.hasAt = true;
                                        tokenA(temp, arguments.getCar(), token, exp);
                                    }
                                }
                                else
                                {
                                    string id = "3260";
                                    Object[] theParameters = new object[] { arguments.getCar() };
                                    throw new PrimitiveFunctionException(id, theParameters, true);
                                }
                                output.Write(temp.ToString());
                                arguments = arguments.getCdr();
                                break;
                            case TOKEN_F:
                                if (arguments == Compound.nil)
                                {
                                    throw new InvalidNumberParametersException("3010", exp);
                                }
                                // Integer, float and rational values are converted to double. Any
                                // other number, or a non-number, is rejected.
                                if (arguments.getCar() is IntegerAtom)
                                {

                                    tokenF(temp, ((IntegerAtom)arguments.getCar()).thevalue, token, exp);
                                }
                                else if (arguments.getCar() is FloatAtom)
                                {
                                    tokenF(temp, ((FloatAtom)arguments.getCar()).thevalue, token, exp);
                                }
                                else if (arguments.getCar() is RationalAtom)
                                {
                                    tokenF(temp, ((RationalAtom)arguments.getCar()).doubleValue(), token, exp);
                                }
                                else
                                {
                                    string id = "3260";
                                    Object[] theParameters = new object[] { arguments.getCar() };
                                    throw new PrimitiveFunctionException(id, theParameters, true);
                                }
                                output.Write(temp.ToString());
                                arguments = arguments.getCdr();
                                break;
                            case TOKEN_X:
                                if (arguments == Compound.nil)
                                {
                                    throw new InvalidNumberParametersException("3010", exp);
                                }
                                if (arguments.getCar() is NumberAtom)
                                {
                                    if (arguments.getCar() is IntegerAtom)
                                    {
                                        // Integers go through tokenR, which needs at least the
                                        // radix parameter. With no parameters it falls to its
                                        // default case and throws
                                        // InvalidNumberParametersException.
                                        output.Write(tokenR(((IntegerAtom)arguments.getCar()).thevalue, token, exp));
                                    }
                                    else
                                    {
                                        // This is the same fallback for a non-integer under the
                                        // radix directive. It keeps the second parameter, which is
                                        // the column width there, because the first parameter is
                                        // the radix.
                                        newParameters = new ArrayList(1);
                                        if (token.theparams.Count >= 2)
                                        {
                                            newParameters.Add(token.theparams[1]);
                                        }
                                        token.theparams = newParameters;
                                        token.hasAt = true;
                                        tokenA(temp, arguments.getCar(), token, exp);
                                        output.Write(temp.ToString());

                                    }
                                }
                                else
                                {
                                    string id = "3260";
                                    Object[] theParameters = new object[] { arguments.getCar() };
                                    throw new PrimitiveFunctionException(id, theParameters, true);
                                }
                                arguments = arguments.getCdr();
                                break;
                            case TOKEN_S:
                                if (arguments == Compound.nil)
                                {
                                    throw new InvalidNumberParametersException("3010", exp);
                                }
                                tokenS(temp, arguments.getCar(), token, exp);
                                output.Write(temp.ToString());
                                arguments = arguments.getCdr();
                                break;
                            case TOKEN_CHAR:
                                output.Write(token.text);
                                break;
                            case TOKEN_PERCENT:
                                output.Write(tokenPercent(token, exp));
                                break;
                            case TOKEN_T:
                                tokenT(temp, token, exp);
                                output.Write(temp.ToString());
                                break;
                            // Token types not listed here are skipped and produce no output.
                            default:
                                break;
                        }
                    }
                    // Flushing here pushes buffered text through to a port before returning. The
                    // StringWriter's text is read before the writer is closed.
                    output.Flush();
                    if (output is StringWriter)
                    {
                        StringAtom result = new StringAtom(output.ToString());
                        output.Close();
                        return result;
                    }
                    else
                    {
                        // Port and console destinations return the empty list, not the formatted
                        // text.
                        return Compound.nil;
                    }

                }
                catch (System.IO.IOException e)
                {
                    // Any destination that is not a symbol is named here by its port's file name.
                    string id = "3360";
                    Object[] theParameters = new object[] { 
                        (args.getCar() is SymbolAtom)?
                        "CURRENT_OUTPUT_PORT":((PortAtom) args.getCar()).getFilename() };
                    throw new IOPortException(id, theParameters, true);
                }
            }

			///<summary> adjusts the given string so it is lenght limit long by adding chr
			/// times times in front or after.
			/// </summary>
			/// <param name="result">The StringBuilder containing the result</param>
			/// <param name="limit">The desired length for result</param>
			/// <param name="repeat">The char to use to fill in if needed</param>
			/// <param name="times">The amount of repeats of char repeat to use to
			/// fill in up to limit lenght
			/// </param>
			/// <param name="inFront">Whether to append the extra repeats at the front
			/// or the back.
			/// </param>
			private void  adjustLength(System.Text.StringBuilder result, int limit, char repeat, int times, bool inFront)
			{
				// Padding grows in whole steps of times characters, so the result can overshoot
				// limit. With length 2, limit 7 and times 3 the length goes to 5 and then to 8. If
				// times is zero or less while result is still short, this loop never ends. That is
				// why tokenA and tokenS clamp colinc to at least 1.
				if (result.Length < limit)
				{
                    repeatChr(result, repeat, times, inFront);

					while (result.Length < limit)
                    {
                        repeatChr(result, repeat, times, inFront);
                    }
				}
			}

			///<summary> This method creates a new string sequence of str repeated times times
			/// </summary>
			/// <param name="str">The sequence to replicate</param>
			/// <param name="times">The amount of times to replicate it</param>
			///<returns> The new string sequence</returns>
			private System.Text.StringBuilder repeatStr(string str, int times)
			{
				// times of zero or less gives an empty builder, so a zero count writes nothing.
				if (times > 0)
				{
					System.Text.StringBuilder result = new System.Text.StringBuilder(str.Length * times);
					do
                    {
						result.Append(str);
					}
                    while ((--times) > 0);
					return result;
				}
				return new System.Text.StringBuilder(0);
			}
			///<summary> This method inserts in the string result, the char chr times times
			/// </summary>
			/// <param name="result">The StringBuilder that contains the result</param>
			/// <param name="chr"> The char to insert</param>
			/// <param name="times">The amount of times to insert it </param>
			/// <param name="inTheFront">Whether to insert in front or at the end</param>
			private void  repeatChr(System.Text.StringBuilder result, char chr, int times, bool inTheFront)
			{
				// times of zero or less leaves result unchanged. Front insertion shifts the
				// existing text on every character.
				if (times > 0)
				{
					result.EnsureCapacity(result.Length + times);
					if (inTheFront)
					{
						do 
						{
							result.Insert(0, chr);
						}
						while ((--times) > 0);
					}
                    else
					{
						do 
						{
							result.Append(chr);
						}
						while ((--times) > 0);
					}
				}
			}

			///<summary> A ~% causes to "display a newline character."
			/// </summary>
			/// <param name="token"> A FormatToken with the information about the token</param>
			///<returns> returns a string with newlines of length equal to token's parameter 1</returns>
			private String tokenPercent(FormatToken token, Flowable exp)
			{
				int times = 1;
                try
                {
                    switch (token.theparams.Count)
                    {
                        case 0:
                            break;
                        case 1:
                            // The count is parsed in base ten as a long and cast to int, which
                            // keeps only the low 32 bits of larger values. A negative result
                            // prints no newlines.
                            times = (int)NumericUtils.parseLong((String)token.theparams[0], 10);
                            times = (times < 0) ? 0 : times;
                            break;
                        default:
                            // More than one parameter is an error rather than being ignored.
                            throw new InvalidNumberParametersException("3015", exp);
                    }
                }
                catch (InvalidNumberParametersException e)
                {
                    throw e;
                }
                catch (NumericException e)
                {
                    throw new InvalidParameterTypeException(exp, new StringAtom("~%"));
                }


				return repeatStr("\n", times).ToString();
			}

			///<summary> A ~t causes to "move to a tabulation stop." </summary>
			///<summary> Implemented by appending colnum spaces, or colinc spaces
			/// when colnum is zero. The @ modifier is not supported.
			/// </summary>
			/// <param name="token"> A FormatToken with the information about the token</param>
			private void tokenT(StringBuilder result, FormatToken token, Flowable exp)
			{
				int colnum = 1;
				int colinc = 0;
                try
                {
                    switch (token.theparams.Count)
                    {
                        case 2:
                            colinc = NumericUtils.parseInt((String)token.theparams[1]);
                            colinc = (colinc < 0) ? 0 : colinc;
                            colnum = NumericUtils.parseInt((String)token.theparams[0]);
                            colnum = (colnum < 0) ? 0 : colnum;
                            break;
                        case 1:
                            colnum = NumericUtils.parseInt((String)token.theparams[0]);
                            colnum = (colnum < 0) ? 0 : colnum;
                            break;
                        case 0:
                            break;
                        default:
                            throw new InvalidNumberParametersException("3015", exp);
                    }
                }
                catch (InvalidNumberParametersException e)
                {
                    throw e;
                }
                catch (NumericException e)
                {
                    throw new InvalidParameterTypeException(exp, new StringAtom("~@T"));
                }
				
				// @ is rejected only after the parameters have parsed, so a bad parameter is
				// reported first.
				if (token.hasAt)
                {
                    throw new InvalidParameterTypeException(exp, new StringAtom("~@T"));
                }
                // A zero colnum switches to colinc. No parameters give one space, 4 gives four
                // spaces, 0,4 gives four, and 0 alone gives none.
                repeatChr(result, ' ', (colnum == 0 ? colinc : colnum), false);
			}

			///<summary> A ~a causes to "display (i.e. use display) the next argument in the
			/// argument list."
			/// </summary>
			/// <param name="result"> The StringBuilder for the result</param>
			/// <param name="argument"> The argument to be displayed</param>
			/// <param name="token"> A FormatToken with the information about the token.
			/// If the token has '@' the argument is added after the padding,
			/// otherwise in front of it.
			/// If the token has ':' and the argument is an empty list it will
			/// write () instead of nil.
			///</param>
			private void tokenA(StringBuilder result, Sexp argument, FormatToken token, Flowable exp)
			{
				int colnum = 0;
				int colinc = 1;
				int mincol = 0;
				char padchar = ' ';
                try
                {
                    // Parameters in order are colnum (the width adjustLength pads to), colinc (the
                    // padding step), mincol (pad characters always added) and the pad character.
                    // Widths clamp to 0 and colinc to at least 1.
                    switch (token.theparams.Count)
                    {
                        case 4:
                            if (((String)token.theparams[3]).Length != 2)
                            {
                                throw new InvalidParameterTypeException(exp, new StringAtom((String)token.theparams[3]));
                            }
                            padchar = ((String)token.theparams[3])[1];
                            mincol = NumericUtils.parseInt((String)token.theparams[2]);
                            mincol = (mincol < 0) ? 0 : mincol;
                            colinc = NumericUtils.parseInt((String)token.theparams[1]);
                            colinc = (colinc < 1) ? 1 : colinc;
                            colnum = NumericUtils.parseInt((String)token.theparams[0]);
                            colnum = (colnum < 0) ? 0 : colnum;
                            break;
                        case 3:
                            mincol = NumericUtils.parseInt((String)token.theparams[2]);
                            mincol = (mincol < 0) ? 0 : mincol;
                            colinc = NumericUtils.parseInt((String)token.theparams[1]);
                            colinc = (colinc < 1) ? 1 : colinc;
                            colnum = NumericUtils.parseInt((String)token.theparams[0]);
                            colnum = (colnum < 0) ? 0 : colnum;
                            break;
                        case 2:
                            colinc = NumericUtils.parseInt((String)token.theparams[1]);
                            colinc = (colinc < 1) ? 1 : colinc;
                            colnum = NumericUtils.parseInt((String)token.theparams[0]);
                            colnum = (colnum < 0) ? 0 : colnum;
                            break;
                        case 1:
                            colnum = NumericUtils.parseInt((String)token.theparams[0]);
                            colnum = (colnum < 0) ? 0 : colnum;
                            break;
                        case 0:
                            break;
                        default:
                            throw new InvalidNumberParametersException("3015", exp);
                    }
                }
                catch (InvalidParameterTypeException e)
                {
                    throw e;
                }
                catch (InvalidNumberParametersException e)
                {
                    throw e;
                }
                catch
                {
                    throw;
                }

				// With the colon modifier an empty list is shown as () instead of its usual text.
				// The () goes after the mincol padding with @ and before it without.
				if (token.hasColon && argument == Compound.nil)
				{
                    repeatChr(result, padchar, mincol, false);
					if (token.hasAt)
                    {
						result.Append("()");
                    }
					else
                    {
						result.Insert(0, "()");
                    }
				}
				else
				{
                    // The mincol pad characters are placed first. Without @ the text is then
                    // inserted before them and adjustLength pads at the end, which left-aligns the
                    // field. With @ the text follows them and adjustLength pads in front, which
                    // right-aligns it.
                    repeatChr(result, padchar, mincol, false);
					String text = argument.toUnquotedString();
					result.EnsureCapacity(result.Length + text.Length);
					if (token.hasAt)
                    {
						result.Append(text);
                    }
					else
                    {
						result.Insert(0, text);
                    }
				}

				// The colnum padding goes in front with @ and at the end without it. With colnum
				// 7, colinc 3 and the text ab, the field grows from 2 to 5 to 8 characters, so it
				// ends up 8 wide rather than 7.
				adjustLength(result, colnum, padchar, colinc, token.hasAt);
			}

			///<summary> A ~s causes to "write (i.e. use write) the next argument in the argument
			/// list."
			/// Implementation note: uses the argument's ToString to get the external
			/// representation of the object </summary>
			/// <param name="result"> The StringBuilder for the result</param>
			/// <param name="argument"> The argument to be written</param>
			/// <param name="token"> A FormatToken with the information about the token.
			/// If the token has '@' the padding is added in front of the argument,
			/// otherwise after it.
			/// If the token has ':' and the argument is an empty
			/// list it will write () insted of nil.
			///</param>
			private void tokenS(StringBuilder result, Sexp argument, FormatToken token, Flowable exp)
			{
				int colnum = 0;
				int colinc = 1;
				int mincol = 0;
				char padchar = ' ';
                try
                {
                    switch (token.theparams.Count)
                    {
                        case 4:
                            if (((String)token.theparams[3]).Length != 2)
                            {
                                throw new InvalidParameterTypeException(exp, new StringAtom((String)token.theparams[3]));
                            }
                            padchar = ((String)token.theparams[3])[1];
                            mincol = NumericUtils.parseInt((String)token.theparams[2]);
                            mincol = (mincol < 0) ? 0 : mincol;
                            colinc = NumericUtils.parseInt((String)token.theparams[1]);
                            colinc = (colinc < 1) ? 1 : colinc;
                            colnum = NumericUtils.parseInt((String)token.theparams[0]);
                            colnum = (colnum < 0) ? 0 : colnum;
                            break;
                        case 3:
                            mincol = NumericUtils.parseInt((String)token.theparams[2]);
                            mincol = (mincol < 0) ? 0 : mincol;
                            colinc = NumericUtils.parseInt((String)token.theparams[1]);
                            colinc = (colinc < 1) ? 1 : colinc;
                            colnum = NumericUtils.parseInt((String)token.theparams[0]);
                            colnum = (colnum < 0) ? 0 : colnum;
                            break;
                        case 2:
                            colinc = NumericUtils.parseInt((String)token.theparams[1]);
                            colinc = (colinc < 1) ? 1 : colinc;
                            colnum = NumericUtils.parseInt((String)token.theparams[0]);
                            colnum = (colnum < 0) ? 0 : colnum;
                            break;
                        case 1:
                            colnum = NumericUtils.parseInt((String)token.theparams[0]);
                            colnum = (colnum < 0) ? 0 : colnum;
                            break;
                        case 0:
                            break;
                        default:
                            throw new InvalidNumberParametersException("3015", exp);
                    }
                }
                catch (InvalidParameterTypeException e)
                {
                    throw e;
                }
                catch (InvalidNumberParametersException e)
                {
                    throw e;
                }
                catch (NumericException e)
                {
                    throw new InvalidParameterTypeException(exp, new StringAtom("~S"));
                }
				
				// With the colon modifier an empty list prints as () after the mincol padding,
				// whatever @ says. In ~a, @ decides the side instead.
				if (token.hasColon && argument == Compound.nil)
				{
                    repeatChr(result, padchar, mincol, false);
					result.Append("()");
				} else 
				{
                    String resultSoFar;
					// With @ the mincol padding comes before the text, and without @ it comes
					// after. adjustLength then pads on the same side, so @ right-aligns and the
					// plain form left-aligns.
					if (token.hasAt)
                    {
                        repeatChr(result, padchar, mincol, false);
                        // ToString gives the external form, where ~a uses toUnquotedString. This
                        // choice is what separates ~s from ~a.
                        resultSoFar = argument.ToString();
						result.Append(resultSoFar);
					}
                    else
                    {
						resultSoFar = argument.ToString();
						result.Append(resultSoFar);
                        repeatChr(result, padchar, mincol, false);
                    }
				}
				
				adjustLength(result, colnum, padchar, colinc, token.hasAt);
			}
			
			///<summary> Prints the next argument in the argument list in the radix given
			/// by the first parameter, in upper case, padded in front up to the column
			/// width with the pad character. With a @ a plus sign is added to non
			/// negative numbers.
			/// </summary>
			/// <param name="argument"> The argument to be written</param>
			/// <param name="token"> A FormatToken with the information about the token</param>
			///<return> The string object containing the number
			/// </return>
			private String tokenR(long argument, FormatToken token, Flowable exp)
			{
				int radix = 0;
				int colnum = 0;
				char padchar = ' ';
				int commawidth = 3;
                try
                {
                    // Parameters in order are radix, column width, pad character, comma character
                    // and comma width. Each character parameter must be two characters long, and
                    // its second character is the one taken.
                    switch (token.theparams.Count)
                    {
                        case 5:
                            commawidth = NumericUtils.parseInt((String)token.theparams[4]);
                            commawidth = (commawidth < 3) ? 0 : commawidth;
                            if (((String)token.theparams[3]).Length != 2)
                            {
                                throw new InvalidParameterTypeException(exp, new StringAtom((String)token.theparams[3]));
                            }
                            char commachar = ((String)token.theparams[3])[1];
                            if (((String)token.theparams[2]).Length != 2)
                            {
                                throw new InvalidParameterTypeException(exp, new StringAtom((String)token.theparams[2]));
                            }
                            padchar = ((String)token.theparams[2])[1];
                            colnum = NumericUtils.parseInt((String)token.theparams[1]);
                            colnum = (colnum < 0) ? 0 : colnum;
                            radix = NumericUtils.parseInt((String)token.theparams[0]);
                            // Only negative radices are rejected here. Any other value goes to
                            // NumericUtils.ToString as it is.
                            if (radix < 0)
                            {
                                throw new InvalidParameterTypeException(exp, new StringAtom("" + radix));
                            }
                            break;
                        case 4:
                            if (((String)token.theparams[3]).Length != 2)
                            {
                                throw new InvalidParameterTypeException(exp, new StringAtom((String)token.theparams[3]));
                            }
                            char commachar1 = ((String)token.theparams[3])[1];
                            if (((String)token.theparams[2]).Length != 2)
                            {
                                throw new InvalidParameterTypeException(exp, new StringAtom((String)token.theparams[2]));
                            }
                            padchar = ((String)token.theparams[2])[1];
                            colnum = NumericUtils.parseInt((String)token.theparams[1]);
                            colnum = (colnum < 0) ? 0 : colnum;
                            radix = NumericUtils.parseInt((String)token.theparams[0]);
                            if (radix < 0)
                            {
                                throw new InvalidParameterTypeException(exp, new StringAtom("" + radix));
                            }
                            break;
                        case 3:
                            if (((String)token.theparams[2]).Length != 2)
                            {
                                throw new InvalidParameterTypeException(exp, new StringAtom((String)token.theparams[2]));
                            }
                            padchar = ((String)token.theparams[2])[1];
                            colnum = NumericUtils.parseInt((String)token.theparams[1]);
                            colnum = (colnum < 0) ? 0 : colnum;
                            radix = NumericUtils.parseInt((String)token.theparams[0]);
                            if (radix < 0)
                            {
                                throw new InvalidParameterTypeException(exp, new StringAtom("" + radix));
                            }
                            break;
                        case 2:
                            colnum = NumericUtils.parseInt((String)token.theparams[1]);
                            colnum = (colnum < 0) ? 0 : colnum;
                            radix = NumericUtils.parseInt((String)token.theparams[0]);
                            if (radix < 0)
                            {
                                throw new InvalidParameterTypeException(exp, new StringAtom("" + radix));
                            }
                            break;
                        case 1:
                            radix = NumericUtils.parseInt((String)token.theparams[0]);
                            if (radix < 0)
                            {
                                throw new InvalidParameterTypeException(exp, new StringAtom("" + radix));
                            }
                            break;
                        default:
                            throw new InvalidNumberParametersException("3015", exp);
                    }
                }
                catch (InvalidParameterTypeException e)
                {
                    throw e;
                }
                catch (InvalidNumberParametersException e)
                {
                    throw e;
                }
                catch (NumericException e)
                {
                    throw new InvalidParameterTypeException(exp, new StringAtom("~R"));
                }

                System.Text.StringBuilder result = new StringBuilder(NumericUtils.ToString(argument, radix).ToUpper());
                // The test includes zero, so with @ a zero prints as +0.
                if (token.hasAt && argument >= 0)
                {
                    result.Insert(0, '+');
                }

                // The sign is added before padding, so pad characters go in front of the sign. 255
                // in radix 16, width 6, pad 0 and @ gives 000+FF.
                while (result.Length < colnum)
                {
                    result.Insert(0, padchar);
                }

                return result.ToString();
            }

			///<summary> A ~d causes to print the next argument, an integer, in decimal.
			/// It is padded in front up to the column width with the pad character,
			/// and with a @ a plus sign is added to non negative numbers.</summary>
			/// <param name="result">  The StringBuilder containing the result to where
			/// the string should be appendend
			/// </param>
			/// <param name="argument">The argument in the argument list
			/// </param>
			/// <param name="token">   Obtains the parameters from this 
			/// variable. Also checks that the format token is well
			/// constructed and if not raises an exception
			/// </param>
			private void tokenD(System.Text.StringBuilder result, long argument, FormatToken token, Flowable exp)
			{
				int colnum = 0;
				char padchar = ' ';
				int commawidth = 0;
                try
                {
                    // Parameters in order are width, pad character, a third character parameter
                    // and comma width. Character parameters must be two characters long, and the
                    // second character is the one used.
                    switch (token.theparams.Count)
                    {
                        case 0:
                            break;
                        case 1:
                            colnum = NumericUtils.parseInt((String)token.theparams[0]);
                            colnum = (colnum < 0) ? 0 : colnum;
                            break;
                        case 2:
                            if (((String)token.theparams[1]).Length != 2)
                            {
                                throw new InvalidParameterTypeException(exp, new StringAtom((String)token.theparams[1]));
                            }
                            padchar = ((String)token.theparams [1])[1];
                            colnum = NumericUtils.parseInt((String)token.theparams[0]);
                            colnum = (colnum < 0) ? 0 : colnum;
                            break;
                        case 3:
                            if (((String)token.theparams[2]).Length != 2)
                            {
                                throw new InvalidParameterTypeException(exp, new StringAtom((String)token.theparams[2]));
                            }
                            if (((String)token.theparams[1]).Length != 2)
                            {
                                throw new InvalidParameterTypeException(exp, new StringAtom((String)token.theparams[1]));
                            }
                            padchar = ((String)token.theparams[1])[1];
                            colnum = NumericUtils.parseInt((String)token.theparams[0]);
                            colnum = (colnum < 0) ? 0 : colnum;
                            break;
                        case 4:
                            commawidth = NumericUtils.parseInt((String)token.theparams[3]);
                            commawidth = (commawidth < 3) ? 0 : commawidth;
                            if (((String)token.theparams[2]).Length != 2)
                            {
                                throw new InvalidParameterTypeException(exp, new StringAtom((String)token.theparams[2]));
                            }
                            if (((String)token.theparams[1]).Length != 2)
                            {
                                throw new InvalidParameterTypeException(exp, new StringAtom((String)token.theparams[1]));
                            }
                            padchar = ((String)token.theparams[1])[1];
                            colnum = NumericUtils.parseInt((String)token.theparams[0]);
                            colnum = (colnum < 0) ? 0 : colnum;
                            break;
                        default:
                            throw new InvalidNumberParametersException("3015", exp);
                    }
                }
                catch (InvalidParameterTypeException e)
                {
                    throw e;
                }
                catch (InvalidNumberParametersException e)
                {
                    throw e;
                }
                catch (NumericException e)
                {
                    throw new InvalidParameterTypeException(exp, new StringAtom("~D"));
                }

				// The sign is part of the text before padding, so -42 at width 5 gives two spaces
				// then -42. With pad 0 it gives 00-42.
				result.Append(argument.ToString());

                if (token.hasAt && argument >= 0)
                {
                    result.Insert(0, '+');
                }

				while (result.Length < colnum)
				{
					result.Insert(0, padchar);
				}
			}

			///<summary> A ~f causes to "Insert a floating-point number surrogate."</summary>
			///<param name="argument">The argument ot be printed as the float
			///</param>
			///<param name="token">  The FormatToken which contains the user defined parameters, if
			///							 any.
			///</param>
            //Note: This function throws an exception if any of the field width (w),
            //position of decimal point (d), scale factor, overflow character or pad
            //character are not valid, or if the : modifier is used.
			private void  tokenF(System.Text.StringBuilder result, double argument, FormatToken token, Flowable exp)
			{
				int colnum = 0;
				// When only the width is given, one decimal place is used.
				int colreq = 1;
				int exact = 0;
				int scalefactor = 0;
				char padchar = ' ';
				bool contexp = true;

                // The colon modifier is rejected before any parameter is parsed.
                if (token.hasColon)
                {
                    throw new InvalidParameterTypeException(exp, new StringAtom("~F"));
                }


                try
                {
                    // Parameters in order are width, digits after the point, scale factor,
                    // overflow character and pad character. Negative numeric values clamp to 0.
                    switch (token.theparams.Count)
                    {
                        case 5:
                            if (((System.String)token.theparams[4]).Length != 2)
                            {
                                throw new InvalidParameterTypeException(exp, new StringAtom((String)
                                                                                            token.theparams[4]));
                            }
                            padchar = ((System.String)token.theparams[4])[1];
                            if (((System.String)token.theparams[3]).Length != 2)
                            {
                                throw new InvalidParameterTypeException(exp, new StringAtom((String)
                                                                                            token.theparams[3]));
                            }
                            // The parameter must be two characters long, and only its second
                            // character is kept, stored as its char code.
                            exact = ((System.String)token.theparams[3])[1];
                            scalefactor = NumericUtils.parseInt((String)token.theparams[2]);
                            scalefactor = (scalefactor < 0) ? 0 : scalefactor;
                            colreq = NumericUtils.parseInt((String)token.theparams[1]);
                            colreq = (colreq < 0) ? 0 : colreq;
                            colnum = NumericUtils.parseInt((String)token.theparams[0]);
                            colnum = (colnum < 0) ? 0 : colnum;
                            break;
                        case 4:
                            if (((System.String)token.theparams[3]).Length != 2)
                            {
                                throw new InvalidParameterTypeException(exp, new StringAtom((String)
                                                                                            token.theparams[3]));
                            }
                            exact = ((System.String)token.theparams[3])[1];
                            scalefactor = NumericUtils.parseInt((String)token.theparams[2]);
                            scalefactor = (scalefactor < 0) ? 0 : scalefactor;
                            colreq = NumericUtils.parseInt((String)token.theparams[1]);
                            colreq = (colreq < 0) ? 0 : colreq;
                            colnum = NumericUtils.parseInt((String)token.theparams[0]);
                            colnum = (colnum < 0) ? 0 : colnum;
                            break;
                        case 3:
                            scalefactor = NumericUtils.parseInt((String)token.theparams[2]);
                            scalefactor = (scalefactor < 0) ? 0 : scalefactor;
                            colreq = NumericUtils.parseInt((String)token.theparams[1]);
                            colreq = (colreq < 0) ? 0 : colreq;
                            colnum = NumericUtils.parseInt((String)token.theparams[0]);
                            colnum = (colnum < 0) ? 0 : colnum;
                            break;
                        case 2:
                            colreq = NumericUtils.parseInt((String)token.theparams[1]);
                            colreq = (colreq < 0) ? 0 : colreq;
                            colnum = NumericUtils.parseInt((String)token.theparams[0]);
                            colnum = (colnum < 0) ? 0 : colnum;
                            break;
                        case 1:
                            colnum = NumericUtils.parseInt((String)token.theparams[0]);
                            colnum = (colnum < 0) ? 0 : colnum;
                            break;
                        case 0:
                            // With no parameters the scaled fixed-point path is skipped and
                            // NumericUtils.floatToString formats the value.
                            contexp = false;
                            break;
                        default:
                            throw new InvalidNumberParametersException("3015", exp);
                    }
                }
                catch (InvalidParameterTypeException e)
                {
                    throw e;
                }
                catch (InvalidNumberParametersException e)
                {
                    throw e;
                }
                catch (NumericException e)
                {
                    throw new InvalidParameterTypeException(exp, new StringAtom("~F"));
                }
				String temp;
				
				if (contexp)
				{                    
					// The value is scaled by ten to the scalefactor before formatting, so scale 2
					// turns 2.5 into 250. Invariant culture keeps '.' as the decimal separator
					// whatever the thread culture, and the IndexOf test below depends on that.
					double scaled = argument * Math.Pow(10, scalefactor);
					temp = scaled.ToString(System.Globalization.CultureInfo.InvariantCulture);
					// A whole-valued double prints with no point, so the point and the zeros are
					// added by hand. 3 with colreq 2 becomes 3.00, and with colreq 0 or 1 it
					// becomes 3.0. Any other value is printed fixed-point with colreq digits, so
					// 2.567 with colreq 2 gives 2.57.
					if (temp.IndexOf ('.') == -1)
					{
						temp += ".0";
						for (int i = 0; i < colreq - 1 ; i++)
                        {
							temp += "0";
                        }
					}
					else
						temp = scaled.ToString("F" + colreq, System.Globalization.CultureInfo.InvariantCulture);
				}
                else
                {
					temp = NumericUtils.floatToString(argument);
				}

				result.Append(temp);
				
				// This is reached only when fixed-point with zero digits dropped the point. 2.7
				// with colreq 0 prints as 3 and then becomes 3. with the point added.
				if (colreq == 0 && temp.IndexOf('.') == -1)
                {
					result.Append('.');
                }
				// Only strictly positive values get the plus sign, so zero stays unsigned here. ~d
				// and the radix form also mark zero.
				if (argument > 0 && token.hasAt)
                {
                    result.Insert(0, '+');
                }


				// exact holds the overflow character's code, and zero means none was given. When
				// the text is wider than colnum, it is replaced by colnum copies of that
				// character. A width of zero then leaves the field empty.
				if (result.Length > colnum && exact != 0)
				{
					result.Remove(0, result.Length);
					repeatChr(result, (char)exact, colnum, false);
					return ;
				}
                else if (result.Length < colnum)
				{
                    // Padding goes in front, so the number is right-aligned. 2.5 with width 6 and
                    // the default single decimal gives three spaces and then 2.5.
                    repeatChr(result, padchar, colnum - result.Length, true);
					return;
				}
			}
		}
		
		[Serializable]
		private sealed class Load : PrimitiveFunction
		{
			private Globals globals;

			public Load(Globals globals)
			{
				this.globals = globals;
				parameters = 1;
				opParameters = 1;
			}

			/// <summary> This function read the kablok file and evaluate each
			/// sexpression.  Notice that it has an overflowed behavior
			/// and may receive a file port or a string.
			/// </summary>
			/// <param name="args">The filepath's list.</param>
			/// <param name="exp">The expression containing this procedure.</param>
            /// <returns> The result of the last evaluated sexpression.</returns>
            public override Flowable apply(Compound args, Flowable exp)
            {
				FileParserInterface parser = null;
				StringAtom fileName = null;
				TextReader file;
				String modulename;
				Environment env;
				Sexp readsexp;
				Flowable evalResult;
				                
				try
				{
					if (args.getCar() is PortAtom)
                    {
                        fileName = new StringAtom(((PortAtom)args.getCar()).getFilename());
						modulename = fileName.toUnquotedString();
						// Only a pure input port is accepted. IO ports fall to the else branch and
						// are refused like output ports.
						if (((PortAtom) args.getCar()).getDirection() == PortAtom.Direction.INPUT)
                        {
						    file = ((PortAtom) args.getCar()).getAsReader();
							// Loading from the reader behind the current input port is refused.
							// The loop below reads its reader to the end and then closes it.
							if (file == globals.CURRENT_INPUT_PORT.getAsReader())
                            {
								throw new PrimitiveFunctionException("3325", true);
                            }
							try
							{
								// Peek probes the reader without consuming a character, so an
								// unreadable port is reported before anything is evaluated.
								file.Peek();
							}
							catch (System.IO.IOException e)
							{
								string id = "3155";
								object[] theParameters = new object[]{exp};
								throw new PrimitiveFunctionException(id, theParameters, true);
							}
						}
                        else
                        {
							string id = "3290"; 
							Object[] theParameters = new object[]{fileName, exp};
							throw new PrimitiveFunctionException(id, theParameters, true);
						}
					}
                    else if (args.getCar() is StringAtom)
                    {
						fileName = (StringAtom) args.getCar();
						modulename = fileName.toUnquotedString();
						file = new NamedBufferedReader(modulename);
					}
                    else
                    {
						throw new InvalidParameterTypeException(exp, args.getCar());
					}
					// The user environment is the default. A second argument, when present, must
					// be an environment.
					env = globals.THE_USER_ENVIRONMENT;
					if (args.getCdr().getCar() is Environment)
                    {
						env = (Environment)args.getCdr().getCar();
                    }
					else if (args.getCdr() != Compound.nil)
                    {
						throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
					}
					// An empty file yields KStream.theEmptyStream as the result.
					Flowable theResult = KStream.theEmptyStream;
					parser = new KParser(file, globals);

                    try
                    {
                        // Expressions are parsed and evaluated one at a time, and a null parse
                        // marks the end of input. Definitions made before a failing expression
                        // stay in env.
                        readsexp = parser.parse();
                        while (readsexp != null)
                        {
                            theResult = readsexp.evaluate(env, globals);
                            readsexp = parser.parse();
                        }
                    }
                    finally
                    {
                        // The reader is closed even on failure, including a reader taken from a
                        // port the caller passed in.
                        file.Close();
                    }
					evalResult = theResult;
				}
				catch (StopExecutionException e)
				{
					throw e;
				}
				catch (EvaluatorException e)
				{
					throw e;
				}
				catch (UnknownErrorException e)
				{
					throw e;
				}
				catch (KablokException theKablokException)
				{
					throw theKablokException;
				}
				catch (UserThrownKablokException theUserThrownKablokException)
				{
					throw theUserThrownKablokException;
				}
				catch
				{
					throw;
				}
				return evalResult;
			}
			public override System.String ToString()
			{
				return "load";
			}
		}
		
		[Serializable]
		private class LoadCompiled : PrimitiveFunction
		{
			private Globals globals;

			public LoadCompiled(Globals globals)
			{
				this.globals = globals;
				parameters = 1;
				opParameters = 1;
			}

			/// <summary> Loads a compiled module given as "assembly:namespace" and
			/// initializes it in the environment.</summary>
			/// <param name="args">List containing the module name and optionally the environment.</param>
			/// <param name="exp">The expression containing this procedure.</param>
			/// <returns> The result of the module's initialization.
			/// </returns>
			public override Flowable apply(Compound args, Flowable exp)
			{
                Sexp firstArg = args.getCar();
                Sexp secondArg = null;
                Environment environment = globals.THE_USER_ENVIRONMENT;
                if (!(firstArg is StringAtom))
                {
                    throw new InvalidParameterTypeException(exp, firstArg);
                }
                if(args.getCdr() != Compound.nil)
                {
                    // A second argument that is not an environment is ignored here, whereas load
                    // rejects it.
                    if((secondArg = args.getCdr().getCar()) is Environment)
                    {
                        environment = (Environment) secondArg;
                    }
                }
                string names = ((StringAtom)firstArg).getValue();
                // The text is split at the last colon, so the assembly part may contain colons, as
                // a drive-qualified path does. C:\lib\m.dll:Mod gives the assembly C:\lib\m.dll
                // and the namespace Mod. Text without a colon is rejected.
                int lastColon = names.LastIndexOf(':');
                if (lastColon == -1)
                {
                    throw new InvalidParameterValueException(names, exp);
                }
                string assemblyName = names.Substring(0, lastColon);
                string className = names.Substring(lastColon + 1);

                Assembly assembly = null;
                try
                {
                    // The text is first tried as an assembly name. If that fails with
                    // FileNotFoundException or BadImageFormatException, the same text is tried as
                    // a file path.
                    assembly = Assembly.Load(assemblyName);
                }
                catch (FileNotFoundException)
                {
                }
                catch (BadImageFormatException)
                {
                }
                if (assembly == null)
                {
                    assembly = Assembly.LoadFrom(assemblyName);
                    if (assembly == null)
                    {
                        throw new InvalidParameterValueException(assemblyName, exp);
                    }
                }

                // The entry type must be named mainclass inside the given namespace and derive
                // from MainBase. A missing type gives null here, and a wrong base fails at the
                // cast.
                object mainclass = assembly.CreateInstance(className + ".mainclass");
                if (mainclass == null)
                {
                    throw new InvalidParameterValueException(className, exp);
                }
                MainBase mainclassCasted = (MainBase)mainclass;

                // Whatever the module's initialize returns becomes the value of load-compiled.
                return mainclassCasted.initialize(environment, globals);
            }

			public override System.String ToString()
			{
				return "load-compiled";
			}
		}
	}
}
