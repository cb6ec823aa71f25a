/*
 * Converts values between .NET objects and Kablok s-expressions, and resolves .NET types, methods,
 * constructors and fields from textual descriptions. wrapObject maps CLR primitives onto atoms and
 * puts any other object inside a NativeTypedExpression. The unWrapAs methods go the other way:
 * they first replace a non-empty KStream with its head, and the numeric helpers convert between
 * integer, character, float and rational atoms. Signature strings such as name(int,double) are
 * parsed by the nested TMethod_Description into a name and argument types, which getMethod and
 * getConstructor then pass to reflection. Type names, which may carry an assembly prefix before a
 * colon, are resolved by getNativeType through bounded static caches shared by every caller.
 */
using System;
using System.Collections;
using System.Reflection;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.matcher;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.utils;

namespace Zenletia.Kablok.Runtime.kni
{
	/// <summary>
	/// Clase para el manejo de KNI desde Kablok.
	/// </summary>
	public class ImportUtils
	{        
        #region Casting de objetos
    	/// <summary>
		/// toma un object y lo introduce en el dominio de la libreria
		/// </summary>
		/// <param name="obj">objeto a convertir</param>
		/// <returns>representacion kablok de obj</returns>
		public static Sexp wrapObject( object obj ) {
			// A null reference becomes nil, so on the way back a null and the empty list cannot be
			// told apart.
			if( obj == null ) 
				return Compound.nil; 
			// Values that are already s-expressions pass through unchanged, so wrapping an already
			// wrapped value gives the same value back.
			if( obj is Sexp )
				return (Sexp) obj;
			if( obj is bool ) {				
				if( (bool) obj == false)					
					return Globals.FALSE;
				return Globals.TRUE;
			}
			if( obj is byte)                          
				return new IntegerAtom( (byte)obj);
			if( obj is char)                                      
				return new CharacterAtom( (char)obj );
			if( obj is decimal)              
				return ((System.Decimal)obj % 1 == 0) ? new IntegerAtom( (long)(System.Decimal)obj ) : new FloatAtom( (double)(System.Decimal)obj );
			if( obj is double)               
				return new FloatAtom( (double)obj );
			if( obj is float)                       
				return new FloatAtom( (float) obj );
			if( obj is int)                                      
				return new IntegerAtom( (int)obj );
			if( obj is long)                  
				return new IntegerAtom( (long)obj );
			if( obj is sbyte)                   
				return new IntegerAtom( (sbyte)obj );
			if( obj is short)                 
				return new IntegerAtom( (short)obj );
			if( obj is string)
				return new StringAtom( (string)obj );
			if( obj is uint)
				return new IntegerAtom( (uint)obj );
			if( obj is ulong )                        
				return new IntegerAtom( (long)(System.UInt64)obj );
			if( obj is ushort)                    
				return new IntegerAtom((ushort)obj );
  			// Any other type, such as arrays or user classes, is boxed so that unWrapAsObject can
  			// hand back the same instance.
  			return new NativeTypedExpression(obj);
		}
		public static string unWrapAsString( Flowable obj) {
			// Nil is tested before the stream is unwrapped, so only a bare nil yields null;
			// unWrapAsObject does these two steps in the opposite order.
			if( obj == Compound.nil )
				return null;
			if( obj is KStream && obj != KStream.theEmptyStream)
				obj = obj.getHead();
			if( obj is StringAtom)
				return ((StringAtom) obj).toUnquotedString();
			throw new System.InvalidCastException("Cannot cast "+ obj + " to string");
		}
		public static char unWrapAsChar( Flowable obj) {
			if( obj is KStream && obj != KStream.theEmptyStream)
				obj = obj.getHead();
			if( obj is CharacterAtom)
				return ((CharacterAtom) obj).getChar();
			// Integer atoms are also accepted by casting their value to char, so 65 gives 'A'.
			if( obj is IntegerAtom)
				return (char)((IntegerAtom) obj).getValue();
			throw new System.InvalidCastException("Cannot cast "+ obj + " to char");
		}
		public static bool unWrapAsBoolean( Flowable obj) {
			if( obj is KStream && obj != KStream.theEmptyStream)
				obj = obj.getHead();
			// Only a BooleanAtom is accepted; numbers and nil are not treated as truth values.
			if( obj is BooleanAtom)
				return ((BooleanAtom) obj ).getValue();
			throw new System.InvalidCastException("Cannot cast "+ obj + " to bool");
		}		

