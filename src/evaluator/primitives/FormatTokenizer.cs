/*
 * Splits a format control string into a sequence of tokens: runs of literal text, and tilde
 * directives with their colon and at-sign flags and comma-separated prefix parameters. FormatToken
 * holds one token, its type taken from the negative constants along with its text or parameter
 * list. FormatTokenizer reads the string through a PushbackReader and fills one shared FormatToken
 * per call to next. Flags and parameters are parsed by pushing a '~' back so that the directive
 * branch is re-entered until a directive character ends the token. When input runs out with
 * nothing read, next returns the token still reset to type 0.
 */
namespace Zenletia.Kablok.Runtime.evaluator.primitives
{
    using System;
    using System.Collections;
    using System.IO;
    using Zenletia.Kablok.Runtime.evaluator.streams;
    using Zenletia.Kablok.Runtime.exceptions;
    using Zenletia.Kablok.Runtime.io;

    public class FormatToken
    {
        /// <summary>
        /// The type codes are distinct negative multiples of 3, so none collides with type 0, the
        /// value a freshly reset token carries.
        /// </summary>
        public const int TEXT = - 1;
        public const int NEWLINE = - 3;
    /// <summary>'$' Dollars Floats</summary>
        public const int DOLLAR = - 6;
        public const int PERCENT = - 9;
    /// <summary>'&amp;' Fresh-Line</summary>
        public const int AMPERSAND = - 12;
    /// <summary>')' Case Conversion</summary>
        public const int RPARENTHESIS = - 15;
    /// <summary>'*' Arguments Navigation</summary>
        public const int STAR = - 18;
        public const int AFIT = - 21;
        public const int ASPLICE = - 24;
        public const int theBase = - 27;
        public const int DATE = - 30;
        public const int DIR = - 33;
        public const int FB = - 36;
        public const int FC = - 39;
        public const int FE = - 42;
        public const int FI = - 45;
        public const int FL = - 48;
        public const int FO = - 51;
        public const int FONT = - 54;
        public const int FP = - 57;
        public const int FS = - 60;
        public const int FU = - 63;
        public const int LM = - 66;
        public const int MOVE = - 69;
        public const int RM = - 72;
        public const int SFIT = - 75;
        public const int SSPLICE = - 78;
        public const int SUB = - 81;
        public const int SUPER = - 84;
        public const int TIME = - 87;
        public const int DsSsT = - 90;
        public const int DsST = - 93;
        public const int DSsT = - 96;
        public const int DST = - 99;
        public const int QUE = - 102;
        public const int RBRACKET = - 105;
        public const int LBRACKET = - 108;
        public const int CARET = - 111;
        public const int LKEY = - 114;
        public const int PIPE = - 117;
        public const int RKEY = - 120;
        public const int TILDE = - 123;
        public const int LESSTHAN = - 126;
        public const int GREATERTHAN = - 129;
    /// <summary>'A' Aesthetic</summary>
        public const int A = - 132;
    /// <summary>'B' Binary</summary>
        public const int B = - 135;
    /// <summary>'C' Character</summary>
        public const int C = - 138;
    /// <summary>'D' Decimal</summary>
        public const int D = - 141;
    /// <summary>'E' Exponential Floating-Point</summary>
        public const int E = - 144;
    /// <summary>'F' Fixed-Format Floating-Point</summary>
        public const int F = - 147;
    /// <summary>'G' General Floating-Point</summary>
        public const int G = - 150;
    /// <summary>'O' Octal</summary>
        public const int O = - 153;
    /// <summary>'P' Plural</summary>
        public const int P = - 156;
        public const int Q = - 159;
    /// <summary>'R' Radix</summary>
        public const int R = - 162;
    /// <summary>'S' Standard</summary>
        public const int S = - 165;
    /// <summary>'T' Tab</summary>
        public const int T = - 168;
    /// <summary>'X' Hexadecimal</summary>
        public const int X = - 171;
        /// <summary>
        /// Holds one of the constants above, or 0 after initializeToken. TEXT tokens use text and
        /// leave theparams null, while directive tokens use theparams and leave text null.
        /// </summary>
        public int type;
        public bool hasAt;
        public bool hasColon;
        /// <summary>
        /// Parameter strings are kept exactly as written, such as "10" or "'x", in the order they
        /// appeared; nothing in this code converts them to numbers.
        /// </summary>
        public System.Collections.ArrayList theparams;
        public System.String text;
        
        public FormatToken()
        {
            initializeToken();
        }
        
