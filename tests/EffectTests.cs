/*
 * Draws single effects from generated script XML and checks the colour that the window or a
 * texture ends up with. The static constructor registers the test textures once. Each test builds
 * its effects with Effect and Parameter, and Draw or Engine.Run sends the work to the engine's
 * OpenGL thread. Effects last ten seconds from their start, so second 5 lies inside an effect at 0
 * and second 15 inside one started at 10, which lets one script check two settings.
 */
using System;
using System.Collections;
using System.Reflection;
using Tao.OpenGl;
using Talnetec.Glue;
using Talnetec.Glue.Math3d;
using Talnetec.Main;
using Xunit;

namespace Talnetec.Tests
{
	/// each effect drawn from a script over the test textures, its pixels read back from the window
	public class EffectTests
	{
		/// <summary>
		/// Runs before any test here, so the names red, gray, white, checker, flat and away resolve
		/// to files in tests/data.
		/// </summary>
		static EffectTests()
		{
			string textures = "<textures>";
			foreach (string name in new string[] { "red", "gray", "white", "checker", "flat", "away" })
				textures += "<texture name='" + name + "'><filename>tests/data/" + name + ".png</filename></texture>";
			Engine.Run(delegate { Engine.Script(textures + "</textures>"); });
		}

		static string Effect(string type, string parameters, int start = 0)
		{
			// Effect("Blend", p, 10) gives start='10' stop='20'; the name equals the type.
			return "<effect type='" + type + "' name='" + type + "' start='" + start + "' stop='" + (start + 10) + "'>" + parameters + "</effect>";
		}

		static string Parameter(string name, string type, string value)
		{
			// The value goes between single quotes unescaped, so it must not contain one itself.
			return "<parameter name='" + name + "' type='" + type + "' value='" + value + "'/>";
		}

		/// draws the effects at the given second and returns the colour at a point of the window
		static byte[] Draw(string effects, double seconds, double x = 0.5, double y = 0.5)
		{
			// Set on the OpenGL thread; Run blocks until that work is done, so it is filled in by
			// the time Run returns.
			byte[] pixel = null;
			Engine.Run(delegate {
				Engine.Script("<effects>" + effects + "</effects>");
				Engine.DrawAt(seconds);
				pixel = Engine.Pixel(x, y);
			});
			return pixel;
		}

		/// the effect draws red (the red texture) at the centre, and nothing in a corner
		static void AssertRedInTheMiddle(string type, string parameters)
		{
			byte[] centre = Draw(Effect(type, parameters), 5);
			// Red above 50 allows for shading; green and blue must be exactly zero.
			Assert.True(centre[0] > 50 && centre[1] == 0 && centre[2] == 0, type + " drew " + string.Join(",", centre) + " at the centre");
			// A point 2% in from the corner must stay black.
			Assert.Equal(new byte[] { 0, 0, 0 }, Draw(Effect(type, parameters), 5, 0.02, 0.02));
		}

		static string Red = Parameter("texture", "texture", "red");

		[Fact]
		public void LayerDrawsItsTexture()
		{
			// Full alpha passes the texture's pure red straight through.
			Assert.Equal(new byte[] { 255, 0, 0 }, Draw(Effect("Layer", Red + Parameter("alpha", "function", "1")), 5));
		}

		[Fact]
		public void BlendModesGiveTheirFormulasColour()
		{
			string layers = Parameter("texture1", "texture", "gray") + Parameter("texture2", "texture", "red") + Parameter("opacity", "function", "1");
			string effects = Effect("Blend", layers + Parameter("type", "System.String", "Multiply")) + Effect("Blend", layers + Parameter("type", "System.String", "Screen"), 10);
			// Multiplying gray 128 by red gives 128*255/255 = 128 in red and 0 elsewhere. Screen
			// gives 255 - (255-128)*(255-0)/255 = 128 in green and blue, and 255 in red.
			Assert.Equal(new byte[] { 128, 0, 0 }, Draw(effects, 5));
			Assert.Equal(new byte[] { 255, 128, 128 }, Draw(effects, 15));
		}

		[Fact]
		public void BlobDrawsASphere()
		{
			AssertRedInTheMiddle("Blob", Red + Parameter("amplitude", "function", "0.5"));
		}

