using System;

using System.Xml;

using Talnetec.Glue;
using Talnetec.Glue.Logging;

namespace Talnetec.Main
{
	/// Converts XML files action(s) in the core of the demoengine
	/// so that they can execute in the demo-application.
	/// We can read shaders, effects, modules and very much more to add * in our demo.
	internal sealed class Script {

		private Talnetec.Glue.Logging.Console console;

		public Script() {
			console = new Talnetec.Glue.Logging.Console();
			effectManager = new EffectManager();
		}

		public EffectManager effectManager;


		// loads a script file
		public void LoadXml(string filename) {
			XmlDocument doc = new XmlDocument();
			// No resolver, so DTDs and external entities in script files are not fetched.
			doc.XmlResolver = null;
			doc.Load(filename);

			// Children of every script element anywhere in the file, processed in document order.
			Load(doc.SelectNodes("//script/*"));
		}

		public void Load(XmlNodeList nodeList) {
			// load the `script` part of the file
			// for all the sub-nodesthis node contains
			// check the node-type and
			// select the right loading-options
			foreach(XmlNode node in nodeList) {
				switch (node.Name) {
					/// `shaders` - section for shaders
					case "shaders":
					foreach(XmlNode res in node.ChildNodes) {
						// Comments are the only nodes skipped; any other child needs name, vertex
						// and fragment attributes or throws.
						if(res.NodeType == XmlNodeType.Comment) continue;
						Shader shader= new Shader(res.Attributes.GetNamedItem("name").InnerText);
	
						shader.SetVertex(res.Attributes.GetNamedItem("vertex").InnerText);
						shader.SetFragment(res.Attributes.GetNamedItem("fragment").InnerText);

						shader.Build();

						Manager<Shader>.Add(shader.Name, shader);
						}
						break;

					/// `effects` - section for effects
					case "effects":
						foreach(XmlNode res in node.ChildNodes) {
							// Only effect elements count here; anything else in the section,
							// comments included, is skipped silently.
							if(res.Name == "effect") {
								console.WriteLine( res.Name);
								Effect effect = LoadEffect(res);
								console.WriteLine("(effect) adding effect : " + effect.Name);
								console.WriteLine("(effect) adding effect : " + effect);
								// Effects are initialised at load time, in file order, before the
								// manager gets them.
								effect.Init();
								effectManager.Effects.Add(effect);
							}
						}
						break;

					/// `include` - add more effects from other files in the system
					case "include":
						LoadInclude(node.ChildNodes);
						break;
					/// `module` - reference to a dll that is then loaded in the system
					case "module":
						LoadModule(node.ChildNodes);
						break;

					/// `texture` - tag to declare what kinds of textures are loaded in the demo
					case "textures":
						foreach(XmlNode res in node.ChildNodes) {
							if(res.NodeType == XmlNodeType.Comment) continue;
							LoadTexture(res);
						}
						break;


					default:
						throw new Exception("unknown element : " + node.Name + " = " + node.InnerText);
				}
			}
		}

		// sub-procedures
		// a module has some filenames
		public void LoadModule(XmlNodeList nodeList) {
			foreach(XmlNode res in nodeList) {
				switch(res.Name) {
					case "filename" :
						effectManager.LoadModule(res.InnerText);
					break;

					default :
						throw new Exception("(loadmodule) unknown element : "+ res.Name  + " = " + res.InnerText);
				}
			}
		}

		// includes are used to reference other xmls
		//
		// scene1/scene1.xml depends on effects.xml but effects.xml does NOT depend on scene1/scene1.xml
		// (see the demo scripts folder)
		public void LoadInclude(XmlNodeList nodeList) {
			foreach(XmlNode res in nodeList) {
				switch(res.Name) {
					case "filename" :
						// Includes load recursively into the same effect manager; a file that
						// includes itself, directly or through others, recurses until the stack
						// runs out.
						LoadXml(res.InnerText);
					break;

					default :
						throw new Exception("(loadnclude) unknown element : "+ res.Name  + " = " + res.InnerText);
				}
			}
		}

		public Material LoadMaterial(XmlNode rootNode) {
			// A missing attribute makes GetNamedItem return null and the InnerText access throw.
			string matName = rootNode.Attributes.GetNamedItem("name").InnerText;
			string shaderName = rootNode.Attributes.GetNamedItem("shader").InnerText;

			Material mat = new Material(matName);

			foreach(XmlNode node in rootNode.ChildNodes) {
				switch(node.Name) {
					case "parameter":
					// Parameter children are accepted and ignored; anything else throws.
					break;

					default :
						throw new Exception("(loadMaterial) unknown element (outer) : "+ node.Name  + " = " + node.InnerText);
				}
			}

			Manager<Material>.Set(mat.Name, mat);
			return mat;
		}

		// The  most important function that converts the effect part of the script into usable info for the demo
		//
		// used by the LoadXml  function in executing code
		public Effect LoadEffect(XmlNode rootNode) {

			Effect eff = effectManager.CreateEffect(rootNode.Attributes.GetNamedItem("type").InnerText);
			
			if(eff == null )
				throw new Exception("plugin \"" + rootNode.InnerText + "\" not found"); 

			eff.Name = rootNode.Attributes.GetNamedItem("name").InnerText;
			console.WriteLine(eff.Name);
			// Times are seconds; parsing relies on the invariant culture set in Main.
			eff.Start = TimeSpan.FromSeconds(Convert.ToDouble(rootNode.Attributes.GetNamedItem("start").InnerText));
			eff.Stop = TimeSpan.FromSeconds(Convert.ToDouble(rootNode.Attributes.GetNamedItem("stop").InnerText));

			foreach(XmlNode node in rootNode.ChildNodes) {
				console.WriteLine( "doing node : " + node.Name);
				string name;
				switch(node.Name) {
					case "material":
					eff.Material = LoadMaterial(node);
					break;
					
					case "rendertarget":
					name = node.Attributes.GetNamedItem("texture").InnerText;
					// The texture is looked up when the effect is read, so the textures section
					// declaring it must come earlier in load order.
					eff.RenderTarget = Manager<Texture>.Get(name);
					break;

					case "parameter":
					eff.LoadParameter(node);
					break;

					// #comment is the node name XmlDocument gives comments.
					case "#comment":// a comment node in the script
						console.WriteLine("comment : " + node.InnerText);
						break;

					default :
						throw new Exception("(loadEffect) unknown element (outer) : "+ node.Name  + " = " + node.InnerText);
				}
			}	

			return eff;
		}

		// loading a texture that can be used by the demo-engine
		public Texture LoadTexture(XmlNode rootNode) {
			Texture texture = new Texture();

			console.WriteLine ("texture load called");
			texture.Name = rootNode.Attributes.GetNamedItem("name").InnerText;


			foreach(XmlNode node in rootNode.ChildNodes) {
				switch(node.Name) {
					case "#comment":
					break;

					//Multipass xml stuff, does not apply for this demo 
					case "resize-filter":

					break;

					case "filename":
						texture.Load(node.InnerText);
					break;

					case "size":
						texture.Width = Int32.Parse(node.Attributes.GetNamedItem("width").InnerText);
						texture.Height = Int32.Parse(node.Attributes.GetNamedItem("height").InnerText);
					break;


					default :
						throw new Exception("(loadTexture) unknown element : "+ node.Name  + " = " + node.InnerText);
				}
			}

			Manager<Texture>.Add(texture.Name, texture);
			return texture;
		}

		/// The `name` of a script
		public override string ToString() {
			return effectManager.ToString();
		}
	}
}
