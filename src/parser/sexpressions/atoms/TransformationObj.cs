/*
 * Callable atom that rewrites a typed expression bottom-up, using a Khash table keyed by operator
 * name. For a typed expression headed by a symbol, every argument is transformed recursively
 * first. Then the functions stored for that name are tried in order, and the first whose result
 * differs from the KABLOK_SYSTEM_APPLICATION marker supplies the result. If the table has no
 * entry, or every function declines, the symbol's value in the captured environment is applied to
 * the transformed arguments instead. Any other value passes through unchanged.
 */
using System;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.evaluator.environments;

namespace Zenletia.Kablok.Runtime.parser.sexpressions.atoms
{
     public class TransformationObj : Atom
     {
          Khash table;
          Zenletia.Kablok.Runtime.evaluator.environments.Environment env;
          Zenletia.Kablok.Runtime.evaluator.Globals globals;

          public TransformationObj(Flowable tableO, Zenletia.Kablok.Runtime.evaluator.environments.Environment env, Zenletia.Kablok.Runtime.evaluator.Globals globals)
          {
               // Anything other than a Khash, including null, is rejected here, so table is set
               // whenever construction succeeds.
               if (tableO is Khash)
                    table = (Khash)tableO;
               else
                    throw new Exception("Invalid deftransformation");
               this.env = env;
               this.globals = globals;
          }

          protected Sexp applyTransformation(Sexp obj)
          {
               if (obj.typedExpressionp())
               {
                    Compound expression = (Compound)obj.getExpression();
                    bool isOperator = false;
                    Flowable result = null;
                    if (expression.getCar() is SymbolAtom)
                    {
                         // The operator symbol's text, wrapped as a StringAtom, is the key into
                         // table.
                         StringAtom first = new StringAtom(((SymbolAtom)expression.getCar()).ToString());
                         Compound argVals = Compound.nil;
                         expression = expression.getCdr();
                         while (expression != Compound.nil)
                         {
                              // Transformed arguments are consed in reverse and then put back in
                              // order by nreverse. For example, (f a b) builds (b' a') and ends as
                              // (a' b').
                              argVals = new Compound(applyTransformation(expression.getCar()), argVals);
                              expression = expression.getCdr();
                         }
                         argVals = argVals.nreverse();
                         Sexp replacement = table.get(first);
                         if (replacement != null)
                         {
                              // A table entry must be a SegmentAtom holding a list of candidate
                              // functions; otherwise this cast throws.
                              Compound funcs = ((SegmentAtom)replacement).segmentValue();
                              while (funcs != Compound.nil)
                              {

                                   // Each candidate receives the marker as its exp argument.
                                   // Returning that same marker object means the candidate
                                   // declines; the check is by reference.
                                   result = funcs.getCar().apply(argVals, SymbolTable.KABLOK_SYSTEM_APPLICATION, globals);
                                   if (result == SymbolTable.KABLOK_SYSTEM_APPLICATION)
                                   {
                                        funcs = funcs.getCdr();
                                   }
                                   else
                                   {
                                        isOperator = true;
                                        break;
                                   }
                              }
                              if (!isOperator)
                              {
                                   // When every candidate declines, the operator's variable value
                                   // is applied with a null exp.
                                   result = env.lookupVariable(SymbolTable.getSymbol(first.toUnquotedString())).apply(argVals, null, globals).getHead();
                              }
                         }
                         else
                         {
                              result = env.lookupVariable(SymbolTable.getSymbol(first.toUnquotedString())).apply(argVals, null, globals).getHead();
                         }
                         return result.getHead();
                    }
                    else
                         return obj;
               }
               else
                    return obj;
          }

          public override Flowable apply(Compound args, Flowable exp, Zenletia.Kablok.Runtime.evaluator.Globals globals)
          {
               // Only the first argument is transformed. The globals parameter is not used;
               // applyTransformation reads the globals captured by the constructor.
               return applyTransformation(args.getCar());
          }
          public override Boolean eq(Sexp eqto)
          {
               // All three equality tests compare identity only.
               return this == eqto;
          }

          public override Boolean equal(Sexp eqto)
          {
               return this == eqto;
          }

          public override Boolean equalp(Sexp eqto)
          {
               return this == eqto;
          }

          public override Atom typeOf()
          {
               return null;
          }

          public override string ToString()
          {
               return "<transformation-object>";
          }
          public override void printObject(System.IO.TextWriter port)
          {
               port.Write(this.ToString());
          }
     }
}
