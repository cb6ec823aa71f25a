using Zenletia.Kablok.Runtime.parser.sexpressions;

namespace Zenletia.Kablok.Runtime.parser
{
	/// <summary>
	/// Source of parsed input; each parse call yields one top-level Sexp.
	/// </summary>
	public interface ParserInterface
	{
		/// <summary>
		/// Parses a whole expression and returns a sexp representing it.
		/// </summary>
		/// <returns> an sexp that represents the top level expression. </returns>
		Sexp parse();
	}
}