        public FormatToken(int type, bool hasAt, bool hasColon, System.Collections.ArrayList theparams)
        {
            this.type = type;
            this.hasAt = hasAt;
            this.hasColon = hasColon;
            this.theparams = theparams;
            this.text = null;
        }
        
        public FormatToken(System.String text)
        {
            this.type = TEXT;
            this.text = text;
            this.hasAt = false;
            this.hasColon = false;
            this.theparams = null;
        }
        
        /// <summary>
        /// Resets the token to the empty state that next starts from: type 0, no flags, no text and
        /// an empty parameter list.
        /// </summary>
        public virtual void  initializeToken()
        {
            type = 0;
            text = null;
            hasAt = false;
            hasColon = false;
            theparams = new System.Collections.ArrayList(0);
        }
    }
    
    public class FormatTokenizer
    {
        /// <summary>
        /// This single token is filled and returned by every call to next. Because next resets it
        /// in place, a caller that keeps a token across calls must copy its fields first.
        /// </summary>
        public readonly FormatToken token = new FormatToken();
        
        private Zenletia.Kablok.Runtime.evaluator.streams.Flowable expression;
        
        /// <summary>
        /// Pushback capacity for the reader. next pushes back at most two characters in a row, a
        /// stopping character followed by '~', which fits within it.
        /// </summary>
        private const int MAX_MODIFIERS = 3;
        /// <summary>
        /// Characters that open a numeric prefix parameter after '~'.
        /// </summary>
        private const System.String numbers = "+-0123456789";
        /// <summary>
        /// Directive characters that next recognizes, compared after upper-casing so lowercase
        /// letters work too. They also end a numeric parameter.
        /// </summary>
        private const System.String modifiers = "%ADFRST~";
        private Zenletia.Kablok.Runtime.io.PushbackReader controlstrReader = null;
        
        public FormatTokenizer(System.String input, Flowable exp)
        {
            controlstrReader = new PushbackReader(new StringReader(input), FormatTokenizer.MAX_MODIFIERS);
            this.expression = exp;
        }
        
        /// <summary>
        /// Fills in a directive token. text is cleared because directive tokens carry parameters
        /// instead.
        /// </summary>
        private void  fillToken(FormatToken token, int type, bool hasAt, bool hasColon, System.Collections.ArrayList theparams)
        {
            token.type = type;
            token.hasAt = hasAt;
            token.hasColon = hasColon;
            token.theparams = theparams;
            token.text = null;
        }
        
        public virtual void fillToken(FormatToken token, System.String text)
        {
            token.type = FormatToken.TEXT;
            token.text = text;
            token.hasAt = false;
            token.hasColon = false;
            token.theparams = null;
        }
        
