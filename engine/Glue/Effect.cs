/*
 * Holds a timed effect with its material, render target and child effects, and lets callers read
 * and write its public fields by name through reflection. LoadParameter turns an XML node with
 * name, type and value attributes into a typed value and stores it through SetParam. Each name
 * must therefore match a public field of the concrete effect class. Visable decides from a time
 * whether the effect lies inside its start and stop window.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Reflection;
using Talnetec.Glue.Logging;

namespace Talnetec.Glue
{
	public class Effect
	{
		public string Name;

		public Dictionary<string, Effect> subEffects;
		public Dictionary<string, Parameter> Parameters;

		public Material Material;
		
		public TimeSpan Start;
		public TimeSpan Stop;
		
		public Texture RenderTarget;

		public uint StartSequence;
		public uint StartRow;

		public bool Running = false;
		public bool Inited = false;

		public Logging.Console console;

		public Effect()
		{
			console = new Logging.Console();
			console.WriteLine("effect contructor called");
			RenderTarget = null;
			subEffects = new Dictionary<string, Effect>();

			Inited = false;
			Material = null;
		}

		/// <summary>
		/// Returns true only when Start &lt; t &lt;= Stop. Any time after Start also marks the
		/// effect as inited, even when the time is past Stop.
		/// </summary>
		public bool Visable(TimeSpan t)
		{
			bool visable = false;

			if (Start < t)
			{
				if (!Inited)
					Inited=true;

				if (Stop >= t)
				{
					visable = true;
				}
			}
			return visable;

		}

		public virtual void Init()
		{

		}

		public virtual object Draw()
		{
			return null;
		}

		public Parameter GetParameterAttribute(string key)
		{
			// Takes the first public member with this name. An unknown name fails on the empty
			// array, and the result is null when that member carries no Parameter attribute.
			MemberInfo info = this.GetType().GetMember(key)[0];
			return Attribute.GetCustomAttribute(info, typeof(Parameter)) as Parameter;
		}
		public T GetParameter<T>(string key)
		{
			Type classtype = this.GetType();
			// GetField finds only public fields, so a property or a private field with this name
			// raises the exception.
			FieldInfo fi = classtype.GetField(key);
			if (fi == null)
				throw new Exception(classtype + " does not have the parameter: \"" + key + "\"");
			return (T)fi.GetValue(this);

		}

		public void SetParam<T>(string key, T value)
		{
			Type classtype = this.GetType();
			FieldInfo fi = classtype.GetField(key);
			if (fi == null)
				throw new Exception(classtype + " does not have the parameter: \"" + key + "\"");

			fi.SetValue(this, value);

		}

		public void SyncParameters()
		{
		}

		public override string ToString()
		{
			string s = "effect[" + Name + "] ";
			return s;
		}

		public void LoadParameter(XmlNode node)
		{
			string name = node.Attributes.GetNamedItem("name").InnerText;
			switch (node.Attributes.GetNamedItem("type").InnerText)
			{

				case "function":

					// The value attribute is parsed as an expression and hooked to the parser's
					// event channels before it is stored.
					Parser p = new Parser(node.Attributes.GetNamedItem("value").InnerText);
					p.SetSample(Parser.EventChannels);
					SetParam(name, p);
					break;

				case "texture":

					// Textures are looked up by name in the shared texture registry, so they must
					// be registered before the parameter is loaded.
					SetParam(name, Manager<Texture>.Get(node.Attributes.GetNamedItem("value").InnerText));
					break;

				case "System.String":

					SetParam(name, node.Attributes.GetNamedItem("value").InnerText);
					break;
				case "System.Int32":

					SetParam(name, Convert.ToInt32(node.Attributes.GetNamedItem("value").InnerText));
					break;
				case "System.Double":

					SetParam(name, Convert.ToDouble(node.Attributes.GetNamedItem("value").InnerText));
					break;

				default:
					throw new Exception("(loadEffect) unknown parameter type : "+node.Name+" = "+node.InnerText);
			}

		}
	}
}
