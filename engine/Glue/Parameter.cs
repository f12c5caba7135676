/*
 * Attribute read by Effect.GetParameterAttribute, carrying a name, description, numeric range and
 * string list.
 */
using System;

namespace Talnetec.Glue
{
	public class Parameter : Attribute
	{
		public string Name;
		public string Description;
		
		public double Min=0;
		public double Max;
		public string[] Strings;
	}
}
