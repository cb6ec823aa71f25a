/*
 * Abstract layer for non-complex numbers. Subclasses return their value as a double, allow
 * in-place change through setValue and give an independent copy through getCopy. FloatAtom
 * implements this over its public double field.
 */
using System;
using System.IO;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.primitives;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.streams;
using compounds = Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;
using System.Globalization;

namespace Zenletia.Kablok.Runtime.parser.sexpressions.atoms
{
	[System.Serializable]
	public abstract class RealNumberAtom:NumberAtom
	{
		public abstract override double doubleValue();
		public abstract void  setValue(double value);
		public abstract RealNumberAtom getCopy();
	}
}