		/// <summary>
		/// Shared core of the integral unwrappers; typed is used only in the error message. A float
		/// is truncated toward zero, so 2.9 gives 2 and -2.9 gives -2. A rational goes through its
		/// double value first, so 7/2 becomes 3.5 and then 3.
		/// </summary>
		private static long unWrapKablokInteger( Flowable obj, String typed) {
			if( obj is KStream && obj != KStream.theEmptyStream)
				obj = obj.getHead();
			if( obj is IntegerAtom)
				return ((IntegerAtom) obj ).getValue();
			else if(obj is CharacterAtom)
				return ((CharacterAtom)obj).getChar();
			else if( obj is FloatAtom)
				return (long)((FloatAtom) obj ).getValue();
			else if(obj is RationalAtom)
				return (long)((RationalAtom)obj).doubleValue();

			throw new System.InvalidCastException("Cannot cast "+ obj + " to "+ typed);
		}
		/// <summary>
		/// Floating counterpart of unWrapKablokInteger: integers and characters are widened, so 'A'
		/// gives 65.0.
		/// </summary>
		private static double unWrapKablokFloat( Flowable obj , String typed) {
			if( obj is KStream && obj != KStream.theEmptyStream)
				obj = obj.getHead();
			if( obj is FloatAtom)
				return ((FloatAtom) obj ).getValue();
			else if( obj is IntegerAtom)
				return ((IntegerAtom) obj ).getValue();
			else if(obj is RationalAtom)
				return ((RationalAtom)obj).doubleValue();
			else if(obj is CharacterAtom)
				return ((CharacterAtom)obj).getChar();

			throw new System.InvalidCastException("Cannot cast "+ obj + " to "+ typed);
		}
		/// <summary>
		/// This method and the ones below it up to unWrapAsUlong leave all acceptance rules to
		/// unWrapKablokInteger and only narrow its long result to the target type.
		/// </summary>
		public static byte unWrapAsByte( Flowable obj) {
			return (byte) unWrapKablokInteger( obj , "byte" );
		}
		public static sbyte unWrapAsSbyte( Flowable obj) {
			return (sbyte) unWrapKablokInteger( obj , "sbyte" );
		}
		public static short unWrapAsShort( Flowable obj) {
			return (short) unWrapKablokInteger( obj , "short" );
		}
		public static ushort unWrapAsUshort( Flowable obj) {
			return (ushort) unWrapKablokInteger( obj , "ushort" );
		}
		public static int unWrapAsInt( Flowable obj) {
			return (int) unWrapKablokInteger( obj , "int" );
		}
		public static uint unWrapAsUint( Flowable obj) {
			return (uint) unWrapKablokInteger( obj , "uint" );
		}
		public static long unWrapAsLong( Flowable obj) {
			return unWrapKablokInteger( obj , "long" );
		}
		public static ulong unWrapAsUlong( Flowable obj) {
			return (ulong) unWrapKablokInteger( obj , "ulong" );
		}
		public static float unWrapAsFloat( Flowable obj) {
			return (float) unWrapKablokFloat( obj , "float" );
		}
		public static double unWrapAsDouble( Flowable obj) {
			return (double) unWrapKablokFloat( obj , "double" );
		}
		public static decimal unWrapAsDecimal( Flowable obj) {
			// Integer atoms skip the double path, because a double keeps only 53 bits of mantissa
			// and would round large values such as 2^53+1.
			if( !(obj is IntegerAtom) )
				return (decimal) unWrapKablokFloat( obj , "decimal" );
			return unWrapKablokInteger( obj , "decimal" );
		}	
		/// <summary>
		/// The stream head is taken first and nil then becomes null. Native wrappers give back
		/// their instance, atoms become CLR values, and rationals become double. Any other
		/// s-expression, such as a list or a symbol, is returned unchanged.
		/// </summary>
		public static object unWrapAsObject( Flowable obj) {
			if( obj is KStream && obj != KStream.theEmptyStream)
				obj = obj.getHead();
			if( obj == Compound.nil )
				return null;
			if( obj is NativeTypedExpression)
				return ((NativeTypedExpression) obj).getNativeInstance();
			if( obj is IntegerAtom)
				return ((IntegerAtom) obj ).getValue();
			else if(obj is FloatAtom)
				return ((FloatAtom) obj).getValue();
			else if(obj is RationalAtom)
				return ((RationalAtom)obj).doubleValue();
			else if(obj is StringAtom)
				return((StringAtom)obj).toUnquotedString();
			else if(obj is BooleanAtom)
				return ((BooleanAtom) obj ).getValue();
			else if( obj is CharacterAtom)
				return ((CharacterAtom) obj).getChar();
			return obj;
		}
		#endregion
		#region Metodos para importar el .NET

