/*
 * Builds a Scene from an XML file, plain or gzip-compressed. Load parses the document and then
 * reads it in a fixed order. Materials come first because faces look them up by name. Geometry
 * comes next, then targets, then cameras, because each camera looks up its target's points by
 * name. Positions and matrices are converted with AxisConvertMatrix. Key times are frame numbers
 * with a trailing character, and dividing by 25 gives seconds. The helpers write into the shared
 * scene field, which Load replaces on each call, so they only work after Load has created it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

using System.Xml;

using Talnetec.Glue;
using Talnetec.Glue.Math3d;
using Talnetec.Glue.Mesh;
using Talnetec.Glue.Logging;

namespace Talnetec.Mesh.Loader
{
	public class Loader_xml
	{
		/// <summary>
		/// Prefixed to every file opened here, both the scene file itself and the texture files.
		/// </summary>
		public string DataDir="./";
		/// <summary>
		/// Converts key frame numbers to seconds: for example, key "50f" becomes 50/25 = 2.0.
		/// </summary>
		const double fps=25;
		
		/// <summary>
		/// Built once in the constructor by Load3dsToOpenGL. It is multiplied into rest positions
		/// and object matrices.
		/// </summary>
		Talnetec.Glue.Math3d.Matrix AxisConvertMatrix;
		Talnetec.Glue.Logging.Console console;
		/// <summary>
		/// Breadcrumb prefix for log and error text. Nested helpers append to it and put the saved
		/// value back before returning.
		/// </summary>
		string position;
		Scene scene;

		// constructor
		public Loader_xml ()
		{
			AxisConvertMatrix=new Talnetec.Glue.Math3d.Matrix();
			AxisConvertMatrix.Load3dsToOpenGL();
			console=new Talnetec.Glue.Logging.Console();
		}
		
		// helper functions themselves
		private Talnetec.Glue.Math3d.Matrix loadMatrix(XmlNode root)
		{
			string pos=position;
			
			position=position+" loadMatrix() >";
			if( root.Name!="Matrix"){
				throw new Exception(position+"attempting to load a non matrix xml node as a matrix");
			}
			Talnetec.Glue.Math3d.Matrix m=new Talnetec.Glue.Math3d.Matrix();
			
			int i=0;
			// Row i of the file fills columns 0 to 2 of matrix row i. The transpose afterwards
			// turns the file's rows into columns.
			foreach(XmlNode c in root.SelectNodes("./Row"))
			{
				console.WriteLine(position+"| "+c.Name);			
				m[i,0]=double.Parse(c.Attributes["x"].Value);
				m[i,1]=double.Parse(c.Attributes["y"].Value);
				m[i,2]=double.Parse(c.Attributes["z"].Value);
				
				i+=1;
			}
			m.Transpose();
			console.WriteLine(m.ToString());
			position=pos;
			return m;
		}
		
		private Talnetec.Glue.Math3d.Quaternion loadQuaternion(XmlNode node)
		{			
			
			double x=double.Parse(node.Attributes["x"].Value);
			double y=double.Parse(node.Attributes["y"].Value);
			double z=double.Parse(node.Attributes["z"].Value);
			double w=double.Parse(node.Attributes["w"].Value);
			
			return new Quaternion(x,y,z,w);
		}
		
		private Vertex loadPosition( XmlNode node)
		{
			double x=double.Parse(node.Attributes["x"].Value);
			double y=double.Parse(node.Attributes["y"].Value);
			double z=double.Parse(node.Attributes["z"].Value);
			
			return new Vertex(x,y,z);
		}
		
		private Dictionary<string,List<Vertex>> loadTarget(XmlNodeList root)
		{
			Dictionary<string,List<Vertex>> targets=new Dictionary<string,List<Vertex>>();
			foreach(XmlNode node in root)
			{
				string name =node.Attributes["name"].Value;
				XmlNode position_node=node.SelectSingleNode("Position");
				
				// The rest position gets only the axis conversion. Keyed positions below use the
				// target's own matrix followed by the axis conversion.
				Vertex position=AxisConvertMatrix * loadPosition(position_node);
				
				Matrix m=loadMatrix(node.SelectSingleNode("./Matrix"))*AxisConvertMatrix;
			
				List<Vertex> l=new List<Vertex>();
				foreach(XmlNode animnode in position_node.SelectNodes("Anim/Position_XYZ/Key"))
				{
					
					l.Add(m*loadPosition(animnode));
					
				}
				
				// A target without keys gets its converted rest position as its single point, so
				// no target list is empty.
				if(l.Count<1){
					l.Add(position );
				}
				
				// If two targets share a name, the later one replaces the earlier.
				targets[name]=l;
				
			}
			return targets;
		}
		
		

		private void loadPositions(Keyframer k,XmlNode node)
		{
			
			int c=0;
			foreach(XmlNode animnode in node.SelectNodes("Position/Anim/Position_XYZ/Key"))
			{
				
				String time=animnode.Attributes["time"].Value;		
				// Drops the last character of the time, so "50f" becomes "50", which is 2 seconds
				// at 25 fps.
				time=time.Substring(0,time.Length-1);
				k.AddPosition(double.Parse(time)/fps,loadPosition(animnode));
				c++;
			}
			// With no keys, one key at time 0 at the origin is added, so the track is never empty.
			if(c==0)
			{
				k.AddPosition(0,new Vertex(0,0,0));
			}

		}
		
		private void loadRotations(Keyframer k,XmlNode node)
		{
			int c=0;
			foreach(XmlNode animnode in node.SelectNodes("Rotation/Anim/Quats/Key"))
			{
				
				String time=animnode.Attributes["time"].Value;		
				time=time.Substring(0,time.Length-1);
				Quaternion q=loadQuaternion(animnode);
				q.W=-q.W;
				k.AddRotation(double.Parse(time)/fps,q);
				c++;
			}
			if(c==0)
			{
				// Default quaternion at time 0 when the node has no rotation keys.
				k.AddRotation(0,new Quaternion());
			}
		}
		
		private void loadRoll(Keyframer k,XmlNode node)
		{
			int c=0;
			foreach(XmlNode animnode in node.SelectNodes("Roll/Anim/Bezier_XYZ/Key"))
			{
				
				String time=animnode.Attributes["time"].Value;		
				time=time.Substring(0,time.Length-1);
				double value=double.Parse(animnode.Attributes["v"].Value);
				k.AddRoll(double.Parse(time)/fps,value);
				c++;
			}
			if(c==0)
			{
				k.AddRoll(0,0);
			}
		}		

		private void loadScale(Keyframer k,XmlNode node)
		{
			int c=0;
			foreach(XmlNode animnode in node.SelectNodes("Scale/Anim/Bezier_Scale/Key"))
			{
				
				String time=animnode.Attributes["time"].Value;		
				time=time.Substring(0,time.Length-1);
				k.AddScale(double.Parse(time)/fps,loadPosition(animnode));
				c++;
			}
			if(c==0)
			{
				// A scale of 1,1,1 at time 0 when there are no scale keys, which leaves the mesh
				// size unchanged.
				k.AddScale(0,new Vertex(1,1,1));
			}
		}
		
		private void loadCamera(XmlNodeList root,Dictionary<string,List<Vertex>> targets)
		{
			
			foreach(XmlNode node in root)
			{
				Camera c=new Camera();
				
				string name =node.Attributes["name"].Value;
								
				Matrix m=loadMatrix(node.SelectSingleNode("./Matrix"))*AxisConvertMatrix;
				
				
				c.ClipNear=double.Parse(node.Attributes["nearClip"].Value);
				c.ClipFar=double.Parse(node.Attributes["farClip"].Value);
				c.Fov=double.Parse(node.Attributes["fov"].Value);
				
				string target_name=node.SelectSingleNode("Target").Attributes["name"].Value;
				// Dictionary lookup: it throws KeyNotFoundException if the camera names a target
				// that is not under /Scene/Targets.
				List<Vertex> targetnode=targets[target_name];
			
				// Key times are read again from the document with an absolute XPath and paired by
				// index with the converted points. The single fallback point of a keyless target
				// gets time "0f", which is 0 seconds.
				XmlNodeList keys=node.SelectNodes("/Scene/Targets/Target[@name='"+target_name+"']/Position/Anim/Position_XYZ/Key");
				int k=0;
				foreach(Vertex pos in targetnode)
				{
					String time=k<keys.Count ? keys[k].Attributes["time"].Value : "0f";
					c.Path.AddLookat(double.Parse(time.Substring(0,time.Length-1))/fps,pos);
					k++;
				}
				
				// The rest position is only axis-converted. Keyed positions use the camera matrix
				// times the axis matrix. With no keys, the rest position becomes the only key, at
				// time 0.
				c.Position=AxisConvertMatrix * loadPosition( node.SelectSingleNode("Position"));
				
				k=0;
				Keyframer path=c.Path;
				foreach(XmlNode animnode in node.SelectNodes("Position/Anim/Position_XYZ/Key"))
				{
					
					String time=animnode.Attributes["time"].Value;		
					time=time.Substring(0,time.Length-1);
					path.AddPosition(double.Parse(time)/fps,m*loadPosition(animnode));
					k++;
				}
				if(k==0){
					path.AddPosition(0,c.Position);
				}
				loadRoll(c.Path,node);
				loadRotations(c.Path,node);
			
				// Any child element of Fog turns fog on, even one the switch does not handle.
				foreach(XmlNode fog in node.SelectNodes("Fog/*"))
				{
					c.FogEnabled=true;
					switch(fog.Name)
					{
						case "Color":
							c.FogColor[0]=(float)Convert.ToDouble( fog.Attributes["r"].Value );
							c.FogColor[1]=(float)Convert.ToDouble( fog.Attributes["g"].Value );
							c.FogColor[2]=(float)Convert.ToDouble( fog.Attributes["b"].Value );
							break;
						case "Exponential":
							c.FogExponential = Convert.ToInt32(fog.Attributes["value"].Value );
							break;
						case "Near":
							// Near and Far are percentages of the clip distances: for example,
							// nearClip 10 with value 50 gives a fog near distance of 5.
							c.FogNear=c.ClipNear*Convert.ToDouble( fog.Attributes["value"].Value )/100.0;
							break;
						case "Far":
							c.FogFar=c.ClipFar*Convert.ToDouble( fog.Attributes["value"].Value )/100.0;
							break;
					}
				}
				
				// Cameras are stored by name, so a later camera with the same name replaces the
				// earlier one.
				scene.Cameras[name]=c;
			}
		}
		
		private void loadMaterial(XmlNode root)
		{
			Material m=new Material();
			m.Name=root.Attributes["name"].Value;
			
			foreach(XmlNode node in root.SelectNodes("./texturemap"))
			{
				string slot=node.Attributes["slot"].Value;
				string filename=node.Attributes["file"].Value;
				Texture t=TextureManager.LoadTexture(filename+DataDir,DataDir+filename);
			
				// Only the diffuse and lightmap slots are accepted. Any other slot throws and
				// aborts the whole Load.
				switch(slot)
				{
					case "diffuse":
						m.Diffuse=t;
						break;
					case "lightmap":
						m.Lightmap=t;
						break;
					default:
						throw new Exception("mat6erial suxors : "+slot);
				}
			}
			// Faces in loadGeometry look materials up by this name.
			scene.Materials.Add(m.Name,m);
		}
		private void loadMaterials(XmlNode root)
		{
			foreach(XmlNode node in root.SelectNodes("./Shader"))
			{
				loadMaterial(node);
			}
		}
		
		private void loadGeometry(XmlNode root)
		{
 			string pos=position;
			position+=" Geometry >";
			foreach(XmlNode node in root.SelectNodes("./Object3d"))
			{
				Talnetec.Glue.Mesh.Mesh mesh=new Talnetec.Glue.Mesh.Mesh(scene.Materials);
				console.WriteLine("attempting to load :"+node.Attributes["name"].Value);
				// LocalAxis holds the object matrix followed by the axis conversion. The vertices
				// are stored as read.
				Talnetec.Glue.Math3d.Matrix projectmatrix=loadMatrix(node.SelectSingleNode("./Matrix"))*AxisConvertMatrix;
				mesh.LocalAxis=projectmatrix;
				foreach(XmlNode c in node.SelectNodes("./Vertices/Vertex"))
				{
					int id=int.Parse(c.Attributes["id"].Value);
					
					Vertex v=loadPosition(c);
					
					mesh.Vertices.Add(v);
					Talnetec.Glue.Math3d.Vertex n=new Talnetec.Glue.Math3d.Vertex();
					n.X=double.Parse(c.Attributes["nx"].Value);
					n.Y=double.Parse(c.Attributes["ny"].Value);
					n.Z=double.Parse(c.Attributes["nz"].Value);

				}
				
				foreach(XmlNode c in node.SelectNodes("./TexVertices"))
				{
					int channel=int.Parse(c.Attributes["channel"].Value);
					mesh.Textures.Insert(channel,new List<TextureCoordinate>());
					
					foreach(XmlNode t in c.SelectNodes("./TexVertex"))
					{
						int id=int.Parse(t.Attributes["id"].Value);
						TextureCoordinate coord=new TextureCoordinate();
						coord.U=double.Parse(t.Attributes["u"].Value);
						// V is flipped: for example, v 0.25 is stored as 0.75.
						coord.V=1.0-double.Parse(t.Attributes["v"].Value);
						double w=double.Parse(t.Attributes["w"].Value);
						mesh.Textures[channel].Add(coord);
					}
				}
				foreach(XmlNode c in node.SelectNodes("./Faces/Face"))
				{
					Face f=new Face();
					string matname=c.Attributes["material"].Value;
					
					// The material must already exist, which is why Load reads materials before
					// geometry.
					f.Material=scene.Materials[matname];
					
					
					foreach(XmlNode elem in c.ChildNodes)
					{
						
						int i=0;
						switch(elem.Name)
						{
				case "Normal":
					break;
				case "VertIndices":
					
					i=0;
					foreach(XmlNode v in elem.ChildNodes)
					{
						VertexIndex vert=new VertexIndex();
						// Ids in the file start at 1, and subtracting 1 gives the index into
						// mesh.Vertices: id 1 becomes vertex 0.
						vert.Vertex=int.Parse(v.Attributes["id"].Value)-1;
						f[i]=vert;
						i+=1;
					}
					
					break;
				case "TexVertIndices":
					i=0;
					
					int chan=int.Parse(elem.Attributes["channel"].Value);
					
					foreach(XmlNode v in elem.ChildNodes)
					{
						
						// Texture ids also start at 1. They are attached per channel to corner i,
						// matched by position with the corners from VertIndices.
						f[i].UV.Insert(chan,int.Parse(v.Attributes["id"].Value)-1);
						i+=1;
					}
					
					break;
				default:
					// Any face child other than Normal, VertIndices or TexVertIndices throws and
					// aborts the load.
					throw new Exception("hsd : unknwon faceelement "+elem.Name);
						}
					}
					
					mesh.Faces.Add(f);
				}
				
				// Each animation track gets a default key when the file has none. Only after that
				// is the display list compiled.
				loadPositions(mesh.Animation,node);
				loadRotations(mesh.Animation,node);
				loadRoll(mesh.Animation,node);
				loadScale(mesh.Animation,node);
				mesh.MakeDisplayList();
				
				scene.Meshes.Add(mesh);						
			}
			position=pos;
			
		}
		
		// the big function
		public Talnetec.Glue.Mesh.Scene Load(string filename)
		{
			scene=new Scene();
			XmlDocument doc=new XmlDocument();
			// With no resolver set, external DTDs and entities are not fetched while parsing.
			doc.XmlResolver=null;
			
			console.WriteLine(Path.GetExtension(filename));
			// A ".gz" extension decompresses the file while reading it. Any other extension is
			// read as plain XML.
			switch(Path.GetExtension(filename))
			{
				case ".gz":
					// unzip file as we read it
					using(Stream fstream=new FileStream(DataDir+filename,FileMode.Open))
					using(GZipStream f=new GZipStream(fstream,CompressionMode.Decompress,false))
						doc.Load(f);

					
					break;
				default:
					using(Stream ffstream=new FileStream(DataDir+filename,FileMode.Open))
						doc.Load(ffstream);
					
					break;
			}
			
			
			XmlNodeList l;
			l=doc.SelectNodes("/Scene/Materials");
			foreach(XmlNode node in l)
			{
				loadMaterials(node);
			}
			l=doc.SelectNodes("/Scene/Geometry");
			foreach(XmlNode node in l)
			{
				loadGeometry(node);
			}
			
console.WriteLine("einde van de geometrie");
			l=doc.SelectNodes("/Scene/Targets/Target");
			
			// Targets must load before cameras, because loadCamera looks up each camera's target
			// points in this dictionary.
			Dictionary<string, List<Vertex>> targets=loadTarget(l);
			console.WriteLine("en dan nu de targets");
			// Only logs each target's points and changes nothing.
			foreach(KeyValuePair<string,List<Vertex>> kp in targets)
			{
				console.WriteLine("bezig met");
				console.WriteLine(kp.Key);
				foreach(Vertex v in kp.Value)
				{
					console.WriteLine(v.ToString());
				}
			}
			l=doc.SelectNodes("/Scene/Cameras/TargetCamera");
			loadCamera(l,targets);
			
			return scene;
		}
	}
}
