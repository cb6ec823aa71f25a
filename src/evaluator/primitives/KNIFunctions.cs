/*
 * Provides register-primitive, which adds a primitive at run time from a type name. The string
 * argument is resolved to a type by ImportUtils.getType, an instance is built through its
 * parameterless constructor and cast to Primitive, and that instance is registered in the shared
 * Globals.
 */
using System;
using System.Reflection;
using System.Security;

using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.kni;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;

using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;

namespace Zenletia.Kablok.Runtime.evaluator.primitives
{
	[Serializable]
	public class KNIFunctions : FunctionGroup {
	
	public KNIFunctions(Globals globals) {
		functionTable = new PrimitiveFunction[]
		{
			new RegisterPrimitive(globals)
		};

		this.globals = globals;
	}


	#region RegisterPrimitive
		[Serializable]
		private class RegisterPrimitive : PrimitiveFunction {
		
			Globals globals;

			public RegisterPrimitive(Globals globals) {
				this.globals = globals;
				parameters = 1;
				opParameters = 0;
			}

			public override Flowable apply(Compound args, Flowable exp) {
				if (!(args.getCar() is StringAtom))
				{
					throw new InvalidParameterTypeException(exp,args.getCar());
				}
				
				try
				{
					// toUnquotedString strips the string's quotes so the bare type name is looked
					// up.
					var t =ImportUtils.getType(((StringAtom) args.getCar()).toUnquotedString());
					if (t!=null)
					{
						Primitive p = (Primitive)t.GetConstructor(new System.Type[]{}).Invoke(new object[]{});
						globals.registerPrimitive(p);
						// Returns the new primitive's ToString text as a string atom.
						return new StringAtom(p.ToString());					
					}
				}
				catch (KablokException exc)
				{
					throw exc;
				}
				catch (Exception)
				{
					throw;
				}

				// Reached only when getType returns null; both catch blocks rethrow, so every
				// other failure propagates unchanged.
				throw new PrimitiveFunctionException("3020",new Object[]{args.getCar()},true);
			}

			public override String ToString() {
				return "register-primitive";
			}
		}
	#endregion
	
}
}