		/// <summary>
		/// Returns the public methods of the class with the given name.
		/// If staticFlag is set, only the static ones are returned.
		/// </summary>
		/// <param name="clase">The class where searchs</param>
		/// <param name="methodName">method name </param>
		/// <param name="staticFlag">only static methods</param>
		/// <returns>the matching methods</returns>
		private static MethodInfo[] getMethodsByName( Type clase , string methodName, bool staticFlag)
		{
			// Calling GetMethods without flags returns only public methods, both instance and
			// static, including inherited ones. Names are compared with ordinal, case-sensitive
			// equality.
			MethodInfo[] availableMethods = clase.GetMethods();
			ArrayList methodsinside = new ArrayList( availableMethods.Length );
			for(int i = 0; i < availableMethods.Length; i++) 
				if( availableMethods[i].Name.Equals( methodName ) ) 
					if(( staticFlag) && (! availableMethods[i].IsStatic))
						continue;
					else
						methodsinside.Add( availableMethods[i] );
			return ( MethodInfo[] ) methodsinside.ToArray( typeof( MethodInfo ) );
		}

		/// <summary>
		/// Returns the public method described by a signature such as name(type1,type2).
		/// </summary>
		/// <param name="tipo">The class where searchs</param>
		/// <param name="method">method description</param>
		/// <param name="globals">globals</param>
		/// <returns>the method found</returns>
		public static MethodInfo getMethod(Type tipo, string method, Globals globals)
		{
			// method es de la forma: metodo(int,double)
			MethodInfo metodoEncontrado=null;
			// If arguments is null, no parameter list was given and the lookup is by name alone.
			// An overloaded name then raises AmbiguousMatchException, which is rethrown as
			// FatalErrorException. With an explicit list, a method that does not exist returns
			// null instead of raising MethodNotFoundException.
			TMethod_Description metodo = TMethod_Description.parse( method );
			// "average" , [int,int]
			metodoEncontrado = null;
			try{				 
				if( metodo.arguments != null )
					metodoEncontrado = tipo.GetMethod(metodo.name , metodo.arguments);
				else
				{
					if((metodoEncontrado = tipo.GetMethod(metodo.name)) == null){
						object[] error = {metodo.name, tipo.ToString()};
						throw new MethodNotFoundException(error);
					}
				}
			}
			catch(AmbiguousMatchException except)
			{
				throw new FatalErrorException(except.Message);
			}
			return metodoEncontrado;
		}

		/// <summary>
		/// Parsed signature. A null arguments value means no parenthesised list was written, while
		/// an empty array means "()" was written; getMethod and getConstructor depend on this
		/// difference.
		/// </summary>
		private class TMethod_Description
		{ 
			public string name;
			public Type[] arguments;

	
			public TMethod_Description( string name , Type[] arguments ) {
				this.name = name;
				this.arguments = arguments;
			}

