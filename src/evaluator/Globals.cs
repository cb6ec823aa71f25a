using System;
using System.Collections;
using System.Runtime.CompilerServices;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.primitives;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.exceptions;
using System.Runtime.Serialization;
using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;

namespace Zenletia.Kablok.Runtime.evaluator
{
	/// <summary> Class defining the global state used as root of all the computations done in the system. This is also a Singleton </summary>
	[Serializable()]
	public class Globals : IObjectReference
	{

		/// <summary> Actual Environment being used </summary>
		public static Environment actualenv;

		/// <summary> the static part of the Object global, this variable should be used inside any method when requesting a reference to the global instance </summary>	
		public static Globals actualglobals = null;

		/// <summary> All of the known Kablok Types indexed by name. Each of this hashtable entries correspond to a ^type silo associated
		/// to a type definition </summary>
		[NonSerialized]
		public System.Collections.Hashtable KABLOK_TYPES = new System.Collections.Hashtable();
		/// <summary> Storage of all the 'virtuals and 'definments we have generated  </summary>
		[NonSerialized]
		public Compound FEATURES = Compound.nil;
		public static readonly BooleanAtom TRUE = new BooleanAtom(true);
		public static readonly BooleanAtom FALSE = new BooleanAtom(false);

		/// <summary> User environment to store all defined values for interaction with the system </summary>
		[NonSerialized]
		public Environment THE_USER_ENVIRONMENT;
		/// <summary> System environment  </summary>
		[NonSerialized]
		public Environment THE_SYSTEM_ENVIRONMENT;

		/// <summary>
		/// Primitives added through registerPrimitive, keyed by name, so that reinitialization can
		/// bind them again.
		/// </summary>
		[NonSerialized]
		private System.Collections.Hashtable EXTERNAL_PRIMITIVE_FUNCTIONS = new System.Collections.Hashtable();

		/// <summary>
		/// isSpecialForm matches these with ordinal, case-sensitive string equality.
		/// </summary>
		private static readonly string[] KABLOK_SPECIAL_FORMS = { "def", "def!", "deftype", "defvirtual", "defprop", "set!", "and", "or", "not", "if", "cond", "prog1", "progn", "begin", "^a", "^is", "^has", "^input", "callx", "xector!", "^the", "lambda", "unxector!", "untype!", "progn", "the-environment", "make-environment", "defmacro", "let", "let*", "join", "do-forever", "catch", "quote", "terminal", "deftype!", "deftype-external", "macro-expand" };
		/// <summary> Load the main Kablok primitives  </summary>
		private void loadPrimitives()
		{

			// Load all the primitives from the primitive packages
			readPrimitives(new NumericFunctions(), "numeric");
			// The system frame is a HashFrame, which replaces bindings by name, so a later group
			// wins when two groups define the same name.
			readPrimitives(new StringFunctions(), "theString");
			readPrimitives(new CharFunctions(), "char");
			readPrimitives(new ListFunctions(this), "list");
			readPrimitives(new PortsFunctions(this), "port");
			readPrimitives(new SegmentFunctions(this), "segment");
			readPrimitives(new PathnameFunctions(), "path");
			readPrimitives(new AssocFunctions(), "assoc");
			readPrimitives(new EnvironmentFunctions(this), "env");
			readPrimitives(new GeneralFunctions(this), "general");
			readPrimitives(new HashtableFunctions(this), "hash");
			readPrimitives(new StreamFunctions(this), "stream");
			readPrimitives(new SymbolFunctions(this), "symbol");
			readPrimitives(new VectorFunctions(this), "list");
			readPrimitives(new QuoteFunctions(this), "quote");
			readPrimitives(new KNIFunctions(this), "kni");
			readPrimitives(new PredicateFunctions(this), "predicate");
			readPrimitives(new ResourceFunctions(this), "resource");
		}

		/// <summary> Load the primitives from the specific function group </summary>
		private void readPrimitives(FunctionGroup t, System.String group_name)
		{
			// Requires THE_SYSTEM_ENVIRONMENT, which reinitializeKablok creates before calling
			// this.
			for (int i = 0; i < t.getNumberOfFunctions(); i++)
				THE_SYSTEM_ENVIRONMENT.addBinding(SymbolTable.getSymbol(t.getFunction(i).ToString()), new PrimitiveFunctionAtom(t, i));
		}

		static Globals()
		{
			// Makes legacy code-page encodings available to Encoding.GetEncoding; a static
			// constructor runs this once, before the type is first used.
			System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
		}