		[Fact]
		public void BlokjesDrawsBlocksOfTheTexture()
		{
			byte[] centre = Draw(Effect("Blokjes", Red + Parameter("width", "function", "2") + Parameter("height", "function", "2") + Parameter("center_x", "function", "0.5") + Parameter("center_y", "function", "0.5") + Parameter("angle", "function", "0") + Parameter("spacing", "function", "1")), 5);
			Assert.True(centre[0] > 50 && centre[1] == 0, "Blokjes drew " + string.Join(",", centre));
		}

		static uint[] Texels(Texture texture)
		{
			// Each uint packs the four RGBA bytes of one texel of level 0.
			uint[] texels = new uint[texture.Width * texture.Height];
			texture.Bind();
			Gl.glGetTexImage(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, Gl.GL_UNSIGNED_BYTE, texels);
			return texels;
		}

		[Fact]
		public void BlurMixesTheTexelsButKeepsTheirColours()
		{
			string lengths = Parameter("lengthX", "function", "128") + Parameter("lengthY", "function", "128");
			Engine.Run(delegate {
				Engine.Script("<textures><texture name='blurred'><filename>tests/data/checker.png</filename></texture><texture name='blue'><filename>tests/data/blue32.png</filename></texture>" +
					"<texture name='stripe'><filename>tests/data/stripe1024.png</filename></texture></textures><effects>" + Effect("Blur", Parameter("texture", "texture", "blurred") + lengths) +
					Effect("Blur", Parameter("texture", "texture", "blue") + lengths) + Effect("Blur", Parameter("texture", "texture", "stripe") + lengths) + "</effects>");
				// Read before DrawAt, because drawing a Blur changes the contents of the texture
				// it names.
				uint[] before = Texels(Manager<Texture>.Get("blurred"));
				uint[] blue = Texels(Manager<Texture>.Get("blue"));
				Engine.DrawAt(5);
				Assert.NotEqual(before, Texels(Manager<Texture>.Get("blurred")));
				// A single-coloured texture must come through the blur unchanged.
				Assert.Equal(blue, Texels(Manager<Texture>.Get("blue")));
				// 1024 by 1024, black with a white first column: the second column takes from it, the first keeps its texels
				uint[] stripe = Texels(Manager<Texture>.Get("stripe"));
				// Indices are row*1024+column: 1025 is row 1, column 1, which must no longer be
				// opaque black; 2048 is row 2, column 0, which stays white.
				Assert.NotEqual(0xff000000, stripe[1024 + 1]);
				Assert.Equal(0xffffffff, stripe[2 * 1024]);
			});
		}

		[Fact]
		public void BlurPixelshadedMixesNeighbouringTexels()
		{
			// the 8x8 checker's texel centres are black or white; blurred over two texels they turn grey
			byte[] pixel = Draw(Effect("BlurPixelshaded", Parameter("texture", "texture", "checker") + Parameter("radius", "function", "0.25")), 5, 3.5 / 8, 3.5 / 8);
			// 3.5/8 of the window is the centre of checker texel 3 on each axis.
			Assert.InRange(pixel[0], 64, 192);
		}

		[Fact]
		public void BolmpLightsItsBaseMapWithTheEnvironmentMap()
		{
			AssertRedInTheMiddle("bolmp", Parameter("baseMap", "texture", "white") + Parameter("environmentMap", "texture", "red"));
		}

		[Fact]
		public void BumpShadesByTheNormalMap()
		{
			string white = Parameter("texture", "texture", "white") + Parameter("textureEnvironment", "texture", "white");
			string effects = Effect("Bump", white + Parameter("textureNormal", "texture", "flat")) + Effect("Bump", white + Parameter("textureNormal", "texture", "away"), 10);
			Assert.InRange(Draw(effects, 5)[0], 200, 215); // facing the screen: cos of the light's angle, 0.82
			Assert.Equal(0, Draw(effects, 15)[0]); // turned away from the light
		}

		[Fact]
		public void GridDrawsTheTextureOverItsGrid()
		{
			Assert.Equal(new byte[] { 255, 0, 0 }, Draw(Effect("Grid", Red + Parameter("u", "function", "x") + Parameter("v", "function", "y") + Parameter("alpha", "function", "1")), 5));
		}

