/*
 * Registers three primitives that read resources embedded in assemblies by manifest name. One
 * returns the whole resource as a string, one wraps it in a PortAtom for reading, and one reports
 * whether it exists. Lookups try the entry assembly, then the calling assembly, then the executing
 * assembly, and the first match wins. Each primitive sets parameters to 1 and opParameters to 0.
 * It needs its argument to be a StringAtom and raises InvalidParameterTypeException for anything
 * else.
 */
using System;
using System.IO;
using System.Reflection;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.evaluator.environments;
using System.Text;

namespace Zenletia.Kablok.Runtime.evaluator.primitives
{
    [Serializable]
    public class ResourceFunctions : FunctionGroup
    {
         public ResourceFunctions(Globals globals)
         {
              functionTable = new Primitive[]{
						new GetResource(),
						new OpenResource(),
						new ProbeResource()
						};
              this.globals = globals;
         }

         /// <summary>
         /// Searches three assemblies in a fixed order. It throws FatalErrorException when none
         /// holds the name, so it never returns null to its callers.
         /// </summary>
         static private Stream GetResourceStream(string name)
         {
              Stream stream = Assembly.GetEntryAssembly().GetManifestResourceStream(name);

              if (stream == null)
              {
                   // Each fallback runs only when the earlier assembly has no resource of that
                   // name.
                   stream = Assembly.GetCallingAssembly().GetManifestResourceStream(name);
                   if (stream == null)
                   {
                        stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
                        if (stream == null)
                        {
                             throw new Kablok.Runtime.exceptions.FatalErrorException("Resource not found: " + name);
                        }
                   }
              }
              return stream;
         }

         [Serializable]
         class GetResource : PrimitiveFunction
         {
              public GetResource()
              {
                   parameters = 1;
                   opParameters = 0;
              }
              public override Flowable apply(Compound args, Flowable exp)
              {
                   if (args.getCar() is StringAtom)
                   {
                        // The StringAtom's unquoted text is used as the manifest resource name.
                        Stream stream = GetResourceStream(((StringAtom)args.getCar()).toUnquotedString());
                        // Disposing the reader also closes the underlying resource stream, so
                        // nothing stays open once the text is read.
                        using (StreamReader reader = new StreamReader(stream))
                             return new StringAtom(reader.ReadToEnd());
                   }
                   else
                   {
                        throw new InvalidParameterTypeException(exp, args.getCar());
                   }
              }
              public override String ToString()
              {
                   return "get-resource";
              }
         }

         [Serializable]
         class OpenResource : PrimitiveFunction
         {
              public OpenResource()
              {
                   parameters = 1;
                   opParameters = 0;
              }

              public override Flowable apply(Compound args, Flowable exp)
              {
                   if (args.getCar() is StringAtom)
                   {
                        // The reader is not disposed here; the returned PortAtom holds the open
                        // stream.
                        return new PortAtom(new StreamReader(GetResourceStream(((StringAtom)args.getCar()).toUnquotedString())));
                   }
                   else
                   {
                        throw new InvalidParameterTypeException(exp, args.getCar());
                   }

              }

              public override String ToString()
              {
                   return "open-resource";
              }
         }

         [Serializable]
         class ProbeResource : PrimitiveFunction
         {
              public ProbeResource()
              {
                   parameters = 1;
                   opParameters = 0;
              }

              public override Flowable apply(Compound args, Flowable exp)
              {
                   if (args.getCar() is StringAtom)
                   {
                        string name = ((StringAtom)args.getCar()).toUnquotedString();

                        // GetManifestResourceInfo returns null instead of throwing when a resource
                        // is missing. A missing resource therefore yields FALSE here rather than
                        // the FatalErrorException that GetResourceStream raises.
                        if (Assembly.GetEntryAssembly().GetManifestResourceInfo(name) == null &&
                                  Assembly.GetCallingAssembly().GetManifestResourceInfo(name) == null &&
                                  Assembly.GetExecutingAssembly().GetManifestResourceInfo(name) == null)
                        {
                             return Globals.FALSE;
                        }
                        else
                        {
                             return Globals.TRUE;
                        }
                   }
                   else
                   {
                        throw new InvalidParameterTypeException(exp, args.getCar());
                   }

              }

              public override String ToString()
              {
                   return "probe-resource";
              }
         }
    }
}
