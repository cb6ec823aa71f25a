using System;
using System.Text;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.utils;
using System.IO; 

namespace Zenletia.Kablok.Runtime.evaluator.primitives {

    /// <summary>
    /// Summary description for PathnameFunctions.
    /// </summary>
    [Serializable()]
	public class PathnameFunctions : FunctionGroup { 

		public PathnameFunctions()  {
			PrimitiveFunction[] arrayFunct = {
												 new MakePathname(),
												 new PathnameDevice(),
												 new PathnameDirectory(),
												 new PathnameName(),
												 new PathnameType()
											 };
			functionTable = arrayFunct;
		}

		#region [ MakePathname Class ]
		[Serializable()]
		class MakePathname : PrimitiveFunction {

			public MakePathname()  {
				parameters = 4;
				opParameters = 0;
			}
			public override Flowable apply(Compound args, Flowable exp) {
				// The arguments are checked left to right, and the first one that is not a string
				// is the one reported.
				if (args.getCar() is StringAtom ) {
					if (args.getCdr().getCar() is StringAtom ) {
						if (args.getCdr().getCdr().getCar() is StringAtom ) {
							if (args.getCdr().getCdr().getCdr().getCar() is StringAtom ) {
								StringBuilder resp = new StringBuilder();
								// The result takes the form "device:\directory\name.type". For
								// example, ("C", "docs", "a", "txt") gives "C:\docs\a.txt".
								resp.Append(((StringAtom)args.getCar()).toUnquotedString());
								resp.Append(':');
								resp.Append('\\');
								resp.Append(((StringAtom)args.getCdr().getCar()).toUnquotedString());
								resp.Append('\\');
								resp.Append(((StringAtom)args.getCdr().getCdr().getCar()).toUnquotedString());
								resp.Append('.');
								resp.Append(((StringAtom)args.getCdr().getCdr().getCdr().getCar()).toUnquotedString());
								return new StringAtom(resp.ToString());
							}
							else
								throw new InvalidParameterTypeException(exp, args.getCdr().getCdr().getCdr().getCar());
						} 
						else
							throw new InvalidParameterTypeException(exp, args.getCdr().getCdr().getCar());
					}
					else
						throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
				}
				else
					throw new InvalidParameterTypeException(exp, args.getCar());
			}
			public override String ToString() {
				return "make-pathname";
			}
		}
		#endregion

		#region [ PathnameDevice Class ]
		[Serializable()]
		class PathnameDevice : PrimitiveFunction {

			public PathnameDevice()  {
				parameters = 1;
				opParameters = 0;
			}
			public override Flowable apply(Compound args, Flowable exp) {
				if (args.getCar() is StringAtom ) {
					String arg = ((StringAtom)args.getCar()).toUnquotedString();
					// A path starting with '\' or lacking ':' has no device. Otherwise the device
					// is the text before the first ':', so "C:\dir\f.txt" gives "C", and ":x"
					// gives nil.
					if ( arg.StartsWith("\\") || arg.IndexOf(':') == -1)
						return Compound.nil;
					String resp = arg.Substring(0,arg.IndexOf(':'));
					if (resp.Equals(""))
						return Compound.nil;
					else
						return new StringAtom(resp);
				}
				else
					throw new InvalidParameterTypeException(exp, args.getCar());
			}
			public override String ToString() {
				return "pathname-device";
			}
		}
		#endregion

		#region [ PathnameDirectory Class ]
		[Serializable()]
		class PathnameDirectory : PrimitiveFunction {

			public PathnameDirectory()  {
				parameters = 1;
				opParameters = 0;
			}

