/*
 * Implements the evaluator's string primitives as nested PrimitiveFunction subclasses, which the
 * StringFunctions constructor gathers into the inherited functionTable. Each primitive's
 * constructor sets its arity fields. Its apply walks the Compound argument list with getCar and
 * getCdr, checks each argument's atom type, and returns a result atom or Globals.TRUE or
 * Globals.FALSE. A wrong type raises InvalidParameterTypeException naming the offending argument.
 * Out-of-range indexes, bad radixes and unparsable numbers raise PrimitiveFunctionException with a
 * numeric code and detail objects. The exp parameter is used only to give those exceptions
 * context. string-set! is the one primitive here that changes an existing atom; the others build
 * fresh values.
 */
namespace Zenletia.Kablok.Runtime.evaluator.primitives
{
    using Zenletia.Kablok.Runtime.evaluator;
    using Zenletia.Kablok.Runtime.parser.sexpressions;
    using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
    using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using Zenletia.Kablok.Runtime.evaluator.streams;
    using Zenletia.Kablok.Runtime.exceptions;
    using Zenletia.Kablok.Runtime.utils;

    /// <summary>
    /// Groups the string primitives so they can be installed as one set through the FunctionGroup
    /// base.
    /// </summary>
    [Serializable]
    public class StringFunctions : FunctionGroup
    {
        public StringFunctions() : base()
        {
            // Holds one instance of each nested primitive. A primitive defined below but left out
            // of this array cannot be reached through this group, so a new primitive must also be
            // added here.
            this.functionTable = new PrimitiveFunction[] 
            {
                    new StringP(),
                    new MakeString(),
                    new String(),
                    new StringLength(),
                    new StringRef(),
                    new StringSetBan(),
                    new StringEquP(),
                    new StringCiEquP(),
                    new Substring(),
                    new StringAppend(),
                    new StringToNumber(),
                    new StringCiGtP(),
                    new StringCiLtP(),
                    new StringCiGtEquP(),
                    new StringCiLtEquP(),
                    new StringLtEquP(),
                    new StringGtEquP(),
                    new StringLtP(),
                    new StringGtP(),
                    new StringCapitalize(),
                    new StringDowncase(),
                    new StringUpcase(),
                    new StringToList()
            };
        }

        /// <summary>
        /// string? predicate: it never throws, and an argument of any type yields a boolean.
        /// </summary>
        [Serializable]
        sealed class StringP : PrimitiveFunction
        {
            public StringP()
                : base()
            {
                // One required argument and no optional ones; apply reads only the first element
                // of args.
                this.parameters = 1;
                this.opParameters = 0;
            }

            public override streams.Flowable apply(Compound args, streams.Flowable exp)
            {
                // Only a StringAtom counts; a character or a symbol gives Globals.FALSE.
                if (args.getCar() is StringAtom)
                {
                    return Globals.TRUE;
                }
                else
                {
                    return Globals.FALSE;
                }
            }

            public override string ToString()
            {
                return @"string?";
            }
        }

        /// <summary>
        /// make-string: builds a string of a given length filled with one character, which defaults
        /// to a space.
        /// </summary>
        [Serializable]
        sealed class MakeString : PrimitiveFunction
        {
            public MakeString()
                : base()
            {
                // The fill character is optional, so the second list element may be absent.
                this.parameters = 1;
                this.opParameters = 1;
            }

            public override streams.Flowable apply(Compound args, streams.Flowable exp)
            {
                Sexp s1 = args.getCar();
                
                if (s1 is IntegerAtom)
                {
                    // The integer value is narrowed to int before the sign check and the
                    // StringBuilder sizing below.
                    int count = (int)((IntegerAtom)s1).thevalue;
                    Sexp s2 = null;

                    // s2 is assigned inside the condition. When there is no second argument it
                    // stays null and the space default below is used. Otherwise it must be a
                    // CharacterAtom, or the else branch reports s2 as the wrong type.
                    if (args.getCdr() == Compound.nil || (s2 = args.getCdr().getCar()) is CharacterAtom)
                    {
                        // A zero count is allowed and yields an empty string. A negative count is
                        // a value error rather than a type error, reported against the count
                        // argument.
                        if (count >= 0)
                        {
                            // Replaced only when a fill character was passed. For example,
                            // (make-string 3 #\a) appends 'a' three times to give "aaa".
                            char c = ' ';

                            if (s2 != null)
                            {
                                c = ((CharacterAtom)s2).getChar();
                            }

                            // Pre-sizing to count fits the buffer exactly. The loop then uses
                            // count as its own down-counter, so count is no longer the original
                            // length after it.
                            StringBuilder sb = new StringBuilder(count);
                            for (; count > 0; --count)
                            {
                                sb.Append(c);
                            }

                            return new StringAtom(sb.ToString());
                        }
                        else
                        {
                            throw new InvalidParameterValueException(s1, exp);
                        }
                    }
                    else
                    {
                        throw new InvalidParameterTypeException(exp, s2);
                    }
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, s1);
                }
            }

