/*
 * Wraps a scene loaded from an XML file as a drawable effect. Init reuses a scene cached in
 * Manager<Scene> under rootDirectory+filename, or loads one through Loader_xml. Draw then resets
 * both matrices, turns off depth testing and renders the scene from the named camera at the
 * current timer.
 */
using System;
using Tao.OpenGl;

using Gl = Tao.OpenGl.Gl;

using Talnetec.Glue;
using Talnetec.Glue.Mesh;
using Talnetec.Mesh.Loader;

namespace Talnetec.Effects
{
	public class XmlMeshEffect : Talnetec.Glue.Effect
	{
		Scene mesh3d=null;
		
		public string camera="Camera01";
		
		public Talnetec.Glue.Parser shake=new Talnetec.Glue.Parser("0");
		
		public double timer;
		public string filename;
		
		public string rootDirectory;
		
		DateTime start ;
		
	    public override void Init()
		{
		    string full_filename=rootDirectory+filename;
		    Console.WriteLine("xml filename "+full_filename);
		    Loader_xml  m=new Loader_xml();
			m.DataDir=rootDirectory;
		    // A cached scene is returned as is, so the start time is set only on a fresh load.
		    if(Manager<Scene>.ContainsKey(full_filename)){
		    	mesh3d=Manager<Scene>.Get(full_filename);
		    	return;
		    }
		    start=DateTime.Now;
			mesh3d=m.Load(filename);
			Manager<Scene>.Add(full_filename,mesh3d);
		    	mesh3d.DestroyInternalDataKeepDisplayList();
			Manager<Scene>.Set(filename,mesh3d);
		}
		
	    public override object Draw()
		{
			Gl.glMatrixMode( Gl.GL_PROJECTION );
				Gl.glLoadIdentity();
			Gl.glMatrixMode( Gl.GL_MODELVIEW );
				Gl.glLoadIdentity();
					Gl.glDisable( Gl.GL_DEPTH_TEST );

			
			// Variable 0 of the shake expression is set to the current time before the scene is
			// drawn.
			shake.SetVar(0,timer);
			
			mesh3d.SelectCamera(camera);
			mesh3d.Draw(timer);
			
			
			
					Gl.glDisable( Gl.GL_FOG);
			return null;
		}
	}
}
