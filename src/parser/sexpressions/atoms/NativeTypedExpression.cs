using System;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.exceptions;
using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;
namespace Zenletia.Kablok.Runtime.parser.sexpressions.atoms
{
	[Serializable()]
	public class NativeTypedExpression:TypedExpression
	{
		

		protected Type theClass;
		protected Object theInstance;

		public virtual String getClassName()
		{
			return theClass.Name;

		}

		public Type getNativeType()
		{
			return theClass;
		}
		public Object getNativeInstance()
		{
			return theInstance ;
		}


		/// <summary>
		/// The instance must not be null, because its runtime type is read here. The descriptive
		/// expression takes the form (NATIVE_OBJECT "type name").
		/// </summary>
		public NativeTypedExpression(Object theInstance):base(Sexp.SS_NATIVE_TYPED_EXPRESSION, null, null)
		{


			theClass = theInstance.GetType();
			this.theInstance = theInstance;
			// Set typeSymbol before building the expression, since the symbol is its head element.
			typeSymbol = SymbolTable.NATIVE_OBJECT;
			expression = new Compound( typeSymbol ,
				new Compound( new StringAtom (theClass.ToString()) ,
				Compound.nil ) );
		}

		/// <summary>
		/// Field access is never allowed on a native object. The error carries the symbol and the
		/// descriptive expression.
		/// </summary>
		public override Flowable access( SymbolAtom s)
		{
			throw new SpecialFormException ("3280", new Object[] {s, getExpression()}, true);
		}

		/// <summary>
		/// Compares the wrapped objects by reference, so two wrappers around one object are eq.
		/// </summary>
		public override bool eq( Sexp eqto)
		{
			bool toReturn = false;
			if (eqto is NativeTypedExpression)
				//It can be compared to any type of NativeTypedExpression
				//because the comparisson if made with the Instance object
				//so no need to test if its a variant of the same Class

				toReturn = theInstance == ((NativeTypedExpression)eqto).theInstance;

			return toReturn;
		}

		/// <summary>
		/// Uses the wrapped type's own Equals, so this is value equality as that type defines it.
		/// </summary>
		public override bool equalp( Sexp eqto)
		{

			bool toReturn = false;
			if (eqto is NativeTypedExpression)
				//It can be compared to any type of NativeTypedExpression
				//because the comparisson if made with the Instance object
				//so no need to test if its a variant of the same Class

				toReturn = theInstance.Equals(((NativeTypedExpression)eqto).theInstance);

			return toReturn;

		}

		/// <summary>
		/// Native objects evaluate to themselves.
		/// </summary>
		public override Flowable evaluate (Environment env, Globals globals)
		{
			return this ;
		}



	}


}
