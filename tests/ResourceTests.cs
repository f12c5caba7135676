/*
 * Checks the named resource managers, texture caching by name and shader building from a file or a
 * string.
 */
using Talnetec.Glue;
using Xunit;

namespace Talnetec.Tests
{
	public class ResourceTests
	{
		[Fact]
		public void AManagerRefusesATakenKeyAndAnUnknownOne()
		{
			// A manager keeps one entry per key and type: a second Add under a taken key and a Get
			// of an unknown key both throw.
			Manager<ResourceTests>.Add("taken", this);
			Assert.Contains("is al geset", Assert.Throws<Talnetec.Exception>(() => Manager<ResourceTests>.Add("taken", this)).Message);
			Assert.Contains("bestaat helemaal niet", Assert.Throws<Talnetec.Exception>(() => Manager<ResourceTests>.Get("unknown")).Message);
		}

		[Fact]
		public void TheTextureManagerReturnsTheTextureLoadedUnderAName()
		{
			Engine.Run(delegate {
				Texture texture = TextureManager.LoadTexture("cached", "tests/data/red.png");
				// A second load under a taken name returns the first texture and ignores the new
				// file.
				Assert.Same(texture, TextureManager.LoadTexture("cached", "tests/data/blue32.png"));
				Assert.Same(texture, Manager<Texture>.Get("cached"));
			});
		}

		[Fact]
		public void AShaderKeepsItsLinesFromAFileOrAString()
		{
			string file = System.IO.Path.GetTempFileName();
			System.IO.File.WriteAllText(file, "#define POSITION ftransform()\nvoid main() { gl_Position = POSITION; }\n");
			Engine.Run(delegate {
				Shader shader = new Shader("lines");
				shader.SetVertex(file);
				shader.SetFragmentByString("#define RED vec4(1.0, 0.0, 0.0, 1.0)\nvoid main() { gl_FragColor = RED; }");
				// Passes when Build does not throw with #define lines taken from both sources.
				shader.Build();
			});
		}

		[Fact]
		public void AShaderReportsACompileError()
		{
			Engine.Run(delegate {
				Assert.Contains("compile error", Assert.Throws<Talnetec.Exception>(() => new Shader("broken").SetFragmentByString("void main() { gl_FragColor = ; }")).Message);
			});
		}
	}
}
