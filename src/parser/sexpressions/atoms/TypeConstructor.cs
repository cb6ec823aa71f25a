using System;
using System.Text;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.utils;
using Zenletia.Kablok.Runtime.exceptions;
using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;
namespace Zenletia.Kablok.Runtime.parser.sexpressions.atoms
{
	[Serializable()]
	public abstract class TypeConstructor:Atom, Ifable, DelayedCallInterface
	{
		public SymbolAtom type;
		public SymbolAtom functor;
        protected Environment env;
        protected Globals globals;

		public abstract void execbody(Environment env, Globals globals);
		public abstract Flowable match(Compound expr, Environment env, Globals globals);

		protected TypeConstructor()
		{
		}

		protected TypeConstructor(SymbolAtom s)
		{
			this.functor = s;
		}


		public virtual Flowable call(int label, Object[] state, Sexp aSexp)
		{
			throw new Exception("This method shouldn't be called here");
		}

		public virtual Flowable smatch(Sexp expr, Environment env, Globals globals)
		{
			Flowable toReturn = KStream.theEmptyStream;
			if (expr is Compound)
			{
				toReturn = match((Compound) expr, env, globals);
			}
			else if (expr is TypedExpression)
			{
				// A typed expression holds (functor arg...), so the functor is dropped and only
				// the arguments are matched. Anything that is neither compound nor typed gives the
				// empty stream.
				toReturn = match(((Compound)((TypedExpression) expr).getExpression()).getCdr(), env, globals);
			}
			return toReturn;
		}

		public override Atom typeOf()
		{
			return Sexp.SS_TYPE_CONSTRUCTOR;
		}

		public override String ToString()
		{
			// Only the type is shown, e.g. a constructor of type point prints as {point type : }.
			StringBuilder sb = new StringBuilder("{");
			sb.Append(type);
			sb.Append(" type : ");
	
			sb.Append("}");
			return sb.ToString();
		}

		public override void  printObject(System.IO.TextWriter port)
		{
			port.Write('{');
			type.printObject(port);
			port.Write(" type : ");	
			port.Write('}');
		}

		/// <summary> Applies a TypeConstructor, using the parameters given in the argument.
		/// 
		/// The application of the typeconstructor performs two actions.
		/// The first action is to match, using the pattern, the information given in the argument.
		/// If the match fails, the expression is returned when it is a symbol; otherwise an Exception
		/// is thrown.
		/// If the match succeeds, the second action take place. The second action creates a new environment,
		/// a frame in the environment and a binding, in the frame, from the symbol self to the object just created.
		/// The created object then has its body executed and it is returned.
		/// </summary>
		public override Flowable apply(Compound args, Flowable exp, Globals globals)
		{
			// match gives the empty stream on failure. Otherwise it gives a stream whose head is
			// the Frame of pattern bindings.
			Flowable v = match(args, env, globals);
			if (v != KStream.theEmptyStream)
			{
				// The new object keeps (functor arg...) as its expression, so it prints as the
				// call that built it.
				return build((Frame) v.getHead() , new Compound(functor , args) , env, globals);
			}
			else if (exp is SymbolAtom)
			{
				return exp;
			}
			else
			{
				throw new OutOfTheLanguageException (exp);
			}
		}
		
		public override Flowable apply(Flowable args, Flowable exp, Globals globals)
		{
			if (args == KStream.theEmptyStream )
			{
				return KStream.theEmptyStream;
			}
			else if (args is Compound )
			{
				//Shortcut
				return apply((Compound) args, exp, globals) ;
			}
			else 
			{
				// Stream arguments are applied one element at a time and the results merged.
				return args.flatmap( new ApplyLambda(this, exp, globals));
			}
		}

		public override Flowable callXOperator(Sexp args, Globals globals)
		{
			Flowable v = match((Compound) args , env, globals);
			if (v != KStream.theEmptyStream)
			{
				// Stored on the instance because ApplyLambda2 reads constructor.globals later,
				// when the stream of frames is forced. Each matching frame builds one object.
				this.globals = globals;
				return v.flatmap(new ApplyLambda2((Compound) args, this));
			}
			else
			{
				return KStream.theEmptyStream; 
			}
		}

		public virtual Flowable build(Frame bs, Sexp exp, Environment env, Globals globals)
		{
			// Order matters. k captures the extended environment before self is added. changeFrame
			// then installs the grown frame, so both the body and slot access through k see self
			// bound to k.
			env = env.adjoin(bs);
			TypedExpression k = new TypedExpression(type, env , exp);
			env.changeFrame(bs.growFrame(new Binding (SymbolTable.SELF , k)));
			execbody(env, globals);
			return k;			
		}

		public virtual SymbolAtom getType()
		{
			return this.type;
		}

		public virtual Flowable ifmethod(int label, Environment env, Globals globals) 
		{					
			throw new Exception("This method should never be called: TypeConstructor.ifmethod");
		}

		public virtual Environment getEnvironment()
		{
			return env;
		}

		public virtual Environment setEnvironment(Environment env)
		{
			return this.env = env;
		}

		public virtual SymbolAtom getFunctor()
		{
			return this.functor;
		}

		public override bool equal(Sexp eqto)
		{
			return eq(eqto);
		}

		public override bool equalp(Sexp eqto)
		{
			return this == eqto;
		}

		private class ApplyLambda2:InternalFunction
		{
			public ApplyLambda2(Flowable args, TypeConstructor constructor)
			{
				this.constructor = constructor;
				this.args = args;
			}
			public override Flowable apply(Sexp f)
			{
				return constructor.build((Frame) f , new Compound(constructor.functor , (Compound) args), constructor.env, constructor.globals) ;
			}
			
			TypeConstructor constructor;
			Flowable args;
		}
	}
}