		/// <summary> Global state constructor </summary>
		public Globals()
		{
			// Only publishes the instance. The environments stay null until reinitializeKablok
			// runs, so registerPrimitive would fail before that.
			actualglobals = this;
		}

		private void loadSymbols()
		{
		}

		/// <summary> Initialize the various parts of Kablok (primitives, system environment)
		/// and empty the storage (main environment, types, features) </summary>
		public virtual void reinitializeKablok()
		{
			reinitializeKablok(false);
		}

		/// <summary> Initialize the various parts of Kablok (primitives, system environment)
		/// and empty the storage (main environment, types, features) </summary>
		public virtual void reinitializeKablok(bool clear)
		{
			if (THE_SYSTEM_ENVIRONMENT == null)
			{
				THE_SYSTEM_ENVIRONMENT = Zenletia.Kablok.Runtime.evaluator.environments.Environment.makeHashEnvironment();
			}
			else
			{
				// The existing object is kept and only its frame is replaced, so the user
				// environment, whose parent it is, sees the fresh primitives.
				THE_SYSTEM_ENVIRONMENT.changeFrame(new HashFrame());
			}
			FEATURES = Compound.nil;
			loadSymbols();
			loadPrimitives();
			// External primitives are bound after the built-ins, so they replace any built-in of
			// the same name. With clear set they stay recorded but unbound until a later call
			// without it.
			if (!clear)
			{
				System.Collections.IEnumerator en = EXTERNAL_PRIMITIVE_FUNCTIONS.GetEnumerator();
				while (en.MoveNext())
				{
					DictionaryEntry entry = (DictionaryEntry)en.Current;
					Primitive p = (Primitive)entry.Value;
					THE_SYSTEM_ENVIRONMENT.addBinding(SymbolTable.getSymbol(p.ToString()), new PrimitiveFunctionAtom(p));
				}
			}

			if (THE_USER_ENVIRONMENT == null)
			{
				THE_USER_ENVIRONMENT = new Zenletia.Kablok.Runtime.evaluator.environments.Environment(THE_SYSTEM_ENVIRONMENT);
			}
			else
			{
				// Emptied in place; its parent link to the system environment is kept.
				THE_USER_ENVIRONMENT.changeFrame(Zenletia.Kablok.Runtime.evaluator.environments.PairFrame.nil);
			}
			actualenv = THE_USER_ENVIRONMENT;
			GC.Collect();
		}

		public virtual bool registerPrimitive(Primitive function)
		{
			if (function != null)
			{
				// Any existing binding with this name, built-in or external, is rejected. The
				// method returns true or throws, never false.
				Flowable f = THE_SYSTEM_ENVIRONMENT.getValue(function.ToString());
				if (f == null)
				{
					THE_SYSTEM_ENVIRONMENT.addBinding(SymbolTable.getSymbol(function.ToString()), new PrimitiveFunctionAtom(function));

					// Registering the same name again after a clearing reinitialization overwrites
					// this entry.
					EXTERNAL_PRIMITIVE_FUNCTIONS[function.ToString()] = function;
					return true;
				}
				else
				{
					System.Object[] idMessage = { function.ToString() };
					throw new PrimitiveFunctionException("3025", idMessage, true);
				}
			}
			else
			{
				throw new FatalErrorException("Error: PrimitiveFunction theObject required as parameter, null reference received.");
			}
		}

		/// <summary>Answer if the name is the name of a special form. </summary>
		public static bool isSpecialForm(System.String name)
		{
			bool result = false;
			int count = KABLOK_SPECIAL_FORMS.Length;
			// Stops at the first match; a null name never matches.
			for (int i = 0; (!result) && (i < count); i++)
			{
				if (KABLOK_SPECIAL_FORMS[i].Equals(name))
					result = true;
			}
			return result;
		}

		public Object GetRealObject(StreamingContext sc)
		{
			// A deserialized Globals is replaced by the live instance, so the serialized state is
			// discarded. While no instance has been constructed, this yields null.
			return actualglobals;
		}

        /// <summary> Input port to be used, defaults to the console input </summary>
        [NonSerialized]
        public PortAtom CURRENT_INPUT_PORT = new PortAtom(Console.In);

        /// <summary> Output port to be used, defaults to the console output </summary>
        [NonSerialized]
        public PortAtom CURRENT_OUTPUT_PORT = new PortAtom(Console.Out);
	}
}
