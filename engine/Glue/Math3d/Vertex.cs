/*
 * A 3D point or direction with component-wise arithmetic, cross product, in-place normalization
 * and transformation by a Matrix. Helper methods send it to OpenGL as a vertex, a normal or a
 * translation.
 */
using System;
using Tao.OpenGl;

namespace Talnetec.Glue.Math3d
{
    [Serializable]
	public sealed class Vertex
	{
		//FIELDS
		public double X, Y, Z;
		
		//CONSTRUCT
		public Vertex()
		{
			X=0;
			Y=0;
			Z=0;
		}
		
		public Vertex(double x, double y, double z)
		{
			X=x;
			Y=y;
			Z=z;
		}
		
		//NORMAL	
		public static Vertex Cross(Vertex a, Vertex b)
		{
			// Example: the x axis (1,0,0) crossed with the y axis (0,1,0) gives (0,0,1).
			Vertex ret=new Vertex();
			ret[0] = a[1]*b[2] - a[2]*b[1];
			ret[1] = a[2]*b[0] - a[0]*b[2];
			ret[2] = a[0]*b[1] - a[1]*b[0];
			return ret;
		}
		
		public Vertex Normalize()
		{
			// Changes this vertex and returns it. A zero vector stays zero.
			double scale = Math.Sqrt(X*X+Y*Y+Z*Z);
			if(scale!=0)
			{
				X/=scale;
				Y/=scale;
				Z/=scale;
			}
			return this;
		}
		
		//OPERATORS
    	
    	//ADD
    	public static Vertex operator +(Vertex v1, Vertex v2)
    	{
    		return new Vertex(v1.X+v2.X,v1.Y+v2.Y,v1.Z+v2.Z);
    	}
    	
    	//SUB
    	public static Vertex operator -(Vertex v1, Vertex v2)
    	{
    		return new Vertex(v1.X-v2.X,v1.Y-v2.Y,v1.Z-v2.Z);
    	}
    	
    	//SUB
    	public static Vertex operator -(Vertex v)
    	{
			Vertex r=new Vertex();
    		r.X=0-v.X;
    		r.Y=0-v.Y;
    		r.Z=0-v.Z;
    		return r;
    	}
    	
    	//SCALE
    	public static Vertex operator *(Vertex v, double scale)
    	{
    		return new Vertex(v.X*scale,v.Y*scale,v.Z*scale);
    	}
    	
    	//MATRIX TRANSFORM
    	public static Vertex operator *(Matrix mat, Vertex vert)
    	{
			Vertex r=new Vertex();
    		// Row 3 of the matrix is added as a translation, so the vertex is treated as a point
    		// with a w of 1.
    		r.X=vert.X*mat[0,0]+vert.Y*mat[1,0]+vert.Z*mat[2,0]+mat[3,0];
			r.Y=vert.X*mat[0,1]+vert.Y*mat[1,1]+vert.Z*mat[2,1]+mat[3,1];
			r.Z=vert.X*mat[0,2]+vert.Y*mat[1,2]+vert.Z*mat[2,2]+mat[3,2];
			return r;
    	}
    	
    	//SCALE BY CONSTANT
    	public static Vertex operator *(double scale, Vertex v)
    	{
    		return new Vertex(v.X*scale,v.Y*scale,v.Z*scale);
    	}
    	
    	//SCALE BY CONSTANT
    	public static Vertex operator /(Vertex v, double scale)
    	{
    		return new Vertex(v.X/scale,v.Y/scale,v.Z/scale);
    	}
    	
    	
    	//OPENGL
    	//NEEMT ENKEL VERTEX, GEEFT NIET TERUG OM TE CONVERTEN
    	public void glLoadNormal()
    	{
    		Gl.glNormal3d(X,Y,Z);
    	}
		
		public void glLoad()
    	{
    		Gl.glVertex3d(X,Y,Z);
    	}
    	
    	//NEEMT ENKEL TRANSLATE
    	public void glTranslate()
    	{
    		// Multiplies the current OpenGL matrix by a translation of this vector.
    		Gl.glTranslated(X,Y,Z);
    	}
    	
    	
    	//INDEX
    	//CODE GEBORGEN
    	public double this[int x]
		{
			// Indices 0, 1 and 2 map to X, Y and Z. Any other index reads as 0, and writes to it
			// are ignored.
			get
			{
				double s=0;
				switch(x)
				{
					case(0):s=X;break;
					case(1):s=Y;break;
					case(2):s=Z;break;
				}
				return s;
			}
			set
			{
				switch(x)
				{
					case(0):X=value;break;
					case(1):Y=value;break;
					case(2):Z=value;break;
				}
			}
		}
		
    	
    	//OUTPUT CONVERSION
    	public override string ToString()
    	{
			return "("+X+","+Y+","+Z+")";
    	}
	}
	
}
