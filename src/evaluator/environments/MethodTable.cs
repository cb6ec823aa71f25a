/*
 * Keeps one static registry of method values shared by every caller, keyed first by CLR Type and
 * then by method name. defineMethod creates a type's inner dictionary on first use. When a name is
 * already present, it combines the new value with the stored one through interleave instead of
 * replacing it. LookupMethod and GetDictionary read the same registry and return null when the
 * type or name is absent.
 */
using System;
using System.Collections.Generic;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.evaluator.streams;

namespace Zenletia.Kablok.Runtime.evaluator.environments
{
    public class MethodTable
    {
        /// <summary>
        /// This is a two-level map from Type to method name to value. Because it is static, all
        /// environments for the same Type see the same entries.
        /// </summary>
        private static Dictionary<Type, Dictionary<string, Flowable>> _MethodDictionary = new Dictionary<Type, Dictionary<string, Flowable>>();

        public static SymbolAtom defineMethod(Type type, SymbolAtom methodAtom, Flowable values)
        {
            string method = methodAtom.getName();
            Dictionary<string, Flowable> dictionary;
            // The first definition for a type allocates its inner dictionary, so later lookups and
            // GetDictionary can find it.
            if (!_MethodDictionary.TryGetValue(type, out dictionary))
            {
                dictionary = new Dictionary<string, Flowable>();
                _MethodDictionary.Add(type, dictionary);
            }

            if (dictionary.ContainsKey(method))
            {
                // A repeated name is merged rather than overwritten. The stored value is cast to
                // Forzable for interleave, so it must be one.
                dictionary[method] = values.interleave((Forzable)dictionary[method]);
            }
            else
            {
                dictionary.Add(method, values);
            }
            // The symbol that was passed in is handed back as the result of the definition.
            return methodAtom;
        }

        public static Flowable LookupMethod(Type type, SymbolAtom s)
        {
            return LookupMethod(type, s.getName());
        }

        public static Flowable LookupMethod(Type type, string s)
        {
            Dictionary<string, Flowable> dictionary;
            Flowable value;

            // Null means "not found" in both cases: the type has no dictionary, or the name is
            // missing from it.
            if (_MethodDictionary.TryGetValue(type, out dictionary) && dictionary.TryGetValue(s, out value))
            {
                return value;
            }

            return null;
        }

        public static Dictionary<string, Flowable> GetDictionary(Type type)
        {
            // This returns the registry's own inner dictionary, so callers iterate the live
            // entries.
            if (_MethodDictionary.ContainsKey(type))
            {
                return _MethodDictionary[type];
            }

            return null;
        }
    }
}