			/// <summary>
			/// Example: "average(int,int)" gives the name "average" and the types [Int32, Int32].
			/// Keywords map directly to types, and any other token goes through getType, which
			/// throws ExternalErrorException if the type cannot be resolved.
			/// </summary>
			public static TMethod_Description parse( string method_desc )
			{
				StringTokenizer methodInformation = new StringTokenizer(method_desc , "(,)" , false );
				ArrayList args = new ArrayList();
		
				// An empty description throws a plain Exception, not a runtime exception type.
				if( !methodInformation.hasMoreTokens() ) 
					throw new Exception( "bad method description syntax"  );
				// firstToken = method_name
				string methodName = methodInformation.nextToken("(");
				string rest = methodInformation.rest(); // Probably "(type1, type2 )"
				Type[] parametros=null;
				// "()" gives an empty array. If tokens remain, the block below replaces that
				// array; if neither case applies, parametros stays null.
				if( rest.Equals("()")) // No hay parametros en la llamada a la funcion
				{
					parametros = new Type[0];
				}
				if( methodInformation.hasMoreTokens() ) {

					// mientras llegue el descriptor...
					while( methodInformation.hasMoreTokens() ) 
					{
						Type argumentType =  null;
						string claseN = methodInformation.nextToken();

						// This keyword table matches getBasicType except for "object", which still
						// resolves because getType reaches getBasicType through getNativeType.
						if( claseN.Equals("byte")) 
							argumentType = typeof(System.Byte);
						else if( claseN.Equals("short")) 
							argumentType = typeof(System.Int16);
						else if( claseN.Equals("int")) 
							argumentType = typeof(System.Int32);
						else if( claseN.Equals("long"))
							argumentType = typeof(System.Int64);
						else if( claseN.Equals("ushort")) 
							argumentType = typeof(System.UInt16);
						else if( claseN.Equals("uint")) 
							argumentType = typeof(System.UInt32);
						else if( claseN.Equals("ulong")) 
							argumentType = typeof(System.UInt64);
						else if( claseN.Equals("float")) 
							argumentType = typeof(System.Single);
						else if( claseN.Equals("string")) 
							argumentType = typeof(System.String);
						else if( claseN.Equals("double")) 
							argumentType = typeof(System.Double);
						else if( claseN.Equals("char")) 
							argumentType = typeof(System.Char);
						else if( claseN.Equals("void")) 
							argumentType = typeof(void);
						else if( claseN.Equals("bool")) 
							argumentType = typeof(System.Boolean);
						else if( ! claseN.Equals(" ") ) {	
							argumentType = ImportUtils.getType( claseN );
						}
		
						// Only tokens equal to exactly one space are skipped; other tokens are
						// used as they stand.
						if( ! claseN.Equals(" ")) {
							args.Add( argumentType);
						}
					}
			
					parametros = (Type[]) args.ToArray( typeof(System.Type) );
				}

				return new TMethod_Description( methodName , parametros );
			}
		}

		/// <summary>
		/// Covers public and non-public members, both static and instance.
		/// </summary>
		public static BindingFlags getEverything()
		{
			return BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		}

		/// <summary>
		/// Without a parameter list, the type must have exactly one instance constructor, public or
		/// not. Zero or several constructors both throw FatalErrorException. With a list, the types
		/// must match exactly, and the result is null when nothing matches.
		/// </summary>
		public static ConstructorInfo getConstructor(Type tipo , string signature)
		{
			TMethod_Description metodo = TMethod_Description.parse( signature );
			ConstructorInfo constructorInTipo=null;
			if( metodo.arguments == null )
			{
				ConstructorInfo[] constructors = tipo.GetConstructors(BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic);
				if( constructors.Length != 1)
					throw new FatalErrorException("Llamada a constructor ambigua");
				constructorInTipo = constructors[0];
			}
			else
			{
				constructorInTipo = tipo.GetConstructor(BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic ,
					null,
					metodo.arguments, 
					null );
			}
			return constructorInTipo;
		}
		/// <summary>
		/// Picks the only instance constructor with the given number of parameters. A second
		/// constructor with that count throws FatalErrorException, and no match returns null.
		/// </summary>
		public static ConstructorInfo getConstructor(Type tipo, long numparameters)
		{
			ConstructorInfo constructorInTipo=null;
			ConstructorInfo[] constructors = tipo.GetConstructors(BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic);
			int seencontroconstructor=0;
			for(int i = 0; i < constructors.Length; i++)
			{
				if(constructors[i].GetParameters().Length == numparameters)
				{
					if(seencontroconstructor == 0)
					{
						seencontroconstructor++;
						constructorInTipo = constructors[i];
					}
					else
						throw new FatalErrorException("Llamada a constructor ambigua");
				}
			}
			return constructorInTipo;
		}
		#endregion
		
