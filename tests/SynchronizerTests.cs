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
			Assert.Equal(2.5, (double)synchronizer.Samples[1], 6);
			Assert.Equal(3.0, (double)synchronizer.Samples[2]);

			synchronizer.SetTime(0.75);
			Assert.Equal(7.5, (double)synchronizer.Samples[1], 6);
			Assert.Equal(7.0, (double)synchronizer.Samples[2]);
		}
	}
}