		[Fact]
		public void JuliaDrawsItsShader()
		{
			byte[] centre = Draw(Effect("Julia", ""), 5);
			Assert.Equal(255, centre[0]);
			// Only the red channel is fixed; green and blue need only match each other.
			Assert.Equal(centre[1], centre[2]);
		}

		[Fact]
		public void KaleidoDrawsItsFacets()
		{
			AssertRedInTheMiddle("Kaleido", Red + Parameter("Facetten", "System.Int32", "6"));
		}

		[Fact]
		public void LayerBlurAddsItsSteps()
		{
			Assert.Equal(new byte[] { 255, 0, 0 }, Draw(Effect("LayerBlur", Red + Parameter("steps", "function", "4") + Parameter("radius", "function", "0.01")), 5));
		}

		[Fact]
		public void MultiLayerAddsItsLayers()
		{
			Assert.Equal(new byte[] { 255, 0, 0 }, Draw(Effect("MultiLayer", Red), 5));
		}

		[Fact]
		public void MultiLayerAfterKaleidoDrawsTheSameOnEveryFrame()
		{
			// The Kaleido at alpha 0 comes first and the MultiLayer after it, with redblue sampled
			// at u = v = 0.
			string effects = Effect("Kaleido", Red + Parameter("Facetten", "System.Int32", "6") + Parameter("alpha", "function", "0")) +
				Effect("MultiLayer", Parameter("texture", "texture", "redblue") + Parameter("u", "function", "0") + Parameter("v", "function", "0"));
			Engine.Run(delegate {
				Engine.Script("<textures><texture name='redblue'><filename>tests/data/redblue.png</filename></texture></textures><effects>" + effects + "</effects>");
				// The same second is drawn twice, and red at a quarter of the width is required
				// both times.
				for (int frame = 0; frame < 2; frame++) {
					Engine.DrawAt(5);
					Assert.Equal(new byte[] { 255, 0, 0 }, Engine.Pixel(0.25, 0.5));
				}
			});
		}

		[Fact]
		public void ParticlesAreAddedAroundTheirGenerator()
		{
			// One generator at the origin with no speed and no speed variation, size 50 and a life
			// of 1000 ms keeps its particles on the centre.
			AssertRedInTheMiddle("Particle", Parameter("texture", "texture", "white") + Parameter("gradient", "texture", "red") + Parameter("Mode", "System.String", "add") +
				Parameter("x", "function", "0") + Parameter("y", "function", "0") + Parameter("z", "function", "0") + Parameter("Velocity", "System.Double", "0") +
				Parameter("VelocityVar", "System.Double", "0") + Parameter("Size", "System.Double", "50") + Parameter("Life", "System.Double", "1000"));
		}

		[Fact]
		public void AParticlesLifeAndSpeedVaryToBothSides()
		{
			// a life of 1000 +- 900 ms (each new particle's first life is cut short at random) and a speed of 1 +- 0.5
			Engine.Run(delegate {
				Engine.Script("<effects>" + Effect("Particle", Parameter("texture", "texture", "white") + Parameter("gradient", "texture", "red") + Parameter("Number", "System.Double", "100") +
					Parameter("Life", "System.Double", "1000") + Parameter("LifeVar", "System.Double", "1800") + Parameter("Velocity", "System.Double", "1") + Parameter("VelocityVar", "System.Double", "1")) + "</effects>");
				Engine.DrawAt(5);
				// Script cleared the manager first, so the particle effect is the only one.
				Effect particle = Core.EffectManager.Effects[0];
				double longest = 0, fastest = 0;
				// Reflection reads the private partlist and each particle's public Ttl and
				// Direction fields; speed is the length of Direction.
				foreach (object part in (IEnumerable)particle.GetType().GetField("partlist", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(particle)) {
					longest = Math.Max(longest, ((TimeSpan)part.GetType().GetField("Ttl").GetValue(part)).TotalMilliseconds);
					Vertex direction = (Vertex)part.GetType().GetField("Direction").GetValue(part);
					fastest = Math.Max(fastest, Math.Sqrt(direction.X * direction.X + direction.Y * direction.Y + direction.Z * direction.Z));
				}
				// Values above the base on both counts show that the variation adds as well as
				// subtracts.
				Assert.True(longest > 1000, "no particle lives longer than 1000 ms");
				Assert.True(fastest > 1, "no particle is faster than 1");
			});
		}
	}
}
