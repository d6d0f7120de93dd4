// Stand-in for the maker's licensing library, which cannot be had: the version of a licensed
// control, which the stand-in only records.
using System;

namespace DalvoZa.Licensing
{
	[AttributeUsage(AttributeTargets.Class)]
	public class VersionAttribute : Attribute
	{
		public VersionAttribute(int version)
		{
		}
	}
}
