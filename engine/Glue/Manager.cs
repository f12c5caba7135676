/*
 * Keeps one static name-to-object table per type argument. Every caller and subclass using that
 * type shares the same table.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;



namespace Talnetec.Glue
{
	public class Manager<T>
	{
	
		protected static Dictionary<string, T> data = new Dictionary<string, T>();
		public static T Get(string index)
		{
			if (data.ContainsKey(index))
				return data[index];
			else
				throw new Exception("manager: "+index+" bestaat helemaal niet, vuile griet!");
		}
		public static void Set(string index, T value)
		{
			// Set overwrites an existing entry, while Add throws if the name is already taken.
			data[index] = value;
		}
		public static void Add(string index, T value)
		{
			if (!data.ContainsKey(index))
				data[index] = value;
			else
				throw new Exception("manager: " + index + " is al geset, vuile slet!");
		}

		public static bool ContainsKey(string key) {
			return data.ContainsKey(key);
		}


	}

}
