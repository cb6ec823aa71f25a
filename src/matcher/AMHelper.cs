/*
 * Tests whether an s-expression belongs to a named type. The test first compares the value's own
 * type with the symbol by reference. It then tries each value bound to the type's name in the
 * environment, as a Property match or as a TypeConstructor match on the list's head.
 */
using System;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.parser;
using Zenletia.Kablok.Runtime.utils;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.kni;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.exceptions;


namespace Zenletia.Kablok.Runtime.matcher
{
	public sealed class AMHelper
	{
		public static bool isType(SymbolAtom type, Sexp referent,Zenletia.Kablok.Runtime.evaluator.environments.Environment env, Globals globals)
		{
			bool matches=false;

			if( referent.typeOf() == type ) // A nativetypedexpression always matches with its type.
				matches = true;
			else
			{
				
				// The bindings form a stream. The loop stops at the first success, at null or at
				// the empty stream; a non-empty result stream counts as a match.
				for( Flowable value = env.getValue( type.getName()) ; !matches && (value != null) && value != KStream.theEmptyStream ; value = value.tail() )
				{
					Sexp sameValueInEnv = value.getHead();
					if( sameValueInEnv is Property) // for example numbers instance of complex
					{
						matches = ((Property) sameValueInEnv).smatch( referent , env , globals ) != KStream.theEmptyStream;
					}
					else if( sameValueInEnv is TypeConstructor && referent is Compound && 
						((TypeConstructor)sameValueInEnv).functor == ((Compound)referent).car )
					{
						matches = ((TypeConstructor)sameValueInEnv).match( ((Compound)referent).cdr , env , globals ) != KStream.theEmptyStream;
					}
				}
			}
			return matches;
		}
	}
}
