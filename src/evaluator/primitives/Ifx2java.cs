/*
 * Supplies five interpreter primitives by putting one instance of each into the inherited function
 * table. compute-crc32 checks that its single argument is a string and returns the CRC of its
 * characters as an integer atom, using the private CRC32 helper. message-to-log, message-to-window
 * and send-message each print their one argument with a fixed prefix to standard output and return
 * nil. replace-char translates characters of a string through a pair of equal-length strings. Each
 * primitive sets its required and optional argument counts in its constructor and reads its
 * arguments from the args list in apply.
 */
using System;
using System.Text;

using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;


namespace Zenletia.Kablok.Runtime.evaluator.primitives
{	
/// <summary>
/// The constructor fills functionTable with one instance of each primitive defined below.
/// </summary>
public class  Ifx2java
  : FunctionGroup
  { public Ifx2java()
      { this.functionTable
          =
            new Primitive[]
              {          new Ifx2java.ComputeCRC32(),
              
                         new Ifx2java.MsgToLog(),
              
                         new Ifx2java.MsgToWindow(),
              
                         new Ifx2java.SendMsg(),
              
                         new Ifx2java.ReplaceChar()
              };
      }

    /// <summary>
    /// Table-driven CRC over a char array, processing the most significant bit first; the lookup
    /// table is static and shared by all callers.
    /// </summary>
    private class  CRC32
      {
        public    CRC32()
          {
          }
      
        /// <summary>
        /// Polynomial applied by init_crc32 whenever the top bit shifts out.
        /// </summary>
        private static uint   CRC32_POLY = 79764919u;
      
        /// <summary>
        /// Stays null until the first crc32 call builds it.
        /// </summary>
        private static uint[]   crc32_table;
      
        /// <summary>
        /// Starts from all ones, folds in one byte per char and complements the result; an empty
        /// array gives 0, because the all-ones start is complemented.
        /// </summary>
        public static uint  crc32(char[] buf)
          { uint   _crc = uint.MaxValue;
          
            uint   len = (uint)buf.Length;
          
            // The table is built on first use, so callers never call init_crc32 themselves.
            if  (crc32_table == null)
              init_crc32();
          
            {
              char[]   chars = buf;
              int   index = 0;
            
              while (len > 0u)
                { _crc = _crc << 8 ^ crc32_table[_crc >> 24 ^ (byte)chars[index++]];
                  len--;
                }
            
            }
            return ~_crc;
          }
      
        private static void  init_crc32()
          { crc32_table = new uint[256];
          
            // Each entry is the CRC of one byte value placed in the top byte, shifted through 8
            // bits.
            for (uint   i = 0u; i < 256u; i++)
              { uint   _crc = i << 24;
              
                for (uint   j = 8u; j > 0u; j--)
                  _crc = ((_crc & 2147483648u) != 0u ? _crc << 1 ^ CRC32_POLY : _crc << 1);
              
                crc32_table[i] = _crc;
              }
          }
      }

    /// <summary>
    /// Primitive taking exactly one argument, which must be a string atom.
    /// </summary>
    public class  ComputeCRC32
      : PrimitiveFunction
      {
        public    ComputeCRC32()
          {
            this.parameters = 1;
            this.opParameters = 0;
          }
      
        public override Flowable  apply(Compound args, Flowable exp)
          { if (!(args.getCar() is StringAtom))
                throw new InvalidParameterTypeException(exp, args.getCar());
          
            // The string is read without quotes, so only its characters are hashed.
            return new IntegerAtom(CRC32.crc32(args.getCar().toUnquotedString().ToCharArray()));
          }
      
        public override string  ToString()
          { return "compute-crc32";
          }
      }

    /// <summary>
    /// Prints "MESSAGE-TO-LOG: " plus the unquoted argument to standard output and returns nil.
    /// </summary>
    public class  MsgToLog
      : PrimitiveFunction
      {
        public    MsgToLog()
          {
            this.parameters = 1;
            this.opParameters = 0;
          }
      
        public override Flowable  apply(Compound args, Flowable exp)
          { Console.Out.WriteLine("MESSAGE-TO-LOG: " + args.getCar().toUnquotedString());
          
            return Compound.nil;
          }
      
        public override string  ToString()
          { return "message-to-log";
          }
      }

    /// <summary>
    /// Same as MsgToLog but with the "MESSAGE-TO-WINDOW: " prefix.
    /// </summary>
    public class  MsgToWindow
      : PrimitiveFunction
      {
        public    MsgToWindow()
          {
            this.parameters = 1;
            this.opParameters = 0;
          }
      
        public override Flowable  apply(Compound args, Flowable exp)
          { Console.Out.WriteLine("MESSAGE-TO-WINDOW: " + args.getCar().toUnquotedString());
          
            return Compound.nil;
          }
      
        public override string  ToString()
          { return "message-to-window";
          }
      }

    /// <summary>
    /// Translates characters: each character of the first string found in the second is replaced by
    /// the character at the same position in the third.
    /// </summary>
    public class  ReplaceChar
      : PrimitiveFunction
      {
        public    ReplaceChar()
          {
            this.parameters = 3;
            this.opParameters = 0;
          }
      
        /// <summary>
        /// All three arguments must be strings, and the second and third must have the same length;
        /// otherwise the error names the first argument.
        /// </summary>
        public override Flowable  apply(Compound args, Flowable exp)
          { if (!(args.getCar() is StringAtom 
                        && args.getCdr().getCar() is StringAtom 
                        && args.getCdr().getCdr().getCar() is StringAtom 
                        && args.getCdr().getCar().toUnquotedString().Length == args.getCdr().getCdr().getCar().toUnquotedString().Length))
                throw new InvalidParameterTypeException(exp, args.getCar());
          
          
            StringBuilder   target = new StringBuilder(args.getCar().toUnquotedString());
          
            StringBuilder   oldChars = new StringBuilder(args.getCdr().getCar().toUnquotedString());
          
            StringBuilder   newChars = new StringBuilder(args.getCdr().getCdr().getCar().toUnquotedString());
          
            // For each target position, oldChars is searched from its end and the first hit wins,
            // so with duplicates the later one applies: "a" with old "aa" and new "xy" gives "y".
            // The break stops a position from being replaced twice, so "abc" with old "ab" and new
            // "xy" gives "xyc".
            for (int   i = target.Length - 1; i >= 0; i--)
              { for (int   j = oldChars.Length - 1; j >= 0; j--)
                  if (target[i] == oldChars[j])
                    { target[i] = newChars[j]; break; }
              }
          
            return new StringAtom(target.ToString());
          }
      
        public override string  ToString()
          { return "replace-char";
          }
      }

    /// <summary>
    /// Prints "SEND-MESSAGE: " plus the unquoted argument to standard output and returns nil.
    /// </summary>
    public class  SendMsg
      : PrimitiveFunction
      {
        public    SendMsg()
          {
            this.parameters = 1;
            this.opParameters = 0;
          }
      
        public override Flowable  apply(Compound args, Flowable exp)
          { Console.Out.WriteLine("SEND-MESSAGE: " + args.getCar().toUnquotedString());
          
            return Compound.nil;
          }
      
        public override string  ToString()
          { return "send-message";
          }
      }
  }
}
