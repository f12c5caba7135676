/*
 * Stores keyframes sorted by time and works out the value at any time. It finds the key at or
 * before that time, measures how far the time lies toward the next key, and blends the two by the
 * chosen interpolation type. Index lookups are clamped to the ends of the list, so times before
 * the first key or after the last key settle on the end values.
 */
using System;
using System.Collections.Generic;
using Talnetec.Glue.Math3d;

namespace Talnetec.Glue
{
	[System.Serializable]
	public sealed class Channel
	{
		public enum InterpolationType { Linear, Sawtooth, CatmullRomSpline, Bezier, Block }
		
		[System.Serializable]
		public class Keyframe
		{
			public Keyframe(double time, double v)
			{
				Value=v;
				Time=time;
			}
			public double Time;
			public double Value;
		}
		
		public InterpolationType Type;
		private SortedList<double,Keyframe> keyframes;
		
		public Channel()
		{
			keyframes=new SortedList<double,Keyframe>();
			Type=InterpolationType.CatmullRomSpline;
		}

		public double LastKeyframeTime
		{
			get
			{
				if(keyframes.Count==0)
					throw new Exception("asking last keyframe value in channel with no keyframes");
				
				// getKeyByIndex clamps this index down to the last entry, so the result is the
				// time of the last key.
				return getKeyByIndex(keyframes.Count).Time;
			}
		}
		
		/// <summary>
		/// Returns the index of the last key whose time is not past the given time, or -1 when the
		/// time comes before every key.
		/// </summary>
		private int GetFloorKeyIndex(double time)
		{
			int i=0;
			foreach( KeyValuePair<double,Keyframe> k in keyframes) {
				if(k.Value.Time>time)
					return i-1;
				i++;
			}
			
			return i-1;
		}
		
		private Keyframe getKeyByIndex(int i)
		{
			if(i>=keyframes.Count-1)
				i=keyframes.Count-1;
			if(i<0)
				i=0;
			return keyframes.Values[i];
		}
		
		public void SetKeyframe(Keyframe k)
		{
			// Indexing by time replaces any keyframe already stored at the same time.
			keyframes[k.Time]=k;
		}
		
		public double GetInterpolatedKeyframeNormalized(double offset)
		{
			return GetInterpolatedKeyframe(offset*LastKeyframeTime);
		}
		
		
		public double GetInterpolatedKeyframe(double time)
		{
			//if time exceeds last keyframe return last keyframe value
			if(keyframes.Count==0)
				return 0;
			if(keyframes.Count==1)
				return getKeyByIndex(0).Value;
				
			// Example: with keys at time 0 (value 10) and time 2 (value 20), time 0.5 gives ki1 =
			// 0 and delta = 0.25, and Linear yields 12.5. Past the last key both indices clamp to
			// it, so delta becomes 0.
			int ki1 = GetFloorKeyIndex(time);
			int ki2 = ki1 + 1;
			
			double delta;
			
			if(getKeyByIndex(ki2).Time==getKeyByIndex(ki1).Time)
					delta=0.0;	
			else
					delta = ( time-getKeyByIndex(ki1).Time)/(getKeyByIndex(ki2).Time-getKeyByIndex(ki1).Time);
			
			
			double frame=0;	
			
			switch(Type)
			{
				case Channel.InterpolationType.Block:
					frame=getKeyByIndex(ki1).Value;
				break;
				case Channel.InterpolationType.Sawtooth:
					frame=getKeyByIndex(ki1).Value*delta;
				break;
				case Channel.InterpolationType.Linear:
					frame=getKeyByIndex(ki1).Value*(1-delta)+getKeyByIndex(ki1+1).Value*(delta);
				break;
				case Channel.InterpolationType.CatmullRomSpline:
					
					// Neighbours that fall outside the list are clamped to the end keys, so the
					// first and last segments reuse the end values.
					frame=Keyframer.CatmullRomSpline(getKeyByIndex(ki1-1).Value,getKeyByIndex(ki1).Value,getKeyByIndex(ki1+1).Value,getKeyByIndex(ki1+2).Value,delta);
				break;
				default:
					throw new Exception("type "+Type+" not implemented");
			}
			
			return frame;
		
		}
		
	}
}
