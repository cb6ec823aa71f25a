/*
 * Wraps an inner frame and consults it first. Names not bound there fall back to the methods
 * registered in MethodTable for the owning environment's Type. A fallback value is not handed out
 * directly. A ClosureAtom is copied against the TypeEnvironment, and a KStream is rebuilt from
 * copies of its closures, so each returned binding is tied to this environment. Name and element
 * listings merge the inner frame's entries with the Type's method names. Adding or growing
 * bindings always goes to the inner frame, and the field takes whatever frame that call returns.
 */
using System;
using System.Collections.Generic;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.evaluator.streams;
using System.IO;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;

namespace Zenletia.Kablok.Runtime.evaluator.environments
{
    public class TypeFrame : Frame
    {
        private TypeEnvironment _Env;
        /// <summary>
        /// The Type is read through the environment each time rather than stored here.
        /// </summary>
        internal Type _Type
        {
            get
            { return _Env._Type; }
        }

        /// <summary>
        /// This starts as PairFrame.nil, but the constructor always replaces it with the supplied
        /// frame.
        /// </summary>
        private Frame _MyFrame = PairFrame.nil;

        public TypeFrame(TypeEnvironment env, Frame f)
        {
            _MyFrame = f;
            _Env = env;
        }

        public override Binding getBinding(SymbolAtom symbol)
        {
            // A binding in the inner frame shadows a registered method of the same name.
            Binding binding = _MyFrame.getBinding(symbol);
            if (binding == null)
            {
                Flowable value = MethodTable.LookupMethod(_Type, symbol);
                if (value != null)
                {
                    ClosureAtom closure = value as ClosureAtom;
                    if (closure != null)
                    {
                        // Each lookup makes a fresh getcopy against _Env, so the registry's
                        // closure itself is never returned.
                        value = closure.getcopy(_Env);
                    }
                    else
                    {
                        value = CloneKStream(value, _Env);
                    }
                    // The new Binding is not added to the frame, so the next lookup builds another
                    // copy.
                    return new Binding(symbol, value);
                }
                return null;
            }
            return binding;
        }

        public override Binding updateBinding(SymbolAtom s)
        {
            Binding value = _MyFrame.getBinding(s);
            if (value == null)
            {
                // For a name known only as a method, a binding with a null value is added to the
                // inner frame and returned. Later getBinding calls then find this local binding
                // and no longer reach MethodTable.
                if (MethodTable.LookupMethod(_Type, s) != null)
                {
                    value = new Binding(s, null);
                    addBinding(value);
                    return value;
                }
                return null;
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// Rebuilds a KStream recursively: the tail from prom() is cloned first, then interleave is
        /// called on a copy of the head closure with that clone. Any non-KStream value must be a
        /// ClosureAtom, or the cast throws.
        /// </summary>
        private static Flowable CloneKStream(Flowable s, Environment env)
        {
            if (s is KStream)
            {
                Flowable prom = CloneKStream(s.prom(), env);
                return ((ClosureAtom)s.getHead()).getcopy(env).interleave((Forzable)prom);
            }
            else
            {
                return ((ClosureAtom)s).getcopy(env);
            }
        }

        /// <summary>
        /// This string overload follows the same fallback, but builds the Binding's SymbolAtom from
        /// the name.
        /// </summary>
        public override Binding getBinding(string symbol)
        {
            Binding binding = _MyFrame.getBinding(symbol);
            if (binding == null)
            {
                Flowable value = MethodTable.LookupMethod(_Type, symbol);
                if (value != null)
                {
                    ClosureAtom closure = value as ClosureAtom;
                    if (closure != null)
                    {
                        value = closure.getcopy(_Env);
                    }
                    else
                    {
                        value = CloneKStream(value, _Env);
                    }
                    return new Binding(new SymbolAtom(symbol), value);
                }
                return null;
            }
            return binding;
        }

        public override Flowable getValue(SymbolAtom s)
        {
            Binding value = getBinding(s);
            return value == null ? null : value.thevalue;
        }

        public override Flowable getValue(string s)
        {
            Binding value = getBinding(s);
            return value == null ? null : value.thevalue;
        }

        public override Compound getNamesOfElements()
        {
            // Each method name is prepended to the inner frame's list. Method names therefore come
            // before inner names, in reverse of the dictionary's enumeration order. A name present
            // in both places appears twice.
            Compound list = _MyFrame.getNamesOfElements();
            Dictionary<string, Flowable> methodList = MethodTable.GetDictionary(_Type);

            if (methodList != null)
            {
                foreach (string methodName in methodList.Keys)
                {
                    list = new Compound(new SymbolAtom(methodName), list);
                }
            }

            return list;
        }

        public override List<string> getNamesList()
        {
            // Method names are added to the end of the list object that the inner frame returned.
            List<string> list = _MyFrame.getNamesList();
            Dictionary<string, Flowable> methodList = MethodTable.GetDictionary(_Type);

            if (methodList != null)
            {
                foreach(string methodName in methodList.Keys)
                {
                    list.Add(methodName);
                }
            }

            return list;
        }

        public override Compound getElements()
        {
            Compound list = _MyFrame.getElements();
            Dictionary<string, Flowable> methodList = MethodTable.GetDictionary(_Type);

            if (methodList != null)
            {
                foreach (string methodName in methodList.Keys)
                {
                    // These bindings expose the registered values themselves, not the
                    // per-environment copies that getBinding returns.
                    list = new Compound(new Binding(new SymbolAtom(methodName), methodList[methodName]), list);
                }
            }

            return list;
        }

        public override Frame addBinding(Binding b)
        {
            // The inner frame's addBinding may return a different frame, so the field is
            // reassigned. Returning this keeps the wrapper in the caller's hands.
            _MyFrame = _MyFrame.addBinding(b);
            return this;
        }

        public override Frame growFrame(Binding b)
        {
            _MyFrame = _MyFrame.growFrame(b);
            return this;
        }

        public override String ToString()
        {
            return _MyFrame.ToString();
        }

        public override bool equal(Sexp eqto)
        {
            return (eqto is TypeFrame && _MyFrame.equal(eqto));
        }

        public override bool equalp(Sexp eqto)
        {
            return (eqto is TypeFrame && _MyFrame.equalp(eqto));
        }

        public override void printObject(TextWriter port)
        {
            _MyFrame.printObject(port);
        }
    }
}
