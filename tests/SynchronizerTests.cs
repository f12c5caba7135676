/*
 * Loads channel data from tests/data/synchronizer.xml and checks the sample values that
 * Synchronizer.SetTime produces at two times. It also checks that the expression i(1) reads sample
 * 1 while the engine runs.
 */
using Talnetec.Main;
using Xunit;

namespace Talnetec.Tests
{
	public class SynchronizerTests
	{
		[Fact]
		public void EachSampleFollowsItsChannelAtTheGivenTime()
		{
			Synchronizer synchronizer = new Synchronizer();
			synchronizer.Load(System.IO.Path.Combine(Engine.Root, "tests/data/synchronizer.xml"));

			synchronizer.SetTime(0.25);
			// Sample 1 is compared to 6 decimal places, while sample 2 must match exactly.
			Assert.Equal(2.5, (double)synchronizer.Samples[1], 6);
			Assert.Equal(3.0, (double)synchronizer.Samples[2]);

			synchronizer.SetTime(0.75);
			Assert.Equal(7.5, (double)synchronizer.Samples[1], 6);
			Assert.Equal(7.0, (double)synchronizer.Samples[2]);
		}

		[Fact]
		public void TheMusicHandsTheSamplesToExpressionsDuringARun()
		{
			// data/synchronizer.xml: sample 1 rises from 0 to 1 over the first 5 seconds
			Engine.Run(delegate {
				Engine.Script("<textures><texture name='sample-white'><filename>tests/data/white.png</filename></texture></textures>" +
					"<effects><effect type='Layer' name='fade' start='0' stop='5'><parameter name='texture' type='texture' value='sample-white'/>" +
					"<parameter name='alpha' type='function' value='i(1)'/></effect></effects>");
				Engine.DrawAt(2.5);
				// At 2.5 of the 5 seconds, sample 1 is 0.5. A white layer at alpha 0.5 then gives
				// a red value near 128, and the range allows for rounding.
				Assert.InRange(Engine.Pixel(0.5, 0.5)[0], 125, 135);
			});
		}
	}
}