		#region manejo de tipos nativos y .NET
		/// <summary>
		/// Maps the keyword spellings to CLR types and returns null for anything else, so
		/// getNativeType then goes on to the reflection lookup.
		/// </summary>
		static private Type getBasicType(string type)
		{
			Type clase=null;
			if (type.Equals("byte")) 
				clase = typeof(System.Byte);
			else if (type.Equals("short")) 
				clase = typeof(System.Int16);
			else if (type.Equals("int")) 
				clase = typeof(System.Int32);
			else if (type.Equals("long"))
				clase = typeof(System.Int64);
			else if (type.Equals("ushort")) 
				clase = typeof(System.UInt16);
			else if (type.Equals("uint")) 
				clase = typeof(System.UInt32);
			else if (type.Equals("ulong")) 
				clase = typeof(System.UInt64);
			else if (type.Equals("float")) 
				clase = typeof(System.Single);
			else if (type.Equals("string")) 
				clase = typeof(System.String);
			else if (type.Equals("double")) 
				clase = typeof(System.Double);
			else if (type.Equals("char")) 
				clase = typeof(System.Char);
			else if (type.Equals("void")) 
				clase = typeof(void);
			else if (type.Equals("bool")) 
				clase = typeof(System.Boolean);
			else if (type.Equals("object")) 
				clase = typeof(System.Object);
			return clase;
		}
		/// <summary>
		/// Bounded cache: the Hashtable serves lookups, and the Queue records keys in the order
		/// they were inserted. Eviction follows insertion order, not use, because get does not
		/// refresh an entry.
		/// </summary>
		private class ObjectCache {
			private Hashtable hashClasses;
			private Queue	  queueClasses;
			private int maxCount;
			
			public ObjectCache(int maxCount){
				this.maxCount =  maxCount;
				// A null hash-code provider keeps the default string hash codes, and Comparador
				// decides key equality by ordinal comparison.
				hashClasses = new Hashtable(null, new Comparador());
				queueClasses = new Queue();
			}
			public object get( string key)
			{
				return hashClasses[key];
			}
			public void add(string key, object theValue )
			{

				// Example with maxCount 2: after adding a and b, adding c dequeues a and removes
				// it before c is stored.
				if(queueClasses.Count == maxCount)
				{
					hashClasses.Remove( queueClasses.Dequeue() );
				}
				// Hashtable.Add throws on a duplicate key, so an existing entry is removed first
				// and the new value replaces it.
				if(hashClasses.Contains( key ))
					hashClasses.Remove(key);
				hashClasses.Add(key,theValue);
				queueClasses.Enqueue(key);
			}
			private class Comparador : IComparer
			{
		#region IComparer Members
		
				public int Compare(object x, object y)
				{
					string one=(string)x;
					string other=(string)y;
					return String.CompareOrdinal(one,other);
				}
		#endregion
			}
		}
		/// <summary>
		/// Capacities are 50 types, 100 methods and 10 assemblies. These fields are static, so
		/// their contents are shared for the life of the process.
		/// </summary>
		static private ObjectCache typeCache = new ObjectCache(50);
		static private ObjectCache methodCache = new ObjectCache(100);
		static private ObjectCache assemblyCache = new ObjectCache(10);