			public override Flowable apply(Compound args, Flowable exp) {
				if (args.getCar() is StringAtom ) {
					String arg = ((StringAtom)args.getCar()).toUnquotedString();

					//CASO: que se pregunte por la direccion de un archivo 
					if (File.Exists(arg)) {
						// Paths that exist on disk are checked first, so the result depends on the
						// file system. A file gives its containing directory, and a directory
						// gives its own full path.
						FileInfo fi = new FileInfo(arg);
						return new StringAtom(fi.DirectoryName);
					} else {
						//CASO: que se pregunte por la direccion de un directorio
						if (Directory.Exists(arg)) {
							DirectoryInfo di = new DirectoryInfo(arg);
							return new StringAtom(di.FullName);
						}
						//CASO: que se construya sobre el directorio actual
						else {
							//se busca el directorio del archivo
							FileInfo fi = new FileInfo(arg);
							// A relative path that exists nowhere is resolved against the current
							// directory. The prefix is stripped below so that the relative
							// directory is returned. For example, with the current directory
							// "C:\work", "sub\f.txt" gives "C:\work\sub" and then "sub".
							String dirF = (fi.Directory == null) ? "" : fi.Directory.FullName;
							//se toma el directorio de trabajo actual
							String actDir = Directory.GetCurrentDirectory();
							
							//se corrige la direccion de resultado para que retorne solo la parte que corresponde a directorio
							if (!arg.StartsWith(actDir) && dirF.StartsWith(actDir))
							{
								//la direccion que salio no coincide completamente con el directorio de trabajo 
								if (! dirF.Equals(actDir))
									dirF = dirF.Substring(actDir.TrimEnd('\\', '/').Length + 1);//corrige la direccion quitandole el prefijo del directorio de trabajo, quitandole el '\' 
								//la direccion que salio coincide con el directorio de trabajo
								else
									dirF = "";
							}
							//si dio direccion de resultado
							if ( ! dirF.Equals(""))
							{
								//se corrige el resultado para que no tenga el caracter '\' al final, ni sea de la forma "c:\", solo el caso de la raiz de c:\  
								if ( ! dirF.EndsWith(":\\") && dirF[dirF.Length-1] == '\\' )
									dirF = dirF.Substring(0, dirF.Length-1);
								return new StringAtom(dirF);
							}
							else
								return Compound.nil;
						}
					}
				}
				else
					throw new InvalidParameterTypeException(exp, args.getCar());
			}
			public override String ToString() {
				return "pathname-directory";
			}
		}
		#endregion

		#region [ PathnameName Class ]
		[Serializable()]
		class PathnameName : PrimitiveFunction {

			public PathnameName()  {
				parameters = 1;
				opParameters = 0;
			}
			public override Flowable apply(Compound args, Flowable exp) {
				if (args.getCar() is StringAtom ) {
					String arg = ((StringAtom)args.getCar()).toUnquotedString();
					FileSystemInfo fi = null;
					// An empty string is rejected before its last character is read.
					if (arg.Length == 0)
						throw new InvalidParameterValueException(args.getCar(), exp);
					// si la direccion es un archivo
					if (arg[arg.Length - 1] != '\\' && arg[arg.Length - 1] != Path.DirectorySeparatorChar)
						fi = new FileInfo(arg);
					else
						fi = new DirectoryInfo(arg);

					// se toma la parte del nombre de la direccion
					String resp = fi.Name;
					// se le quita los caracteres de fin '\', por si ya que ese archivo es un directorio en la direccion de entrada
					if (resp[resp.Length-1] == '\\')
						resp = resp.Substring(0,resp.Length-1);
					// se pone entendible la parte del archivo de la direccion
					resp = StringUtils.reverse(resp);
					// Reversing makes the first '.' the last one in the name, so only the final
					// extension is dropped. For example, "a.tar.gz" reverses to "zg.rat.a", ini is
					// 3, and the result reverses back to "a.tar". With no '.', IndexOf gives -1,
					// ini is 0, and the whole name is kept.
					int ini = resp.IndexOf('.') + 1;
					int tam = resp.Length - ini;
					resp = resp.Substring(ini, tam);
					// In the reversed text the first '\' is the last one in the original, so only
					// what follows the last '\' is kept.
					tam = resp.IndexOf('\\');
					ini = 0;
					// si la extension es un directorio
					if (tam != -1)
						resp = resp.Substring(ini, tam);	
					//se devuelve el nombre al orden original
					resp = StringUtils.reverse(resp);
                                        return new StringAtom(resp);
				}
				else
					throw new InvalidParameterTypeException(exp, args.getCar());
			}
			public override String ToString() {
				return "pathname-name";
			}
		}
		#endregion

		#region [ PathnameType Class ]
		[Serializable()]
		class PathnameType : PrimitiveFunction {

			public PathnameType()  {
				parameters = 1;
				opParameters = 0;
			}
			public override Flowable apply(Compound args, Flowable exp) {
				if (args.getCar() is StringAtom ) {
					FileInfo fi = new FileInfo(((StringAtom)args.getCar()).toUnquotedString());
					// Extension includes the leading '.', and only the final one counts, so
					// "a.tar.gz" gives "gz".
					String resp = fi.Extension;
					if (resp == "" )
						return Compound.nil;
					//se toma la extension sin el caracter '.' en la posicion '0' del string de respuesta
					if (resp[0] == '.')
						resp = resp.Substring(1);
                                        return new StringAtom(resp);
				}
				else
					throw new InvalidParameterTypeException(exp, args.getCar());
			}
			public override String ToString() {
				return "pathname-type";
			}
		}
		#endregion
	}
}