            public override string ToString()
            {
                return @"make-string";
            }
        }

        /// <summary>
        /// string: joins zero or more character arguments into a new string, in argument order.
        /// </summary>
        [Serializable]
        sealed class String : PrimitiveFunction
        {
            public String()
                : base()
            {
                // ZERO_OR_MORE allows a call with no arguments, which produces an empty string.
                this.parameters = ZERO_OR_MORE;
                this.opParameters = 0;
            }

            public override streams.Flowable apply(Compound args, streams.Flowable exp)
            {
                StringBuilder sb = new StringBuilder();

                // Advances args itself until it reaches Compound.nil; the list is read once and
                // not kept.
                for (; args != Compound.nil; args = args.getCdr())
                {
                    if (args.getCar() is CharacterAtom)
                    {
                        sb.Append(((CharacterAtom)args.getCar()).getChar());
                    }
                    else
                    {
                        // Stops at the first non-character argument, so nothing is returned for a
                        // list that mixes types.
                        throw new InvalidParameterTypeException(exp, args.getCar());
                    }
                }

                return new StringAtom(sb.ToString());
            }

            public override string ToString()
            {
                return @"string";
            }
        }

        /// <summary>
        /// string-length: returns the StringAtom's Length() as a new IntegerAtom.
        /// </summary>
        [Serializable]
        sealed class StringLength : PrimitiveFunction
        {
            public StringLength()
                : base()
            {
                this.parameters = 1;
                this.opParameters = 0;
            }

            public override streams.Flowable apply(Compound args, streams.Flowable exp)
            {
                if (args.getCar() is StringAtom)
                {
                    // The length comes from the atom's own Length() rather than from its unquoted
                    // text.
                    return new IntegerAtom(((StringAtom)args.getCar()).Length());
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }
            }

            public override string ToString()
            {
                return @"string-Length";
            }
        }

        /// <summary>
        /// string-ref: returns the character at a zero-based index as a new CharacterAtom.
        /// </summary>
        [Serializable]
        sealed class StringRef : PrimitiveFunction
        {
            public StringRef()
                : base()
            {
                this.parameters = 2;
                this.opParameters = 0;
            }

            public override streams.Flowable apply(Compound args, streams.Flowable exp)
            {
                if (args.getCar() is StringAtom && args.getCdr().getCar() is IntegerAtom)
                {
                    // Accepts indexes from 0 to Length() - 1 inclusive. For "abc", indexes 0 to 2
                    // pass and 3 fails, so charAt is only reached in range.
                    if (((IntegerAtom)args.getCdr().getCar()).thevalue >= 0 && ((IntegerAtom)args.getCdr().getCar()).thevalue < ((StringAtom)args.getCar()).Length())
                    {
                        return new CharacterAtom(((StringAtom)args.getCar()).charAt((int)((IntegerAtom)args.getCdr().getCar()).thevalue));
                    }
                    else
                    {
                        // An out-of-range index uses code 3320 and carries the index atom and the
                        // expression. substring and string-set! use the same code for their range
                        // failures.
                        throw new PrimitiveFunctionException("3320", new object[] { args.getCdr().getCar(), exp }, true);
                    }
                }
                else if (!(args.getCar() is StringAtom))
                {
                    // The first argument is tested before the index, so when both are wrong the
                    // string position is the one reported.
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
                }
            }

            public override string ToString()
            {
                return @"string-ref";
            }
        }

        /// <summary>
        /// string-set!: replaces one character of an existing StringAtom in place, so every holder
        /// of that atom sees the change.
        /// </summary>
        [Serializable]
        sealed class StringSetBan : PrimitiveFunction
        {
            public StringSetBan()
                : base()
            {
                this.parameters = 3;
                this.opParameters = 0;
            }

            public override streams.Flowable apply(Compound args, streams.Flowable exp)
            {
                // All three argument types must match before anything is changed. A type error
                // therefore leaves the string untouched.
                if (args.getCar() is StringAtom && args.getCdr().getCar() is IntegerAtom && args.getCdr().getCdr().getCar() is CharacterAtom)
                {
                    // Uses the same 0 to Length() - 1 range as string-ref. For "abc", index 3 is
                    // rejected before setChar is called.
                    if (((IntegerAtom)args.getCdr().getCar()).thevalue >= 0 && ((IntegerAtom)args.getCdr().getCar()).thevalue < ((StringAtom)args.getCar()).Length())
                    {
                        ((StringAtom)args.getCar()).setChar((int)((IntegerAtom)args.getCdr().getCar()).thevalue, ((CharacterAtom)args.getCdr().getCdr().getCar()).getChar());
                        // The result is the CharacterAtom that was written, not the modified
                        // string.
                        return args.getCdr().getCdr().getCar();
                    }
                    else
                    {
                        throw new PrimitiveFunctionException("3320", new object[] { args.getCdr().getCar(), exp }, true);
                    }
                }
                else if (!(args.getCar() is StringAtom))
                {
                    // Type failures are reported in argument order: the string first, then the
                    // index, then the character.
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }
                else if (!(args.getCdr().getCar() is IntegerAtom))
                {
                    throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, args.getCdr().getCdr().getCar());
                }
            }

