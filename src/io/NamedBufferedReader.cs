using System;
using System.IO;
using System.Text;
using System.Globalization; 

namespace Zenletia.Kablok.Runtime.io
{
	/// <summary> Extension of StreamReader that adds a attribute: name. Usefull for error reporting</summary>
	public class NamedBufferedReader:StreamReader
	{
		private System.String name;

		/// <summary>
		/// The name is also the path opened. The file is decoded with the current culture's ANSI
		/// code page.
		/// </summary>
		public NamedBufferedReader(System.String name):base(name, Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.ANSICodePage))
		{
			this.name = name;
			
		}
		
		/// <summary>
		/// The name is also the path opened, and enc decides the decoding.
		/// </summary>
		public NamedBufferedReader(System.String name, System.Text.Encoding enc):base(name, enc)
		{
			this.name = name;
		}

		/// <summary> answer the name of the object opened for processing </summary>
		virtual public System.String getName()
		{
			return this.name;
		}
	}
}
