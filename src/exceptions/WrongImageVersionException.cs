/*
 * Primitive-function exception with the fixed message key "3255", whose message arguments are the
 * image version and the current version, always raised with evaluating set to true.
 */
using System;   
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.parser.sexpressions;

namespace Zenletia.Kablok.Runtime.exceptions
{
    public class WrongImageVersionException : PrimitiveFunctionException
    {
        public WrongImageVersionException(String imageVersion, 
            String currentVersion)
            : base("3255", new Object[] {imageVersion, currentVersion}, true)
        {
        }
    }
}
