/*
 * Quaternion arithmetic for rotations: multiplication, normalization, conversion to a rotation
 * matrix and to Euler angles, building from Euler angles, and applying the rotation to the current
 * OpenGL matrix.
 */
using System;
using Tao.OpenGl;

namespace Talnetec.Glue.Math3d
{
	public class Quaternion	
	{
    //FIELDS
		public double X,Y,Z,W;
    
    	//CONSTRUCT
		public Quaternion()
		{
		
		}
    
    	public Quaternion Normalize()
		{
			// Normalizes in place and returns the same instance. A zero quaternion is left
			// unchanged.
			double scale = Math.Sqrt(X*X+Y*Y+Z*Z+W*W);
			if(scale!=0)
			{
				X/=scale;
				Y/=scale;
				Z/=scale;
				W/=scale;
			}
			return this;
		}
		
    	public Quaternion(double x, double y, double z, double w)
    	{
    		X=x;
    		Y=y;
    		Z=z;
    		W=w;
    	}
    
    	//OPERATOR OVERLOADS
    	//MULTIPLY
    	public static Quaternion operator *(Quaternion q1, Quaternion q2)
    	{
    		Quaternion r=new Quaternion();
    		// Hamilton product, so q1 * q2 is not the same as q2 * q1.
    		r.W = q1.W*q2.W - q1.X*q2.X - q1.Y*q2.Y - q1.Z*q2.Z;
			r.X = q1.W*q2.X + q1.X*q2.W + q1.Y*q2.Z - q1.Z*q2.Y; 
			r.Y = q1.W*q2.Y + q1.Y*q2.W + q1.Z*q2.X - q1.X*q2.Z; 
			r.Z = q1.W*q2.Z + q1.Z*q2.W + q1.X*q2.Y - q1.Y*q2.X; 
			return r;
    	}

    	public Matrix ToMatrix()
    	{
    		// Entries are stored as m[input component, output component], which matches how Vertex
    		// multiplies by a Matrix.
    		Matrix m=new Matrix();
    		
			m[0,0]=1-2*Y*Y-2*Z*Z;
			m[1,0]=2*X*Y-2*W*Z;
			m[2,0]=2*X*Z+2*W*Y;
			m[0,1]=2*X*Y+2*W*Z;
			m[1,1]=1-2*X*X-2*Z*Z;
			m[2,1]=2*Y*Z-2*W*X;
			m[0,2]=2*X*Z-2*W*Y;
			m[1,2]=2*Y*Z+2*W*X;
			m[2,2]=1-2*X*X-2*Y*Y;

			return m;
		}
		//EULER
		public Vertex Euler
		{
			get
			{
				Vertex v=new Vertex();
				v.X=Math.Atan2( 2*(W*Z - X*Y), (W*W+X*X-Y*Y-Z*Z) );
				v.Y=Math.Asin(2*(W*Y+X*Z));
				v.Z=Math.Atan2(2*(W*X-Y*Z),(W*W-X*X-Y*Y+Z*Z)); 
				return v;
			}
			set { throw new Exception("Not implemented"); }
		}
		
		public void LoadEuler(double a, double b, double c)
		{
			double c1 = Math.Cos(a/2);
			double c2 = Math.Cos(b/2);
			double c3 = Math.Cos(c/2);
			double s1 = Math.Sin(a/2);
			double s2 = Math.Sin(b/2);
			double s3 = Math.Sin(c/2);

			Quaternion qx=new Quaternion(s1,0,0,c1);
			Quaternion qy=new Quaternion(0,s2,0,c2);
			Quaternion qz=new Quaternion(0,0,s3,c3);
			// The half-angle rotations about x, y and z are combined in that order.
			Quaternion qr=(qx) * (qy) *(qz);
			X=qr.X;
			Y=qr.Y;
			Z=qr.Z;
			W=qr.W;
		}
    
		//OPENGL
		//NEEMT ENKEL QUATERNION, GEEFT NIETS TERUG OM TE CONVERTEN
		public void glMul()
		{
			//VERREKTE OPENGL MOEST CHEATEN
			//UIT ROTATION
			Normalize();
			// An identity rotation has a zero axis, so nothing is applied. The angle is 2·acos(W)
			// radians converted to degrees; a W of about 0.7071 gives 90 degrees.
			double scale = X*X+Y*Y+Z*Z;
			if(scale==0)
				return;
			//MAG EEN W VAN 1.0 ZIJN VANWEGE NORMALIZE, CONVERTEN
			Gl.glRotated((Math.Acos(W)*2*360/( Math.PI*2)), (X/scale), (Y/scale), (Z/scale));
		}
    
	}
}
