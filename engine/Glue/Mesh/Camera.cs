/*
 * Sets up OpenGL's projection and modelview matrices for one moment of a keyframed target camera,
 * then turns fog on or off. Apply overwrites both matrices, so a caller that wants them back must
 * push them first, as Scene.Draw does.
 */
using System;
using Tao.OpenGl;
using Talnetec.Glue.Math3d;

namespace Talnetec.Glue.Mesh
{
	/// een target camera: positie, kijkpunt en roll volgen Path
	[Serializable]
	public sealed class Camera
	{
		public double ClipNear;
		public double ClipFar;
		public double Fov;
		public Vertex Position;
		public Keyframer Path=new Keyframer();

		public bool FogEnabled;
		public float[] FogColor=new float[]{0,0,0,1};
		public int FogExponential;
		public double FogNear;
		public double FogFar;

		/// <summary>
		/// Time is normalized so that 0 and 1 are the channel's first and last keys: with keys at 0
		/// and 10, 0.5 reads the value at 5.
		/// </summary>
		private double at(Keyframer.ChannelType c, double time)
		{
			return Path[c].GetInterpolatedKeyframeNormalized(time);
		}

		public void Apply(double time)
		{
			int[] viewport=new int[4];
			Gl.glGetIntegerv(Gl.GL_VIEWPORT,viewport);
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glLoadIdentity();
			Glu.gluPerspective(Fov,(double)viewport[2]/viewport[3],ClipNear,ClipFar);
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glLoadIdentity();
			// Loaded before gluLookAt, so the roll turns the finished view about the viewing axis;
			// the up vector is fixed at +y.
			Gl.glRotated(at(Keyframer.ChannelType.Roll,time),0,0,1);
			Glu.gluLookAt(at(Keyframer.ChannelType.Pos_x,time),at(Keyframer.ChannelType.Pos_y,time),at(Keyframer.ChannelType.Pos_z,time),
				at(Keyframer.ChannelType.Look_x,time),at(Keyframer.ChannelType.Look_y,time),at(Keyframer.ChannelType.Look_z,time),
				0,1,0);

			if(!FogEnabled)
			{
				Gl.glDisable(Gl.GL_FOG);
				return;
			}
			Gl.glEnable(Gl.GL_FOG);
			Gl.glFogfv(Gl.GL_FOG_COLOR,FogColor);
			// Nonzero picks exponential fog; the start and end distances only take effect in
			// linear mode.
			Gl.glFogi(Gl.GL_FOG_MODE,FogExponential!=0 ? Gl.GL_EXP : Gl.GL_LINEAR);
			Gl.glFogf(Gl.GL_FOG_START,(float)FogNear);
			Gl.glFogf(Gl.GL_FOG_END,(float)FogFar);
		}
	}
}
