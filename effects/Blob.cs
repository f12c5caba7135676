using System;
using System.Collections;
using Talnetec.Glue;
using OpenGl = Tao.OpenGl.Gl;
namespace Talnetec.Effects
{
	public class Blob : Effect
	{
		[Parameter(Description = "interne tijdseenheid")]
		public double		timer = 0.0d;
		[Parameter(Description = "iets met de amplitude")]
		public Parser		amplitude;
		[Parameter(Description = "texture object")]
		public Texture		texture;
		
		/// <summary>
		/// Unit-length positions with texture coordinates, stored as boxed Vertex values, so each
		/// read unboxes a copy.
		/// </summary>
		private ArrayList				vertices;
		/// <summary>
		/// Flat list of vertex indices, three per triangle.
		/// </summary>
		private ArrayList				facelist;
		/// <summary>
		/// Phase advanced by 0.1 per Draw; drives the rotation angles.
		/// </summary>
		private	double					s;
		
		public struct Vertex
		{
			public double  x;
			public double  y;
			public double  z;
			public double  u;
			public double  v;
		};
		/// <summary>
		/// Seeds a four-faced solid whose corners all lie at distance 1 from the origin, e.g.
		/// vertex 0 is (10,-10,-10)/sqrt(300) = (1,-1,-1)/sqrt(3), then subdivides three times: 4
		/// faces become 16, 64 and finally 256, with 256 vertices because subdiv adds three
		/// unshared vertices per face (4+12, 16+48, 64+192).
		/// </summary>
		public Blob()
		{
			double a;
			Vertex v;
			
			vertices	= new ArrayList();
			facelist	= new ArrayList();
			
			a	= Math.Sqrt(3.0d*100.0d);
			v.x = (10.0d/a);
			v.y = (-10.0d/a);
			v.z = (-10.0d/a);
			v.u = 0.0d;
			v.v = 0.0d;
			vertices.Add(v);
			a	= Math.Sqrt(100.0d);
			v.x = 0;
			v.y = 0;
			v.z = (10.0d/a);
			v.u = 1.0d;
			v.v = 1.0d;
			vertices.Add(v);
			a	= Math.Sqrt(3.0d*100.0d);
			v.x = (10.0d/a);
			v.y = (10.0d/a);
			v.z = (-10.0d/a);
			v.u = 0.0d;
			v.v = 1.0d;
			vertices.Add(v);
			a	= Math.Sqrt(2.0d*100.0d);
			v.x = ( -10.0d/a);
			v.y = ( 0.0d);
			v.z = ( -10.0d/a);
			v.u = 1.0d;
			v.v = 0.0d;
			vertices.Add(v);
			facelist.Add(1);
			facelist.Add(0);
			facelist.Add(2);
			facelist.Add(0);
			facelist.Add(1);
			facelist.Add(3);
			facelist.Add(2);
			facelist.Add(0);
			facelist.Add(3);
			facelist.Add(1);
			facelist.Add(2);
			facelist.Add(3);
			subdiv();
			subdiv();
			subdiv();
			
		}
		public void	Initialize()
		{
			
		}
		public void	Deinitialize()
		{
			
		}
		/// <summary>
		/// Splits every triangle into four: each edge midpoint is pushed back out to unit length so
		/// the mesh approaches a sphere, while its texture coordinates are the plain average of the
		/// edge ends. Midpoints are not shared between neighbouring faces, so an edge used by two
		/// triangles gets two identical vertices.
		/// </summary>
		void subdiv()
		{
			ArrayList		new_facelist;
			int				num_vertices;
			int				i;
			int				v1;
			int				v2;
			int				v3;
			int				nv_1;
			int				nv_2;
			int				nv_3;
			Vertex			nv;
			double			l;
			
			new_facelist	= new ArrayList();
			// Tracks vertices.Count so each new vertex's index is taken just before it is appended
			// and matches its position.
			num_vertices	= vertices.Count;
			
			for (i = 0; i < facelist.Count/3; i++)
			{
				v1	= (int)facelist[i*3];
				v2	= (int)facelist[i*3 + 1];
				v3	= (int)facelist[i*3 + 2];
				
				nv.x	= (((Vertex)vertices[v1]).x + ((Vertex)vertices[v2]).x)/2.0d;
				nv.y	= (((Vertex)vertices[v1]).y + ((Vertex)vertices[v2]).y)/2.0d;
				nv.z	= (((Vertex)vertices[v1]).z + ((Vertex)vertices[v2]).z)/2.0d;
				l		= Math.Sqrt(nv.x*nv.x + nv.y*nv.y + nv.z*nv.z);
				nv_1	= num_vertices;
				num_vertices++;
				nv.x	= nv.x / l;
				nv.y	= nv.y / l;
				nv.z	= nv.z / l;
				nv.u	= (((Vertex)vertices[v1]).u + ((Vertex)vertices[v2]).u)/2.0d;
				nv.v	= (((Vertex)vertices[v1]).v + ((Vertex)vertices[v2]).v)/2.0d;
				vertices.Add(nv);
				
				nv.x	= (((Vertex)vertices[v2]).x + ((Vertex)vertices[v3]).x)/2.0d;
				nv.y	= (((Vertex)vertices[v2]).y + ((Vertex)vertices[v3]).y)/2.0d;
				nv.z	= (((Vertex)vertices[v2]).z + ((Vertex)vertices[v3]).z)/2.0d;
				l		= Math.Sqrt(nv.x*nv.x + nv.y*nv.y + nv.z*nv.z);
				nv_2	= num_vertices;
				num_vertices++;
				nv.x	= nv.x / l;
				nv.y	= nv.y / l;
				nv.z	= nv.z / l;
				nv.u	= (((Vertex)vertices[v2]).u + ((Vertex)vertices[v3]).u)/2.0d;
				nv.v	= (((Vertex)vertices[v2]).v + ((Vertex)vertices[v3]).v)/2.0d;
				vertices.Add(nv);
				
				nv.x	= (((Vertex)vertices[v1]).x + ((Vertex)vertices[v3]).x)/2.0d;
				nv.y	= (((Vertex)vertices[v1]).y + ((Vertex)vertices[v3]).y)/2.0d;
				nv.z	= (((Vertex)vertices[v1]).z + ((Vertex)vertices[v3]).z)/2.0d;
				l		= Math.Sqrt(nv.x*nv.x + nv.y*nv.y + nv.z*nv.z);
				nv_3	= num_vertices;
				num_vertices++;
				nv.x	= nv.x / l;
				nv.y	= nv.y / l;
				nv.z	= nv.z / l;
				nv.u	= (((Vertex)vertices[v3]).u + ((Vertex)vertices[v1]).u)/2.0d;
				nv.v	= (((Vertex)vertices[v3]).v + ((Vertex)vertices[v1]).v)/2.0d;
				vertices.Add(nv);
				
				// The three corner triangles keep the original winding order, and so does the
				// centre triangle made from the three midpoints.
				new_facelist.Add(v1);	new_facelist.Add(nv_1);	new_facelist.Add(nv_3);
				new_facelist.Add(nv_1);	new_facelist.Add(v2);	new_facelist.Add(nv_2);
				new_facelist.Add(nv_3);	new_facelist.Add(nv_2);	new_facelist.Add(v3);
				new_facelist.Add(nv_2);	new_facelist.Add(nv_3);	new_facelist.Add(nv_1);
			}
			// The old faces are replaced only after the loop, since the loop reads facelist while
			// new_facelist grows.
			facelist.Clear();
			for (i = 0; i < new_facelist.Count; i++)
			{
				facelist.Add(new_facelist[i]);
			}
		}
		/// <summary>
		/// Only x and y reach the formula (variables 1 and 2); z is accepted but not used, so
		/// Draw's third argument has no effect on the result.
		/// </summary>
		public double radius (double x, double y, double z)
		{
			double	r;
			amplitude.SetVar(1, x);
			amplitude.SetVar(2, y);
			r		= amplitude.Calculate();
			
			return r;
		}
		/// <summary>
		/// Estimates a normal by stepping each coordinate back by 0.001, adding the absolute change
		/// in radius to that coordinate, and normalising the sum before passing it to glNormal3d.
		/// </summary>
		public void radius_rw(double x, double y, double z)
		{
			double	d;
			double	r;
			
			d	= 0.001f;
			r	= radius(x, y, z);
			double px = x + Math.Abs(radius (x-d, y, z) - r);
			double py = y + Math.Abs(radius (x, y-d, z) - r);
			double pz = z + Math.Abs(radius (x, y, z-d) - r);
			double l	= Math.Sqrt(px*px + py*py + pz*pz);
				OpenGl.glNormal3d(-px/l, -py/l, pz/l);
		}
		/// <summary>
		/// Draws the mesh with each unit vertex scaled by the formula's radius, so a vertex ends up
		/// exactly r from the centre; for example r = 0.5 moves vertex 1 from (0,0,1) to (0,0,0.5).
		/// </summary>
		public override object Draw()
		{
			int i;
			int v0;
			int v1;
			int v2;
			double r;
			
			OpenGl.glPushMatrix();
			// Each call adds 0.1, so the rotations below advance by 3, 1.3 and 2.6 degrees per
			// frame.
			s	= s + 0.1;
			
			amplitude.SetVar(0, timer);
			
			// Depth is cleared but testing and culling are off, so triangles land in list order
			// with later ones blended over earlier ones.
			OpenGl.glClear(OpenGl.GL_DEPTH_BUFFER_BIT);
			OpenGl.glDisable(OpenGl.GL_DEPTH_TEST);
			OpenGl.glFrontFace(OpenGl.GL_CCW);
			OpenGl.glDisable(OpenGl.GL_CULL_FACE);
			OpenGl.glDisable(OpenGl.GL_LIGHTING);
			
			// Replaces the matrix pushed above; the final glPopMatrix restores the caller's
			// matrix.
			OpenGl.glLoadIdentity();
			// The sine term is multiplied by zero, so the mesh sits a constant 1 unit down the
			// negative z axis.
			OpenGl.glTranslated(0.0d, 0.0d, Math.Sin(s)*0.0d - 1.0d);
			OpenGl.glRotated(s*30.0d, 0.0d, 0.0d, 1.0d);
			OpenGl.glRotated(s*13.0d, 0.0d, 1.0d, 0.0d);
			OpenGl.glRotated(s*26.0d, 1.0d, 0.0d, 0.0d);
			
			OpenGl.glEnable(OpenGl.GL_TEXTURE_2D);
			texture.Bind();
			
			OpenGl.glTexParameteri(OpenGl.GL_TEXTURE_2D, OpenGl.GL_TEXTURE_MAG_FILTER, OpenGl.GL_LINEAR);
			OpenGl.glTexParameteri(OpenGl.GL_TEXTURE_2D, OpenGl.GL_TEXTURE_MIN_FILTER, OpenGl.GL_LINEAR);
			OpenGl.glTexParameteri(OpenGl.GL_TEXTURE_2D, OpenGl.GL_TEXTURE_WRAP_S, OpenGl.GL_CLAMP);
			OpenGl.glTexParameteri(OpenGl.GL_TEXTURE_2D, OpenGl.GL_TEXTURE_WRAP_T, OpenGl.GL_CLAMP);
			OpenGl.glTexGeni(OpenGl.GL_S, OpenGl.GL_TEXTURE_GEN_MODE, OpenGl.GL_SPHERE_MAP);
			OpenGl.glTexGeni(OpenGl.GL_T, OpenGl.GL_TEXTURE_GEN_MODE, OpenGl.GL_SPHERE_MAP);
			
			OpenGl.glEnable(OpenGl.GL_BLEND);
			OpenGl.glBlendFunc(OpenGl.GL_SRC_ALPHA, OpenGl.GL_ONE_MINUS_SRC_ALPHA);
			
			OpenGl.glPushMatrix();
			OpenGl.glColor4f(1.0f, 1.0f, 1.0f, 1.0f);
			OpenGl.glBegin(OpenGl.GL_TRIANGLES);
				for (i = 0; i < facelist.Count/3; i++)
				{
				
					v0	= (int)facelist[i*3];
					v1	= (int)facelist[i*3 + 1];
					v2	= (int)facelist[i*3 + 2];
				
					// Duplicate midpoint vertices from neighbouring faces get the same r because
					// radius depends only on x and y, so the deformed surface stays closed.
					r	= radius(((Vertex)vertices[v0]).x, ((Vertex)vertices[v0]).y, s);
					OpenGl.glTexCoord2d(((Vertex)vertices[v0]).u, ((Vertex)vertices[v0]).v);
					OpenGl.glVertex3d(((Vertex)vertices[v0]).x*r, ((Vertex)vertices[v0]).y*r, ((Vertex)vertices[v0]).z*r);
				
					r	= radius(((Vertex)vertices[v1]).x, ((Vertex)vertices[v1]).y, s);
					OpenGl.glTexCoord2d(((Vertex)vertices[v1]).u, ((Vertex)vertices[v1]).v);
					OpenGl.glVertex3d(((Vertex)vertices[v1]).x*r, ((Vertex)vertices[v1]).y*r, ((Vertex)vertices[v1]).z*r);
				
					r	= radius(((Vertex)vertices[v2]).x, ((Vertex)vertices[v2]).y, s);
					OpenGl.glTexCoord2d(((Vertex)vertices[v2]).u, ((Vertex)vertices[v2]).v);
					OpenGl.glVertex3d(((Vertex)vertices[v2]).x*r, ((Vertex)vertices[v2]).y*r, ((Vertex)vertices[v2]).z*r);
				}
				OpenGl.glEnd();
			OpenGl.glPopMatrix();
			OpenGl.glDisable(OpenGl.GL_TEXTURE_GEN_S);
			OpenGl.glDisable(OpenGl.GL_TEXTURE_GEN_T);
			OpenGl.glPopMatrix();
			return null;
		}
		
	}
}
