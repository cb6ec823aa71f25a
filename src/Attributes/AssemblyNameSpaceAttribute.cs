using System;

namespace Zenletia.Kablok.Runtime.Attributes
{
	/// <summary>
	/// Class that implements the atribute that will be used in the
	/// AssemblyInfo.cs file to add tags for querying a compiled assembly.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple=true)]
	public class AssemblyNameSpaceAttribute : System.Attribute
	{	
		/// <summary>
		/// AllowMultiple is true, so an assembly may carry several of these tags, one per attribute
		/// instance.
		/// </summary>
		public string nameSpace;

		public AssemblyNameSpaceAttribute(string nameSpace)
		{
			this.nameSpace = nameSpace;
		}
	}
}
