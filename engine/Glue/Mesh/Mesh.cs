/*
 * Compiles a mesh's triangles once into an OpenGL display list and replays it under the keyframed
 * position, rotation and scale. Draw builds the list on its first call.
 * DestroyInternalDataKeepDisplayList then frees the vertex, texture and face lists, after which
 * the mesh can be drawn only from that list.
 */
using System;
using System.Collections.Generic;
using Tao.OpenGl;
using Talnetec.Glue.Math3d;

namespace Talnetec.Glue.Mesh
{
	/// een object uit een scene; het wordt als display list getekend
	[Serializable]
	public sealed class Mesh
	{
		public Dictionary<string,Material> Materials;
		public Matrix LocalAxis=new Matrix();
		public List<Vertex> Vertices=new List<Vertex>();
		/// per texture kanaal een lijst coordinaten
		public List<List<TextureCoordinate>> Textures=new List<List<TextureCoordinate>>();
		public List<Face> Faces=new List<Face>();
		public Keyframer Animation=new Keyframer();

		// een display list is geen data: na het inlezen wordt ze opnieuw gemaakt
		[NonSerialized]
		private int displayList;

		public Mesh(Dictionary<string,Material> materials)
		{
			Materials=materials;
		}

		public void MakeDisplayList()
		{
			displayList=Gl.glGenLists(1);
			Gl.glNewList(displayList,Gl.GL_COMPILE);
			foreach(Face face in Faces)
			{
				face.Material.Bind();
				// Bind laat unit 1 actief: de lightmap
				if(face.Material.Lightmap!=null)
					Gl.glEnable(Gl.GL_TEXTURE_2D);
				else
					Gl.glDisable(Gl.GL_TEXTURE_2D);
				Gl.glActiveTextureARB(Gl.GL_TEXTURE0_ARB);

				Gl.glBegin(Gl.GL_TRIANGLES);
				for(int i=0;i<3;i++)
				{
					VertexIndex index=face[i];
					// Each corner sends one coordinate per channel it has: with UV {4,2},
					// Textures[0][4] goes to unit 0 and Textures[1][2] to unit 1. The LocalAxis
					// transform is baked into the list, so changing LocalAxis afterwards has no
					// effect on drawing.
					for(int channel=0;channel<index.UV.Count;channel++)
					{
						TextureCoordinate coord=Textures[channel][index.UV[channel]];
						Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE0_ARB+channel,coord.U,coord.V);
					}
					(LocalAxis*Vertices[index.Vertex]).glLoad();
				}
				Gl.glEnd();
			}
			Gl.glEndList();
		}

		public void DestroyInternalDataKeepDisplayList()
		{
			// Without a list the data is kept, since Draw still needs it to build one.
			if(displayList==0)
				return;
			Vertices.Clear();
			Textures.Clear();
			Faces.Clear();
		}

		private double at(Keyframer.ChannelType c, double time)
		{
			return Animation[c].GetInterpolatedKeyframeNormalized(time);
		}

		public void Draw(double time)
		{
			if(displayList==0)
				MakeDisplayList();

			Gl.glPushMatrix();
			// Translate, rotate, scale in that order: a vertex is scaled first, then turned, then
			// moved.
			new Vertex(at(Keyframer.ChannelType.Pos_x,time),at(Keyframer.ChannelType.Pos_y,time),at(Keyframer.ChannelType.Pos_z,time)).glTranslate();
			new Quaternion(at(Keyframer.ChannelType.Rotation_x,time),at(Keyframer.ChannelType.Rotation_y,time),
				at(Keyframer.ChannelType.Rotation_z,time),at(Keyframer.ChannelType.Rotation_w,time)).glMul();
			Gl.glScaled(at(Keyframer.ChannelType.Scale_x,time),at(Keyframer.ChannelType.Scale_y,time),at(Keyframer.ChannelType.Scale_z,time));

			Gl.glActiveTextureARB(Gl.GL_TEXTURE0_ARB);
			Gl.glEnable(Gl.GL_TEXTURE_2D);
			Gl.glCallList(displayList);
			Gl.glPopMatrix();
		}
	}
}