        /// <summary>
        /// Text before a '~' is accumulated and returned as one TEXT token, with the '~' pushed
        /// back so the next call starts at the directive. At a '~' with no pending text, a
        /// following ':', '@' or parameter is consumed and a '~' is pushed back. The loop then
        /// reads '~' again and continues the same directive, with flags and params kept in the
        /// locals. For "~10,2F" the passes collect "10" (the comma is dropped), then "2" (the 'F'
        /// and a '~' are pushed back), then read 'F' and fill an F token with params ["10","2"].
        /// </summary>
        public virtual FormatToken next()
        {
            token.initializeToken();
            System.IO.StringWriter result = new System.IO.StringWriter();
            int current_char = - 1;
            bool done = false;
            bool any_data = false;
            bool has_at_modifier = false;
            bool has_colon_modifier = false;
            System.Collections.ArrayList tempparams = new System.Collections.ArrayList();
            try
            {
                while (!done)
                {
                    current_char = controlstrReader.read();
                    if (current_char != - 1)
                    {
                        if (current_char == '~' && !any_data)
                        {
                            current_char = controlstrReader.read();
                            if (current_char == ':')
                            {
                                has_colon_modifier = true;
                                controlstrReader.unread('~');
                            }
                            else if (current_char == '@')
                            {
                                has_at_modifier = true;
                                controlstrReader.unread('~');
                            }
                            else if (findchar(current_char, numbers) || current_char == '\'')
                            {
                                // A quote introduces a one-character literal parameter. The quote
                                // and the next character are both kept, and the literal flag stops
                                // the do-while after that one character, so "~'xA" records "'x".
                                System.Text.StringBuilder paramstr = new System.Text.StringBuilder("");
                                bool literal = false;
                                if (current_char == '\'')
                                {
                                    paramstr.Append((char) current_char);
                                    current_char = controlstrReader.read();
                                    literal = true;
                                }
                                // A numeric parameter runs until a flag, quote, comma, directive
                                // character or end of input. With "~-5D" the loop collects "-5"
                                // and stops at 'D'.
                                do 
                                {
                                    paramstr.Append((char) current_char);
                                    current_char = controlstrReader.read();
                                }
                                while (!literal && current_char != ':' && current_char != '@' && current_char != '\'' && current_char != - 1 && current_char != ',' && !findchar(System.Char.ToUpper((char) current_char), modifiers));
                            tempparams.Add(paramstr.ToString());
                                // A comma stays consumed so the next parameter follows directly.
                                // Any other stopping character is pushed back so that the re-read
                                // '~' sees it next. Reaching end of input here throws, with the
                                // message built from result, which holds no text on this path.
                                if (current_char != ',' && current_char != - 1)
                                {
                                    controlstrReader.unread(current_char);
                                }
                                else if (current_char == - 1)
                                {
                                    throw new Zenletia.Kablok.Runtime.exceptions.InvalidFormatTokenException(result.ToString(), expression);
                                }
                                controlstrReader.unread('~');
                            }
                            else if (findchar(System.Char.ToUpper((char) current_char), modifiers))
                            {
                                switch (System.Char.ToUpper((char) current_char))
                                {
                                
                                    case '%': 
                                        done = true;
                                        fillToken(token, FormatToken.PERCENT, has_at_modifier, has_colon_modifier, tempparams);
                                        break;
                                    
                                    case 'A': 
                                        done = true;
                                        fillToken(token, FormatToken.A, has_at_modifier, has_colon_modifier, tempparams);
                                        break;
                                    
                                    case 'D': 
                                        done = true;
                                        fillToken(token, FormatToken.D, has_at_modifier, has_colon_modifier, tempparams);
                                        break;
                                    
                                    case 'F': 
                                        done = true;
                                        fillToken(token, FormatToken.F, has_at_modifier, has_colon_modifier, tempparams);
                                        break;
                                    
                                    case 'R': 
                                        done = true;
                                        fillToken(token, FormatToken.R, has_at_modifier, has_colon_modifier, tempparams);
                                        break;
                                    
                                    case 'S': 
                                        done = true;
                                        fillToken(token, FormatToken.S, has_at_modifier, has_colon_modifier, tempparams);
                                        break;
                                    
                                    case 'T': 
                                        done = true;
                                        fillToken(token, FormatToken.T, has_at_modifier, has_colon_modifier, tempparams);
                                        break;
                                    
                                    // '~~' escapes a tilde and yields a TEXT token holding a
                                    // single '~'.
                                    case '~': 
                                        done = true;
                                        fillToken(token, "~");
                                        break;
                                    
                                    default: 
                                        break;
                                    
                                }
                            }
                            else
                            {
                                // At end of input the character read is -1, which matches neither
                                // set, so a trailing lone '~' reports "missing token after ~". Any
                                // other unknown character is reported as itself.
                                throw new Zenletia.Kablok.Runtime.exceptions.InvalidFormatTokenException((current_char == - 1)?("missing token after ~"):("" + (char) current_char), expression);
                            }
                        }
                        else if (current_char == '~')
                        {
                            // Text is already pending, so this directive belongs to the next call.
                            // Pushing the '~' back ends the TEXT token here.
                            controlstrReader.unread(current_char);
                            done = true;
                            fillToken(token, result.ToString());
                        }
                        else
                        {
                            result.Write((char) current_char);
                            any_data = true;
                        }
                    }
                    else
                    {
                        // This is end of input. If no text was read, the token keeps type 0 from
                        // initializeToken, so a type 0 token marks that the control string is
                        // exhausted.
                        done = true;
                    }
                    // Runs on every pass, so the TEXT token always holds all text read so far,
                    // including when the loop ends at end of input. It never fires on directive
                    // passes, because any_data stays false on those.
                    if (any_data)
                    {
                        fillToken(token, result.ToString());
                    }
                }
                result.Close();
            }
            catch (System.IO.IOException e)
            {
                // An I/O failure is only reported on standard error, and next still returns the
                // token in whatever state it had reached.
                System.Console.Error.WriteLine(e.StackTrace);
            }
            return token;
        }
        
        /// <summary>
        /// Casts the code to a char and tests membership in s, so -1 becomes U+FFFF and matches
        /// none of the sets used here.
        /// </summary>
        private bool findchar(int ch, System.String s)
        {
            return (s.IndexOf((System.Char) ch) != - 1);
        }
    }
}
