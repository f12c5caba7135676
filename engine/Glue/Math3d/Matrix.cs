using System;

namespace Talnetec.Glue.Math3d
{
	/// 4x4 matrix, [rij, kolom]; een vertex is een rij-vector (translatie in rij 3)
	[Serializable]
	public sealed class Matrix
	{
		private double[,] m=new double[4,4];

		/// de eenheidsmatrix
		public Matrix()
		{
			for(int i=0;i<4;i++)
				m[i,i]=1;
		}

		public double this[int row, int column]
		{
			get { return m[row,column]; }
			set { m[row,column]=value; }
		}

		/// <summary>
		/// With row vectors, v*(a*b) equals (v*a)*b, so a is applied first. Every entry of r is
		/// overwritten, so its identity start does not matter.
		/// </summary>
		public static Matrix operator *(Matrix a, Matrix b)
		{
			Matrix r=new Matrix();
			for(int i=0;i<4;i++)
				for(int j=0;j<4;j++)
				{
					double s=0;
					for(int k=0;k<4;k++)
						s+=a[i,k]*b[k,j];
					r[i,j]=s;
				}
			return r;
		}

		/// <summary>
		/// Works in place and returns this, not a copy.
		/// </summary>
		public Matrix Transpose()
		{
			for(int i=0;i<4;i++)
				for(int j=i+1;j<4;j++)
				{
					double t=m[i,j];
					m[i,j]=m[j,i];
					m[j,i]=t;
				}
			return this;
		}

		/// 3ds max (z omhoog) naar OpenGL (y omhoog): (x,y,z) wordt (x,z,-y)
		public void Load3dsToOpenGL()
		{
			// Starts again from identity, so earlier contents are dropped.
			m=new Matrix().m;
			m[1,1]=0;
			m[2,2]=0;
			m[2,1]=1;
			m[1,2]=-1;
		}

		public override string ToString()
		{
			string s="";
			for(int i=0;i<4;i++)
				s+="("+m[i,0]+","+m[i,1]+","+m[i,2]+","+m[i,3]+")\n";
			return s;
		}
	}
}
