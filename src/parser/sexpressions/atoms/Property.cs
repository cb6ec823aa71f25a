/*
 * Describes a type constructor that cannot be used as one. build and execbody throw plain
 * exceptions. apply and match throw SpecialFormException with code 3246. callXOperator returns the
 * empty stream, so it yields no results. Printing shows the type symbol inside braces, labelled as
 * a property.
 */
using System;
using System.Text;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.exceptions;
using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;
namespace Zenletia.Kablok.Runtime.parser.sexpressions.atoms
{
	[Serializable()]
	public class Property:TypeConstructor
	{
		
		#region Methods

		public override Flowable build(Frame bs, Sexp exp, Environment env, Globals globals)
		{
			throw new Exception("This should not be called");
		}

		public override void  execbody(Environment env, Globals globals)
		{
			throw new Exception("This should not be called");
		}
		
		public override Flowable callXOperator(Sexp parm1, Globals parm2)
		{
			return KStream.theEmptyStream;			
		}
		/// <summary>
		/// Returns the runtime type, so a subclass reports its own type rather than Property.
		/// </summary>
		public virtual System.Type getTypeClass ()
		{
			return this.GetType ();
		}

		public override Flowable apply(Compound parm1, Flowable exp, Globals parm3 )
		{
			throw new SpecialFormException ("3246" , new Object[] { "Property" , parm1}, true);
		}

		/// <summary>
		/// Passes an empty string where apply passes its arguments, because no argument list is
		/// available here.
		/// </summary>
		public override Flowable match(Compound expr, Environment env, Globals globals)
		{			
			throw new SpecialFormException ("3246" , new Object[] { "Property" , ""}, true);
		}

		public override String ToString()
		{
			StringBuilder sb = new StringBuilder("{");
			sb.Append(type);
			sb.Append(" property : ");	
			
			sb.Append("}");
			return sb.ToString();
		}

		public override void  printObject(System.IO.TextWriter port)
		{
			port.Write('{');
			type.printObject(port);

			port.Write(" property : ");
						
			port.Write('}');
		}

		#endregion


		#region Constructors

		/// <summary>
		/// Sets neither type nor functor, so both stay null until assigned elsewhere.
		/// </summary>
		public Property()
		{
		}


		#endregion
		
	}

}
