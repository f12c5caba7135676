/*
 * Holds rotation angles about x, y and z plus a roll and an up value, with component-wise
 * arithmetic on all five fields.
 */
using Tao.OpenGl;
namespace Talnetec.Glue.Math3d
{
	public class Rotation
	{
		public double UpVector;
		public double X;
		public double Y;
		public double Z;
		public double Roll;
		
		public Rotation()
		{
		}
		
		public Rotation(double roll, double upVector, double x, double y, double z)
		{
			UpVector = upVector;
			X=x;
			Y=y;
			Z=z;
			Roll=roll;
		}

		/// <summary>
		/// The angles go straight to glRotated, so they are in degrees. Roll is a further turn
		/// about z after the z angle, and UpVector is not used here.
		/// </summary>
		public void glLoad()
		{
			Gl.glRotated(X, 1, 0, 0);
			Gl.glRotated(Y, 0, 1, 0);
			Gl.glRotated(Z, 0, 0, 1);
			Gl.glRotated(Roll, 0, 0, 1);
		}
	
		//OPERATORS
		public static Rotation operator -(Rotation v)
		{
			return new Rotation( -v.Roll, -v.UpVector, -v.X, -v.Y, -v.Z);
		}
 
		public static Rotation operator *(Rotation v, double scale)
		{
			return new Rotation(v.Roll * scale, v.UpVector *scale, v.X * scale, v.Y * scale, v.Z * scale);
		}
	
	public static Rotation operator *(double scale, Rotation v)
    	{
    		return new Rotation(v.Roll * scale, v.UpVector * scale, v.X * scale, v.Y * scale, v.Z * scale);
    	}
 
		public static Rotation operator -(Rotation v1, Rotation v2)
   		{
    		return new Rotation(v1.Roll - v2.Roll, v1.UpVector - v2.UpVector, v1.X - v2.X, v1.Y - v2.Y, v1.Z - v2.Z);
    	}

		public static Rotation operator +(Rotation v1, Rotation v2)
    	{
    		return new Rotation(v1.Roll + v2.Roll, v1.UpVector + v2.UpVector, v1.X + v2.X, v1.Y + v2.Y, v1.Z + v2.Z);
    	}
    	public override string ToString()
		{
			// Roll and UpVector are left out of the text.
			return "x:"+X+"y:"+Y+"z:"+Z+"\n";
		}
    	
	}
}