		/// <summary>
		/// The cache is checked first, using the full original string. Basic keywords come next and
		/// are not cached. After that the string is split into an assembly part and a type name,
		/// and reflection is used. The result is null if the type cannot be resolved, and only
		/// types that are found are cached.
		/// </summary>
		public static Type getNativeType(string clase)
		{
			Type theType = null;
			string fullName = clase;
			// miramos en nuestra cache de clases
			theType = (Type)typeCache.get(clase);
			if( theType != null ) return theType;
			
			theType = getBasicType(clase);
			if(theType != null) return theType;

			// Splitting on the last colon lets the assembly part contain colons. For
			// "C:\libs\x.dll:Ns.T", the assembly part is "C:\libs\x.dll" and the type name is
			// "Ns.T".
			int lasthalfpoint=clase.LastIndexOf(':');
			string assemblycad=null;
			Assembly myAssembly=null;
			if(lasthalfpoint != -1) {
				assemblycad=clase.Substring(0,lasthalfpoint);
			}
			// When there is no colon, lasthalfpoint is -1, so Substring(0) keeps the whole string.
			clase = clase.Substring(lasthalfpoint+1);
			if (assemblycad != null) {
				// solo cargamos si no estaba...
				try {
					myAssembly=(Assembly)assemblyCache.get(assemblycad);
					if(myAssembly == null) {
						// The prefix is first tried as an assembly name, and any failure is
						// swallowed.
						myAssembly = Assembly.Load(assemblycad);
						assemblyCache.add(assemblycad,myAssembly);
					}
				}
				catch{					
					myAssembly=null;
				}
				if(myAssembly == null) {
					try {
						// Next the prefix is tried as a file path. If this also fails,
						// Type.GetType on the bare name is used below.
						myAssembly = Assembly.LoadFrom(assemblycad);
						assemblyCache.add(assemblycad,myAssembly);
					} catch  {}
				}
				if(myAssembly != null) {
					theType = myAssembly.GetType(clase);
				} else {

					theType = Type.GetType(clase);
				}
			} else {
				theType = Type.GetType(clase);
			}
			// Lo añadimos a la cache si lo encontramos...
			if(theType != null) typeCache.add(fullName,theType);

			return theType;
		}

		/// <summary>
		/// Throwing form of getNativeType, used where an unresolved name must be an error.
		/// </summary>
		public static Type getType(string clase) {
			Type theType=getNativeType(clase);
			if( theType == null )
			{
				throw new ExternalErrorException("3425",new object[]{clase});
			}
			return theType;
		}
		/// <summary>
		/// Resolves a public parameterless method named accessorName and pairs it with the symbol
		/// as [symbol, MethodInfo].
		/// </summary>
		static object[] getField( SymbolAtom fieldName , string accesorName , Type clase) 
		{
			MethodInfo newMethod;
			try {
				newMethod = clase.GetMethod(accesorName, new Type[0]);
			}
			catch(AmbiguousMatchException ame) {
				throw new Exception( "field "+fieldName+" not found : "+ ame);
			}
			if( newMethod == null )
				throw new ExternalErrorException("3425",new object[]{"field "+ fieldName +" not found"});
			return new object[]{fieldName,newMethod}; 
		}
		/// <summary>
		/// Walks both lists in step, and only symbols ends the loop, so access must be at least as
		/// long and every car of access must be a StringAtom.
		/// </summary>
		public static ArrayList getFields(Compound symbols , Compound access , Type clase) 
		{
			ArrayList fields = new ArrayList();
			while( symbols != Compound.nil ) {
				fields.Add( getField( (SymbolAtom)symbols.getCar() , ((StringAtom)access.getCar()).toUnquotedString() , clase ) );
				symbols = symbols.getCdr();
				access = access.getCdr();
			}
			return fields;
		}
		/// <summary>
		/// Searches instance fields of the runtime type, public or not. A private field declared
		/// only on a base class is not found by this lookup.
		/// </summary>
		public static object getField(object instance , string fieldName)
		{
			Type instanceType = instance.GetType();
			FieldInfo field = instanceType.GetField( fieldName , BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance);
			if( field != null )
				return field.GetValue( instance );
			throw new ExternalErrorException("3425",new object[]{"field not found"});
		}
		public static object getStaticField(string theClass , string fieldName)
		{
			Type instanceType = getType( theClass );
			FieldInfo field = instanceType.GetField( fieldName , BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Static);
			if( field != null )
				return field.GetValue(  null );
			throw new ExternalErrorException("3425",new object[]{"field "+ fieldName +" not found"});
		}
		#endregion

		public static Sexp wrapString( string theString )
		{
			if( theString == null )
				return Compound.nil;
			return new StringAtom( theString );
		}

		public static Sexp wrapSexp( Sexp sexp )
		{
			if( sexp == null )
				return Compound.nil;
			return sexp;
		}

		/// <summary>
		/// Unlike wrapObject, primitives are boxed too, so wrapNetObject(5) gives a
		/// NativeTypedExpression rather than an IntegerAtom.
		/// </summary>
		public static Sexp wrapNetObject( object theObject )
		{
			if( theObject == null )
				return Compound.nil;
			return new NativeTypedExpression( theObject );
		}

	}


}