            public override string ToString()
            {
                return @"string-set!";
            }
        }

        /// <summary>
        /// string=?: compares two strings case-sensitively and requires both arguments to be
        /// strings.
        /// </summary>
        [Serializable]
        sealed class StringEquP : PrimitiveFunction
        {
            public StringEquP()
                : base()
            {
                this.parameters = 2;
                this.opParameters = 0;
            }

            public override streams.Flowable apply(Compound args, streams.Flowable exp)
            {
                if (args.getCar() is StringAtom)
                {
                    if (args.getCdr().getCar() is StringAtom)
                    {
                        // The == test comes first, so the same atom passed as both arguments
                        // answers TRUE at once. Otherwise the result follows the atoms' own
                        // Equals, not a character comparison done in this class.
                        if (args.getCar() == args.getCdr().getCar())
                        {
                            return Globals.TRUE;
                        }
                        else if (!args.getCar().Equals(args.getCdr().getCar()))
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
                        throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
                    }
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }
            }

            public override string ToString()
            {
                return @"string=?";
            }
        }

        /// <summary>
        /// string-ci=?: like string=? but compares the lowercased unquoted texts.
        /// </summary>
        [Serializable]
        sealed class StringCiEquP : PrimitiveFunction
        {
            public StringCiEquP()
                : base()
            {
                this.parameters = 2;
                this.opParameters = 0;
            }

            public override streams.Flowable apply(Compound args, streams.Flowable exp)
            {
                if (args.getCar() is StringAtom)
                {
                    if (args.getCdr().getCar() is StringAtom)
                    {
                        // Both texts are lowercased with the current culture's rules and then
                        // compared ordinally. "ABC" and "abc" both become "abc", CompareOrdinal
                        // returns 0, and the result is TRUE.
                        if (args.getCar() == args.getCdr().getCar())
                        {
                            return Globals.TRUE;
                        }
                        else if (string.CompareOrdinal(args.getCar().toUnquotedString().ToLower(), args.getCdr().getCar().toUnquotedString().ToLower()) != 0)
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
                        throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
                    }
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }
            }


            public override string ToString()
            {
                return @"string-ci=?";
            }
        }

        /// <summary>
        /// string-ci&gt;?: case-insensitive "greater than" on the lowercased texts.
        /// </summary>
        [Serializable]
        sealed class StringCiGtP : PrimitiveFunction
        {
            public StringCiGtP()
                : base()
            {
                this.parameters = 2;
                this.opParameters = 0;
            }

            public override streams.Flowable apply(Compound args, streams.Flowable exp)
            {
                if (args.getCar() is StringAtom)
                {
                    if (args.getCdr().getCar() is StringAtom)
                    {
                        // A string is never greater than itself, so passing one atom twice answers
                        // FALSE before any text is compared.
                        if (args.getCar() == args.getCdr().getCar())
                        {
                            return Globals.FALSE;
                        }
                        else if (string.CompareOrdinal(args.getCar().toUnquotedString().ToLower(), args.getCdr().getCar().toUnquotedString().ToLower()) <= 0)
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
                        throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
                    }
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }
            }

            public override string ToString()
            {
                return @"string-ci>?";
            }
        }

        /// <summary>
        /// string-ci&lt;?: case-insensitive "less than"; it mirrors string-ci&gt;? with the
        /// inequality reversed.
        /// </summary>
        [Serializable]
        sealed class StringCiLtP : PrimitiveFunction
        {
            public StringCiLtP()
                : base()
            {
                this.parameters = 2;
                this.opParameters = 0;
            }

            public override streams.Flowable apply(Compound args, streams.Flowable exp)
            {
                if (args.getCar() is StringAtom)
                {
                    if (args.getCdr().getCar() is StringAtom)
                    {
                        // The same atom twice is not strictly less than itself, so the answer is
                        // FALSE.
                        if (args.getCar() == args.getCdr().getCar())
                        {
                            return Globals.FALSE;
                        }
                        else if (string.CompareOrdinal(args.getCar().toUnquotedString().ToLower(), args.getCdr().getCar().toUnquotedString().ToLower()) >= 0)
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
                        throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
                    }
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }
            }
            public override string ToString()
            {
                return @"string-ci<?";
            }
        }

        /// <summary>
        /// string-ci&lt;=?: TRUE unless the first lowercased text sorts after the second.
        /// </summary>
        [Serializable]
        sealed class StringCiLtEquP : PrimitiveFunction
        {
            public StringCiLtEquP()
                : base()
            {
                this.parameters = 2;
                this.opParameters = 0;
            }

            public override streams.Flowable apply(Compound args, streams.Flowable exp)
            {
                if (args.getCar() is StringAtom)
                {
                    if (args.getCdr().getCar() is StringAtom)
                    {
                        // Identical atoms satisfy "less or equal" without comparing. Texts that
                        // are equal after lowercasing fall through to TRUE as well.
                        if (args.getCar() == args.getCdr().getCar())
                        {
                            return Globals.TRUE;
                        }
                        else if (string.CompareOrdinal(args.getCar().toUnquotedString().ToLower(), args.getCdr().getCar().toUnquotedString().ToLower()) > 0)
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
                        throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
                    }
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }
            }

            public override string ToString()
            {
                return @"string-ci<=?";
            }
        }

        /// <summary>
        /// string-ci&gt;=?: TRUE unless the first lowercased text sorts before the second.
        /// </summary>
        [Serializable]
        sealed class StringCiGtEquP : PrimitiveFunction
        {
            public StringCiGtEquP()
                : base()
            {
                this.parameters = 2;
                this.opParameters = 0;
            }

            public override streams.Flowable apply(Compound args, streams.Flowable exp)
            {
                if (args.getCar() is StringAtom)
                {
                    if (args.getCdr().getCar() is StringAtom)
                    {
                        if (args.getCar() == args.getCdr().getCar())
                        {
                            return Globals.TRUE;
                        }
                        else if (string.CompareOrdinal(args.getCar().toUnquotedString().ToLower(), args.getCdr().getCar().toUnquotedString().ToLower()) < 0)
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
                        throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
                    }
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }
            }


            public override string ToString()
            {
                return @"string-ci>=?";
            }
        }

        /// <summary>
        /// string&gt;?: case-sensitive "greater than" by ordinal UTF-16 code units.
        /// </summary>
        [Serializable]
        sealed class StringGtP : PrimitiveFunction
        {
            public StringGtP()
                : base()
            {
                this.parameters = 2;
                this.opParameters = 0;
            }


            public override streams.Flowable apply(Compound args, streams.Flowable exp)
            {
                // Both arguments are read once into locals. Unlike the sibling comparisons, later
                // checks use these locals instead of walking args again.
                Sexp sexp1=  args.getCar();
                Sexp sexp2 = args.getCdr().getCar();
                
                if (sexp1 is StringAtom)
                {
                    if (sexp2 is StringAtom)
                    {
                        // Ordinal comparison ranks uppercase before lowercase: "a" versus "Z"
                        // compares 97 with 90, so "a" > "Z" is TRUE, while the ci variant would
                        // lower "Z" to "z" and answer FALSE.
                        if (sexp1 == sexp2)
                        {
                            return Globals.FALSE;
                        }
                        else if (string.CompareOrdinal(sexp1.toUnquotedString(),sexp2.toUnquotedString()) <= 0)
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
                        throw new InvalidParameterTypeException(exp, sexp2);
                    }
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, sexp1);
                }
            }


            public override string ToString()
            {
                return @"string>?";
            }
        }

        /// <summary>
        /// string&lt;?: case-sensitive "less than" by ordinal code units.
        /// </summary>
        [Serializable]
        sealed class StringLtP : PrimitiveFunction
        {
            public StringLtP()
                : base()
            {
                this.parameters = 2;
                this.opParameters = 0;
            }

            public override streams.Flowable apply(Compound args, streams.Flowable exp)
            {
                if (args.getCar() is StringAtom)
                {
                    if (args.getCdr().getCar() is StringAtom)
                    {
                        // The same atom twice is not less than itself. For distinct atoms, a
                        // comparison of zero or more gives FALSE.
                        if (args.getCar() == args.getCdr().getCar())
                        {
                            return Globals.FALSE;
                        }
                        else if (string.CompareOrdinal(args.getCar().toUnquotedString(), args.getCdr().getCar().toUnquotedString()) >= 0)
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
                        throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
                    }
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }
            }

            public override string ToString()
            {
                return @"string<?";
            }
        }

        /// <summary>
        /// string&lt;=?: case-sensitive; TRUE unless the first text sorts after the second
        /// ordinally.
        /// </summary>
        [Serializable]
        sealed class StringLtEquP : PrimitiveFunction
        {
            public StringLtEquP()
                : base()
            {
                this.parameters = 2;
                this.opParameters = 0;
            }

            public override streams.Flowable apply(Compound args, streams.Flowable exp)
            {
                if (args.getCar() is StringAtom)
                {
                    if (args.getCdr().getCar() is StringAtom)
                    {
                        // The identity shortcut and equal texts both yield TRUE, so only a
                        // positive CompareOrdinal result gives FALSE.
                        if (args.getCar() == args.getCdr().getCar())
                        {
                            return Globals.TRUE;
                        }
                        else if (string.CompareOrdinal(args.getCar().toUnquotedString(), args.getCdr().getCar().toUnquotedString()) > 0)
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
                        throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
                    }
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }
            }

            public override string ToString()
            {
                return @"string<=?";
            }
        }

        /// <summary>
        /// string&gt;=?: case-sensitive; TRUE unless the first text sorts before the second
        /// ordinally.
        /// </summary>
        [Serializable]
        sealed class StringGtEquP : PrimitiveFunction
        {
            public StringGtEquP()
                : base()
            {
                this.parameters = 2;
                this.opParameters = 0;
            }

            public override streams.Flowable apply(Compound args, streams.Flowable exp)
            {
                if (args.getCar() is StringAtom)
                {
                    if (args.getCdr().getCar() is StringAtom)
                    {
                        if (args.getCar() == args.getCdr().getCar())
                        {
                            return Globals.TRUE;
                        }
                        else if (string.CompareOrdinal(args.getCar().toUnquotedString(),args.getCdr().getCar().toUnquotedString()) < 0)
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
                        throw new InvalidParameterTypeException(exp, args.getCdr().getCar());
                    }
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }
            }

            public override string ToString()
            {
                return @"string>=?";
            }
        }

        /// <summary>
        /// substring: returns the characters from start up to, but not including, end. end is
        /// optional and defaults to the string's length.
        /// </summary>
        [Serializable]
        sealed class Substring : PrimitiveFunction
        {
            public Substring()
                : base()
            {
                // Two required arguments (string and start) plus an optional end index.
                this.parameters = 2;
                this.opParameters = 1;
            }

            public override streams.Flowable apply(Compound args, streams.Flowable exp)
            {
                Sexp s,ss;
                
                s = args.getCar();
                ss = args.getCdr().getCar();                
                // sss stays null when the list ends after start; that null selects the default end
                // below.
                Sexp sss = (args.getCdr().getCdr() == Compound.nil) ? null : args.getCdr().getCdr().getCar();

                if (s is StringAtom)
                {
                    if (ss is IntegerAtom)
                    {
                        long start = ((IntegerAtom)ss).thevalue;
                        // start may equal Length(), which yields an empty string. For "hello",
                        // start 5 is allowed and start 6 fails with code 3320.
                        if (start < 0 || start > ((StringAtom)s).Length())
                        {
                            throw new PrimitiveFunctionException("3320", new object[] { ss, exp }, true);
                        }

                        // end must satisfy start <= end <= Length(). This keeps the count passed
                        // to Substring non-negative and inside the text.
                        long end = 0;
                        if (sss == null)
                        {
                            end = ((StringAtom)s).Length();
                        }
                        else if (sss is IntegerAtom)
                        {
                            end = ((IntegerAtom)sss).thevalue;
                            // Each bound failure reports the end atom itself, so the message names
                            // the index that broke the rule.
                            if (end < 0 || end > ((StringAtom)s).Length() || end < start)
                            {
                                throw new PrimitiveFunctionException("3320", new object[] { sss, exp }, true);
                            }
                        }
                        else
                        {
                            throw new InvalidParameterTypeException(exp, sss);
                        }

                        // Converts the end index into a length for string.Substring. For "hello"
                        // with start 1 and end 3, this is Substring(1, 2), which gives "el".
                        return new StringAtom(((StringAtom)s).toUnquotedString().Substring((int)start, (int)(end - start)));
                    }
                    else
                    {
                        throw new InvalidParameterTypeException(exp, ss);
                    }
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, s);
                }
            }

            public override string ToString()
            {
                return @"substring";
            }
        }

        /// <summary>
        /// string-append: concatenates any number of strings into a new StringAtom; with no
        /// arguments the result is empty.
        /// </summary>
        [Serializable]
        sealed class StringAppend : PrimitiveFunction
        {
            public StringAppend()
                : base()
            {
                this.parameters = ZERO_OR_MORE;
                this.opParameters = 0;
            }

            public override streams.Flowable apply(Compound args, streams.Flowable exp)
            {
                // The first pass checks every argument's type and sums their lengths before
                // anything is built. A bad argument anywhere stops the call before any
                // concatenation.
                int count = 0;

                Compound tempArgs;
                for (tempArgs = args; tempArgs != Compound.nil; tempArgs = tempArgs.getCdr())
                {
                    if (tempArgs.getCar() is StringAtom)
                    {
                        count += ((StringAtom)tempArgs.getCar()).Length();
                    }
                    else
                    {
                        throw new InvalidParameterTypeException(exp, tempArgs.getCar());
                    }
                }

                // The summed length sizes the builder. The second pass can cast without checks
                // because the first pass already confirmed every element is a StringAtom.
                StringBuilder sb = new StringBuilder(count);
                for (; args != Compound.nil; args = args.getCdr())
                {
                    sb.Append(((StringAtom)args.getCar()).toUnquotedString());
                }

                // Always a new atom, even for a single argument, so later string-set! calls on the
                // result do not touch the inputs.
                return new StringAtom(sb.ToString());
            }

            public override string ToString()
            {
                return @"string-Append";
            }
        }

        /// <summary>
        /// string-downcase: returns a lowercased copy and leaves the argument atom unchanged.
        /// </summary>
        [Serializable]
        sealed class StringDowncase : PrimitiveFunction
        {
            public StringDowncase()
                : base()
            {
                this.parameters = 1;
                this.opParameters = 0;
            }

            public override streams.Flowable apply(Compound args, streams.Flowable exp)
            {
                if (args.getCar() is StringAtom)
                {
                    // string.ToLower() with no arguments uses the current culture's casing rules.
                    return new StringAtom(args.getCar().toUnquotedString().ToLower());
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }
            }

            public override string ToString()
            {
                return @"string-downcase";
            }
        }

        /// <summary>
        /// string-upcase: returns an uppercased copy using the current culture's casing rules.
        /// </summary>
        [Serializable]
        sealed class StringUpcase : PrimitiveFunction
        {
            public StringUpcase()
                : base()
            {
                this.parameters = 1;
                this.opParameters = 0;
            }

            public override streams.Flowable apply(Compound args, streams.Flowable exp)
            {
                if (args.getCar() is StringAtom)
                {
                    return new StringAtom(args.getCar().toUnquotedString().ToUpper());
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }
            }

            public override string ToString()
            {
                return @"string-upcase";
            }
        }

        /// <summary>
        /// string-capitalize: uppercases the first character of each run of letters and digits and
        /// lowercases the rest of that run.
        /// </summary>
        [Serializable]
        sealed class StringCapitalize : PrimitiveFunction
        {
            public StringCapitalize()
                : base()
            {
                this.parameters = 1;
                this.opParameters = 0;
            }

            public override streams.Flowable apply(Compound args, streams.Flowable exp)
            {
                if (args.getCar() is StringAtom)
                {
                    string s = args.getCar().toUnquotedString();
                    // Starts false so the first character is always uppercased.
                    bool previousCharacterWasAlphanumeric = false;
                    int length = s.Length;
                    StringBuilder sb = new StringBuilder(length);

                    for (int i = 0; i < length; i++)
                    {
                        char currentCharacter = s[i];
                        // The case chosen depends only on the character before. For "hello
                        // world-foo" the result is "Hello World-Foo". For "x1y" it is "X1y",
                        // because the digit '1' counts as alphanumeric and keeps 'y' in the same
                        // run.
                        if (previousCharacterWasAlphanumeric)
                        {
                            sb.Append(Char.ToLower(currentCharacter));
                        }
                        else
                        {
                            sb.Append(Char.ToUpper(currentCharacter));
                        }
                        // Updated after appending, so this character decides the case of the next
                        // one. Punctuation and spaces reset it and start a new run.
                        previousCharacterWasAlphanumeric = Char.IsLetterOrDigit(currentCharacter);
                    }

                    // Non-letter characters pass through Char.ToUpper or Char.ToLower unchanged,
                    // so the result has the same length as the input.
                    return new StringAtom(sb.ToString());
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }
            }

            public override string ToString()
            {
                return @"string-capitalize";
            }
        }

        /// <summary>
        /// string-&gt;number: parses text into an IntegerAtom, FloatAtom, RationalAtom or
        /// ComplexAtom. It takes an optional radix argument and honours #x, #o, #b and #c( )
        /// prefixes.
        /// </summary>
        [Serializable]
        sealed class StringToNumber : PrimitiveFunction
        {
            public StringToNumber()
                : base()
            {
                // The text is required; the radix is optional and defaults to 10.
                this.parameters = 1;
                this.opParameters = 1;
            }

            /// <summary>
            /// Tests a character against the allowed set for a radix, after lowercasing it. This
            /// means 'A' to 'F' pass for radix 16. The signs '+' and '-' are in every set, so they
            /// are accepted wherever digits are.
            /// </summary>
            private bool isValidDigit(char c, int radix)
            {
                string s;
                switch (radix)
                {
                    case 2: s = @"+-01"; break;
                    case 8: s = @"+-01234567"; break;
                    case 10: s = @"+-0123456789"; break;
                    case 16: s = @"+-0123456789abcdef"; break;
                    // A radix outside the four listed gets an empty set, so no character passes.
                    // apply only ever passes 2, 8, 10 or 16.
                    default: s = ""; break;
                }

                if (s.IndexOf(Char.ToLower(c)) != -1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            public override streams.Flowable apply(Compound args, streams.Flowable exp)
            {
                Sexp car = args.getCar();
                // The radix argument is read only when a second list element exists; otherwise it
                // stays null and the default applies.
                Sexp radixarg = args.getCdr() != Compound.nil ? args.getCdr().getCar() : null;

                if (!(car is StringAtom))
                {
                    throw new InvalidParameterTypeException(exp, car);
                }
                if (radixarg != null && !(radixarg is IntegerAtom))
                {
                    throw new InvalidParameterTypeException(exp, radixarg);
                }
                // The radix can change twice: first to a valid radix argument, then to the value
                // implied by a #x, #o or #b prefix, which overrides it.
                int radix = 10;
                if (radixarg != null)
                {
                    switch ((int)((IntegerAtom)radixarg).thevalue)
                    {
                        case 10:
                        case 2:
                        case 8:
                        case 16:
                            radix = (int)((IntegerAtom)radixarg).thevalue;
                            break;
                        default:
                            // Any radix other than 2, 8, 10 or 16 fails with code 3440 before the
                            // text is looked at.
                            throw new PrimitiveFunctionException("3440", new object[] { radixarg, exp }, true);
                    }
                }

                StringBuilder buf = new StringBuilder(car.toUnquotedString());
                // isDouble and isRational record whether a '.' or '/' was seen. inSecond routes
                // later characters into the second buffer, for the denominator or the imaginary
                // part.
                bool isComplex = false, isDouble = false, isRational = false, inSecond = false;
                // The uppercase copy makes the prefix tests case-insensitive. It is taken once
                // here and is not refreshed after buf is trimmed below.
                string upperString = buf.ToString().ToUpper();

                // A radix prefix is only stripped when something follows it. For "#x1F", buf
                // becomes "1F" and radix becomes 16.
                if (buf.Length > 2 && upperString.StartsWith(@"#"))
                {
                    if (upperString.StartsWith(@"#X"))
                    {
                        buf.Remove(0, 2);
                        radix = 16;
                    }
                    else if (upperString.StartsWith(@"#O"))
                    {
                        buf.Remove(0, 2);
                        radix = 8;
                    }
                    else if (upperString.StartsWith(@"#B"))
                    {
                        buf.Remove(0, 2);
                        radix = 2;
                    }
                }

                // Complex text has the form "#c(re im)". For "#c(1 2)", '(' is at index 2, so
                // start is 3; ')' is at index 6, and the trimmed text between them is "1 2".
                if (buf.Length > 3 && upperString.StartsWith("#C") && buf[buf.Length - 1] == ')')
                {
                    // Uses the first '(' and the first ')' in buf, so only the text between that
                    // pair is parsed.
                    int start = buf.ToString().IndexOf('(') + 1;
                    int last = buf.ToString().IndexOf(')');
                    buf = new StringBuilder((buf.ToString().Substring(start, last - start)).Trim());
                    isComplex = true;
                }

                // first holds the integer, numerator, decimal or real part. second holds the
                // denominator or imaginary part. Both are sized to the whole buffer.
                StringBuilder first = new StringBuilder(buf.Length);
                StringBuilder second = new StringBuilder(buf.Length);

                // The text must start with an allowed character or '.'. Empty text, or text
                // starting with something else, is reported as a type error on the original
                // argument.
                if (buf.Length > 0 && (isValidDigit(buf[0], radix) || buf[0] == '.'))
                {
                    for (int i = 0; i < buf.Length; i++)
                    {
                        // In complex mode a space switches to the imaginary part and clears
                        // isDouble. After the loop, isDouble therefore describes only the second
                        // part, and the first part is checked for '.' separately below.
                        if (buf[i] == ' ' && isComplex != false)
                        {
                            inSecond = true;
                            isDouble = false;
                        }
                        else if (buf[i] == '.' && !isDouble && !isRational)
                        {
                            // Only one '.' per part, and never together with '/'. The dot is kept
                            // in the buffer so Double.Parse can read it.
                            isDouble = true;
                            if (inSecond)
                            {
                                second.Append(buf[i]);
                            }
                            else
                            {
                                first.Append(buf[i]);
                            }
                        }
                        else if (buf[i] == '/' && !isRational && !isDouble)
                        {
                            // The '/' is dropped and digits after it go into second. For "3/4",
                            // first is "3" and second is "4".
                            isRational = true;
                            inSecond = true;
                        }
                        else if (isValidDigit(buf.ToString()[i], radix))
                        {
                            // Valid digits and signs go into whichever part is active.
                            if (inSecond)
                            {
                                second.Append(buf[i]);
                            }
                            else
                            {
                                first.Append(buf[i]);
                            }
                        }
                        else
                        {
                            // Any other character, such as a second '/' or a letter outside the
                            // radix, rejects the whole argument.
                            throw new InvalidParameterTypeException(exp, car);
                        }
                    }

                    // Decimals, rationals and complexes are parsed only in base 10. For "#x1.8"
                    // the '.' passes the loop but fails here with code 3460 and the radix.
                    if ((isComplex || isDouble || isRational) && radix != 10)
                    {
                        throw new PrimitiveFunctionException("3460", new object[] { radix.ToString(), exp }, true);
                    }

                    // Every parse below can throw FormatException or OverflowException. The catch
                    // at the end turns both into code 3440 with the text and radix.
                    try
                    {
                        if (isComplex)
                        {
                            // "#c(5)" leaves second empty; appending 0 makes the imaginary part
                            // "0", so the result is 5 + 0i with integer parts.
                            if (second.Length == 0)
                            {
                                second.Append(0);
                                isDouble = false;
                            }
                            // isDouble here means the imaginary part had a '.'. For "1.5 2.5" both
                            // parts become FloatAtom. For "1.5 2" isDouble was cleared at the
                            // space, so the else branch builds a float real part and an integer
                            // imaginary part.
                            if (isDouble)
                            {
                                // The real part's type is chosen by looking for '.' in first,
                                // because the isDouble flag was reset at the space.
                                if (first.ToString().IndexOf('.') != -1)
                                {
                                    return new ComplexAtom(new FloatAtom(Double.Parse(first.ToString(), CultureInfo.InvariantCulture)), new FloatAtom(Double.Parse(second.ToString(), CultureInfo.InvariantCulture)));
                                }
                                else
                                {
                                    return new ComplexAtom(new IntegerAtom(Int64.Parse(first.ToString())), new FloatAtom(Double.Parse(second.ToString(), CultureInfo.InvariantCulture)));
                                }

                            }
                            else
                            {
                                // Integer imaginary part. The real part is still a float only if
                                // first holds a '.'.
                                if (first.ToString().IndexOf('.') != -1)
                                {
                                    return new ComplexAtom(new FloatAtom(Double.Parse(first.ToString(), CultureInfo.InvariantCulture)), new IntegerAtom(Int64.Parse(second.ToString())));
                                }
                                else
                                {
                                    return new ComplexAtom(new IntegerAtom(Int64.Parse(first.ToString())), new IntegerAtom(Int64.Parse(second.ToString())));
                                }
                            }
                        }
                        else if (isRational)
                        {
                            // Numerator and denominator are parsed as base-10 Int64 values; "3/4"
                            // gives RationalAtom(3, 4).
                            return new RationalAtom(Int64.Parse(first.ToString()), Int64.Parse(second.ToString()));
                        }
                        else if (isDouble)
                        {
                            // InvariantCulture makes '.' the decimal separator whatever the
                            // current culture is, so "1.5" always parses as one and a half.
                            return new FloatAtom(Double.Parse(first.ToString(), CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            // Plain integers are the only form parsed in a non-decimal radix. For
                            // "#x1F" the text "1F" is passed to NumericUtils.parseLong with radix
                            // 16.
                            try
                            {
                                return new IntegerAtom(NumericUtils.parseLong(first.ToString(), radix));

                            }
                            catch (NumericException)
                            {
                                // A NumericException from parseLong is reported with the same code
                                // 3440 and details as the format and overflow failures below.
                                throw new PrimitiveFunctionException("3440",
                                     new object[] {buf.ToString(),
												new IntegerAtom(radix), exp}, true);
                            }
                        }
                    }
                    catch (Exception e) when (e is FormatException || e is OverflowException)
                    {
                        // buf is reported after prefix stripping, so for "#x1G" the message shows
                        // "1G" rather than the original text.
                        throw new PrimitiveFunctionException("3440",
                             new object[] {buf.ToString(), new IntegerAtom(radix), exp}, true);
                    }
                }
                else
                {
                    // Reached when the text is empty or its first character is neither '.' nor
                    // allowed for the radix.
                    throw new InvalidParameterTypeException(exp, car);
                }
            }

            public override string ToString()
            {
                return @"string->number";
            }
        }

        /// <summary>
        /// string-&gt;list: turns a string into a list of CharacterAtoms.
        /// </summary>
        [Serializable]
        sealed class StringToList : PrimitiveFunction
        {
            public StringToList()
                : base()
            {
                this.parameters = 1;
                this.opParameters = 0;
            }

            public override streams.Flowable apply(Compound args, streams.Flowable exp)
            {
                if (args.getCar() is StringAtom)
                {
                    string s = args.getCar().toUnquotedString();
                    // The list starts as Compound.nil, so an empty string yields the empty list.
                    Sexp res = Compound.nil;
                    // The loop walks backwards so each new ListAtom is built in front of the pairs
                    // already made, leaving the characters in string order. For "ab", 'b' is
                    // wrapped first and then 'a'.
                    for (int i = s.Length - 1; i >= 0; i--)
                    {
                        res = new ListAtom(new CharacterAtom(s[i]), res);
                    }
                    // The returned list is new; later changes to the string atom do not affect it.
                    return res;
                }
                else
                {
                    throw new InvalidParameterTypeException(exp, args.getCar());
                }
            }

            public override string ToString()
            {
                return @"string->list";
            }
        }
    }
}
