using System;


using Talnetec.Glue.Logging;
using System.Collections.Generic;
using Tao.OpenGl;

namespace Talnetec.Glue.Math3d
{
	
	/// keyframer geeft interpolatie weer als functie van keyframes (Keyframeobject met float waarde 
	/// en float time) tijd. omdat elk vehicle een keyframer heeft, kunnen vehicles mbv keyframer dubbel zoveel 
	/// aantal keyframes tot zijn beschikking hebben (?). verder moeten keyframes gelinkt worden aan op te geven type (keys<<keyframe)
	/// 
	/// bron: http://www.gamedev.net/reference/programming/features/tcbspline/page3.asp
	/// 
	/// keyframer is een index van channels.
	/// 
	/// elke channel is een lijst van keyframes. 
	///  
 	[Serializable]
	public class Keyframer    {
	
	public enum ChannelType{
		Pos_x,
		Pos_y,
		Pos_z,
		Rotation_x,
		Rotation_y,
		Rotation_z,
		Rotation_w,
		Look_x,
		Look_y,
		Look_z,
		Scale_x,
		Scale_y,
		Scale_z,
		Roll
		
	}
	
	/// <summary>
	/// Has one channel per ChannelType, all created in the constructor, so the indexer always finds
	/// a channel.
	/// </summary>
	private Dictionary<ChannelType,Channel> anim;
	

	/// <summary>
	/// Returns the live channel, so edits to it change this keyframer.
	/// </summary>
	public Channel this[ChannelType channelType] {
		get { return anim[channelType] ; }
	}

	public Keyframer()
	{
		anim=new Dictionary<ChannelType,Channel>();
		foreach(ChannelType c in Enum.GetValues(typeof(ChannelType))) {
			anim[c]=new Channel();
		}
		
			
			// The quaternion components interpolate linearly. Every other channel keeps the
			// Channel default, CatmullRomSpline.
			anim[ChannelType.Rotation_x].Type=Channel.InterpolationType.Linear;
			anim[ChannelType.Rotation_y].Type=Channel.InterpolationType.Linear;
			anim[ChannelType.Rotation_z].Type=Channel.InterpolationType.Linear;
			anim[ChannelType.Rotation_w].Type=Channel.InterpolationType.Linear;	
	}
	
	
	
	public void AddRoll(double time, double v)
	{
		anim[ChannelType.Roll].SetKeyframe(new Channel.Keyframe(time,v));
	}
	
	public void AddScale(double time, Vertex v)
	{
		anim[ChannelType.Scale_x].SetKeyframe(new Channel.Keyframe(time,v.X));
		anim[ChannelType.Scale_y].SetKeyframe(new Channel.Keyframe(time,v.Y));
		anim[ChannelType.Scale_z].SetKeyframe(new Channel.Keyframe(time,v.Z));
	}
	
	/// <summary>
	/// Each component goes to its own channel, and a key at an existing time replaces the earlier
	/// one in each.
	/// </summary>
	public void AddRotation(double time, Quaternion q)
	{
		anim[ChannelType.Rotation_w].SetKeyframe(new Channel.Keyframe(time,q.W));
		anim[ChannelType.Rotation_x].SetKeyframe(new Channel.Keyframe(time,q.X));
		anim[ChannelType.Rotation_y].SetKeyframe(new Channel.Keyframe(time,q.Y));
		anim[ChannelType.Rotation_z].SetKeyframe(new Channel.Keyframe(time,q.Z));
	}
	
	public void AddPosition(double time, Vertex v)
	{
		anim[ChannelType.Pos_x].SetKeyframe(new Channel.Keyframe(time,v.X));
		anim[ChannelType.Pos_y].SetKeyframe(new Channel.Keyframe(time,v.Y));
		anim[ChannelType.Pos_z].SetKeyframe(new Channel.Keyframe(time,v.Z));
	}
	
	public void AddLookat(double time, Vertex v)
	{
		anim[ChannelType.Look_x].SetKeyframe(new Channel.Keyframe(time,v.X));
		anim[ChannelType.Look_y].SetKeyframe(new Channel.Keyframe(time,v.Y));
		anim[ChannelType.Look_z].SetKeyframe(new Channel.Keyframe(time,v.Z));
	}
	
	public string Method;
	
	/// <summary>
	/// Catmull-Rom segment from p2 (t=0) to p3 (t=1); p1 and p4 shape the tangents. Points 0,1,2,3
	/// at t=0.5 give 1.5.
	/// </summary>
	public static double CatmullRomSpline(double p1, double p2, double p3, double p4, double t)
	{
		return 0.5*(2*p2 + (-p1+p3)*t + (2*p1 - 5*p2 + 4*p3 - p4)*t*t + (-p1 + 3*p2- 3*p3 +p4)*t*t*t);
	}
	
	public void Draw() {}
	
	
};
}
