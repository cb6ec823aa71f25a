/*
 * Sends method definitions for an environment to the shared per-Type registry in MethodTable. Its
 * frame is always a TypeFrame wrapping the given frame, so names missing from that frame resolve
 * to the Type's methods. Initialization is tracked statically per Type, so every instance for one
 * Type shares that state.
 */
using System;
using System.Collections.Generic;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.parser.sexpressions;

namespace Zenletia.Kablok.Runtime.evaluator.environments
{
    public class TypeEnvironment : Environment
    {
        internal Type _Type;

        public TypeEnvironment(Type type, Frame f)
        {
            _Type = type;
            // Wrapping f lets names not bound in f fall back to the methods registered for _Type.
            frame = new TypeFrame(this, f);
        }
        public override SymbolAtom defineMethod(SymbolAtom method, Flowable values)
        {
            return MethodTable.defineMethod(_Type, method, values);
        }

        /// <summary>
        /// Only the presence of a key matters here; the stored bool is never read.
        /// </summary>
        private static Dictionary<Type, bool> _IsInitialized = new Dictionary<Type, bool>();

        public override void FinishInitialization()
        {
            if (!_IsInitialized.ContainsKey(_Type))
            {
                _IsInitialized.Add(_Type, true);
            }
        }

        public override bool IsInitialized()
        {
            return _IsInitialized.ContainsKey(_Type);
        }

        /** set the current frame for this environment */
        public override void changeFrame(Frame frame)
        {
            // The new frame is wrapped again, so method fallback still works after the frame
            // changes.
            TypeFrame neoFrame = new TypeFrame(this, frame);
            this.frame = neoFrame;
        }
    }
}
