/*
 * Checks Channel interpolation inside and outside its keys, its behaviour with one key or none,
 * and that Keyframer's Add methods fill its channels in a fixed order.
 */
using Talnetec.Glue;
using Talnetec.Glue.Math3d;
using Xunit;

namespace Talnetec.Tests
{
	public class KeyframeTests
	{
		/// <summary>
		/// Arguments alternate time and value: (0, 2, 10, 4) gives key 2 at time 0 and key 4 at
		/// time 10.
		/// </summary>
		static Channel Channel(Channel.InterpolationType type, params double[] timesAndValues)
		{
			Channel channel = new Channel();
			channel.Type = type;
			for (int i = 0; i < timesAndValues.Length; i += 2)
				channel.SetKeyframe(new Channel.Keyframe(timesAndValues[i], timesAndValues[i + 1]));
			return channel;
		}

		[Theory]
		// type, value at 5 (between the keys at 0 and 10), before the first key, after the last
		[InlineData(Talnetec.Glue.Channel.InterpolationType.Linear, 3, 2, 4)]
		[InlineData(Talnetec.Glue.Channel.InterpolationType.Sawtooth, 1, 0, 0)]
		[InlineData(Talnetec.Glue.Channel.InterpolationType.CatmullRomSpline, 3, 2, 4)]
		[InlineData(Talnetec.Glue.Channel.InterpolationType.Block, 2, 2, 4)]
		public void EachTypeInterpolatesBetweenItsKeysAndHoldsOutsideThem(Channel.InterpolationType type, double between, double before, double after)
		{
			// With keys 2 at 0 and 4 at 10, linear and Catmull-Rom give 3 at 5 and block holds 2.
			// Sawtooth gives 1 at 5 and 0 outside the keys; the other types hold the first and
			// last values outside.
			Channel channel = Channel(type, 0, 2, 10, 4);
			Assert.Equal(between, channel.GetInterpolatedKeyframe(5), 9);
			Assert.Equal(before, channel.GetInterpolatedKeyframe(-5), 9);
			Assert.Equal(after, channel.GetInterpolatedKeyframe(15), 9);
			// Normalized 0.5 lies halfway between the first and last key, so it reads time 5.
			Assert.Equal(between, channel.GetInterpolatedKeyframeNormalized(0.5), 9);
		}

		[Fact]
		public void OneKeyHoldsItsValueNoKeysGiveZeroAndBezierIsNotImplemented()
		{
			Assert.Equal(7, Channel(Talnetec.Glue.Channel.InterpolationType.Linear, 3, 7).GetInterpolatedKeyframe(100));
			// No keys give 0 from an interpolation but an exception from LastKeyframeTime.
			Assert.Equal(0, Channel(Talnetec.Glue.Channel.InterpolationType.Linear).GetInterpolatedKeyframe(1));
			Assert.Throws<Talnetec.Exception>(() => Channel(Talnetec.Glue.Channel.InterpolationType.Linear).LastKeyframeTime);
			Assert.Contains("not implemented", Assert.Throws<Talnetec.Exception>(() => Channel(Talnetec.Glue.Channel.InterpolationType.Bezier, 0, 1, 1, 2).GetInterpolatedKeyframe(0.5)).Message);
		}

		[Fact]
		public void KeyframersAddCallsFillTheirChannels()
		{
			Keyframer keyframer = new Keyframer();
			keyframer.AddPosition(1, new Vertex(1, 2, 3));
			keyframer.AddLookat(1, new Vertex(4, 5, 6));
			keyframer.AddScale(1, new Vertex(7, 8, 9));
			keyframer.AddRotation(1, new Quaternion(10, 11, 12, 13));
			keyframer.AddRoll(1, 14);

			Keyframer.ChannelType[] order = {
				Keyframer.ChannelType.Pos_x, Keyframer.ChannelType.Pos_y, Keyframer.ChannelType.Pos_z,
				Keyframer.ChannelType.Look_x, Keyframer.ChannelType.Look_y, Keyframer.ChannelType.Look_z,
				Keyframer.ChannelType.Scale_x, Keyframer.ChannelType.Scale_y, Keyframer.ChannelType.Scale_z,
				Keyframer.ChannelType.Rotation_x, Keyframer.ChannelType.Rotation_y, Keyframer.ChannelType.Rotation_z, Keyframer.ChannelType.Rotation_w,
				Keyframer.ChannelType.Roll };
			// Each Add call fills its channels in order, so the i-th channel holds i+1 at time 1,
			// from Pos_x at 1 up to Roll at 14.
			for (int i = 0; i < order.Length; i++)
				Assert.Equal(i + 1, keyframer[order[i]].GetInterpolatedKeyframe(1));
		}
	}
}
