/*
 * Scripts Layer effects and checks when they draw, how their timer advances, and that a render
 * target can be drawn into and then shown by a later effect.
 */
using System;
using Talnetec.Glue;
using Talnetec.Main;
using Xunit;

namespace Talnetec.Tests
{
	public class TimelineTests
	{
		/// <summary>
		/// Engine.Pixel returns three bytes, so these colours are compared against it whole.
		/// </summary>
		static readonly byte[] Red = { 255, 0, 0 }, Black = { 0, 0, 0 };

		[Fact]
		public void AnEffectDrawsWithinItsSpanWithItsTimerGoingFrom0To1()
		{
			Engine.Run(delegate {
				Engine.Script("<textures><texture name='span-red'><filename>tests/data/red.png</filename></texture></textures>" +
					"<effects><effect type='Layer' name='span' start='2' stop='4'><parameter name='texture' type='texture' value='span-red'/>" +
					"<parameter name='alpha' type='function' value='1'/></effect></effects>");
				// The first effect in the core manager is the one just scripted.
				Effect span = Core.EffectManager.Effects[0];

				Engine.DrawAt(1.5);
				Assert.Equal(Black, Engine.Pixel(0.5, 0.5));
				Engine.DrawAt(3);
				Assert.Equal(Red, Engine.Pixel(0.5, 0.5));
				// At 3 seconds in a 2-to-4 span, the timer is (3 - 2) / (4 - 2) = 0.5. The upper
				// bound of 0.55 leaves room for drift.
				Assert.InRange(span.GetParameter<double>("timer"), 0.5, 0.55);
				Engine.DrawAt(4.5);
				Assert.Equal(Black, Engine.Pixel(0.5, 0.5));

				// Visable is false at the start time of 2 seconds and true at the stop time of 4
				// seconds.
				Assert.False(span.Visable(TimeSpan.FromSeconds(2)));
				Assert.True(span.Visable(TimeSpan.FromSeconds(4)));
			});
		}

		[Fact]
		public void AnEffectIsDrawnIntoItsRenderTargetWhichALaterEffectShows()
		{
			// the first effect draws a red square right of the centre into the target, not on the screen;
			// the second draws the target moved left, so that only the target's square can be red at the centre
			Engine.Run(delegate {
				Engine.Script("<textures><texture name='target-red'><filename>tests/data/red.png</filename></texture>" +
					"<texture name='target'><size width='64' height='64'/></texture></textures><effects>" +
					"<effect type='Layer' name='square' start='0' stop='10'><rendertarget texture='target'/><parameter name='texture' type='texture' value='target-red'/>" +
					"<parameter name='alpha' type='function' value='1'/><parameter name='x' type='function' value='0.5'/>" +
					"<parameter name='width' type='function' value='0.25'/><parameter name='height' type='function' value='0.25'/></effect>" +
					"<effect type='Layer' name='shown' start='0' stop='10'><parameter name='texture' type='texture' value='target'/>" +
					"<parameter name='alpha' type='function' value='1'/><parameter name='x' type='function' value='-0.5'/></effect></effects>");
				Engine.DrawAt(5);
				Assert.Equal(Red, Engine.Pixel(0.5, 0.5));
				// 0.75 is right of centre, where the square was drawn into the target. On screen
				// it must be black there, because the target is only shown moved left.
				Assert.Equal(Black, Engine.Pixel(0.75, 0.5));
				// 0.8 on the vertical lies outside the square's quarter height, so it stays black.
				Assert.Equal(Black, Engine.Pixel(0.5, 0.8));
			});
		}
	}
}
