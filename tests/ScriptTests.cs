/*
 * Checks Script.LoadXml and Engine.Script. One test writes a full script to a temporary file: a
 * module, textures, shaders, effects that use each parameter kind, a material, a render target,
 * and an include that points at a second temporary file. It then checks the global Manager<T>
 * registries and the script's own effect manager. A theory feeds fragments that hold an unknown
 * element or effect type and expects a Talnetec.Exception whose message contains the given text.
 */
using System;
using System.IO;
using Talnetec.Glue;
using Talnetec.Main;
using Xunit;

namespace Talnetec.Tests
{
	public class ScriptTests
	{
		/// <summary>
		/// Each call writes the xml to a new temporary file and returns its path; the file is never
		/// removed.
		/// </summary>
		static string Temporary(string xml)
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, xml);
			return file;
		}

		[Fact]
		public void EachSectionOfAScriptIsLoaded()
		{
			// This file holds a single Layer effect. It is loaded through the include section,
			// which comes after the main effects, so its effect must end up third.
			string included = Temporary("<script><effects><effect type='Layer' name='included' start='0' stop='1'/></effects></script>");
			// XML comments are placed inside the textures, a texture, the shaders and an effect,
			// so the loader has to skip comment nodes in each of those sections. The module path
			// is relative to the working directory.
			string file = Temporary("<script>" +
				"<module><filename>data/effects/Talnetec.Effects.dll</filename></module>" +
				"<textures><!-- comments --><texture name='script-file'><resize-filter/><!-- in a texture --><filename>tests/data/red.png</filename></texture>" +
				"<texture name='script-target'><size width='32' height='16'/></texture></textures>" +
				"<shaders><!-- and the shaders --><shader name='script-shader' vertex='data/pixelshaders/blur.vertex' fragment='data/pixelshaders/blur.fragment'/></shaders>" +
				"<effects><effect type='Kaleido' name='kaleido' start='1' stop='2.5'><!-- a comment -->" +
				"<parameter name='Rotation' type='function' value='t*2'/><parameter name='texture' type='texture' value='script-file'/>" +
				"<parameter name='Facetten' type='System.Int32' value='5'/><parameter name='timer' type='System.Double' value='0.25'/>" +
				"<material name='script-material' shader='script-shader'><parameter/></material><rendertarget texture='script-target'/></effect>" +
				"<effect type='Layer' name='layer' start='0' stop='1'><parameter name='type' type='System.String' value='add'/></effect></effects>" +
				"<include><filename>" + included + "</filename></include></script>");

			Engine.Run(delegate {
				Script script = new Script(); // with an effect manager of its own, which the module fills
				script.LoadXml(file);

				// red.png comes out as 4x4 once scaled, as the texture tests also show.
				// script-target takes its 32x16 size from its size element alone.
				Assert.Equal(new int[] { 4, 4, 32, 16 }, new int[] { Manager<Texture>.Get("script-file").Width, Manager<Texture>.Get("script-file").Height,
					Manager<Texture>.Get("script-target").Width, Manager<Texture>.Get("script-target").Height });
				Assert.True(Manager<Shader>.ContainsKey("script-shader"));

				// Effects are kept in the order the script lists them.
				Effect kaleido = script.effectManager.Effects[0];
				Assert.Equal(new string[] { "kaleido", "layer", "included" }, script.effectManager.Effects.ConvertAll(e => e.Name).ToArray());
				// The start and stop attributes are seconds: '2.5' becomes 2.5 seconds.
				Assert.Equal(TimeSpan.FromSeconds(1), kaleido.Start);
				Assert.Equal(TimeSpan.FromSeconds(2.5), kaleido.Stop);
				// A function parameter becomes a Parser that keeps its expression text in
				// Original.
				Assert.Equal("t*2", kaleido.GetParameter<Parser>("Rotation").Original);
				// A texture parameter is resolved by name to the very instance that
				// Manager<Texture> holds.
				Assert.Same(Manager<Texture>.Get("script-file"), kaleido.GetParameter<Texture>("texture"));
				Assert.Equal(5, kaleido.GetParameter<int>("Facetten"));
				Assert.Equal(0.25, kaleido.GetParameter<double>("timer"));
				Assert.Same(Manager<Material>.Get("script-material"), kaleido.Material);
				Assert.Same(Manager<Texture>.Get("script-target"), kaleido.RenderTarget);
				Assert.Equal("add", script.effectManager.Effects[1].GetParameter<string>("type"));
			});
		}

		/// <summary>
		/// Each message is matched as a substring, so the wording must match the thrown text
		/// exactly.
		/// </summary>
		[Theory]
		[InlineData("<sound/>", "unknown element : sound")]
		[InlineData("<effects><effect type='Nothing' name='n' start='0' stop='1'/></effects>", "unknown effect: Nothing")]
		[InlineData("<effects><effect type='Layer' name='n' start='0' stop='1'><colour/></effect></effects>", "(loadEffect) unknown element (outer) : colour")]
		[InlineData("<effects><effect type='Layer' name='n' start='0' stop='1'><parameter name='x' type='System.Char' value='c'/></effect></effects>", "(loadEffect) unknown parameter type")]
		[InlineData("<effects><effect type='Layer' name='n' start='0' stop='1'><material name='m' shader='s'><colour/></material></effect></effects>", "(loadMaterial) unknown element (outer) : colour")]
		[InlineData("<textures><texture name='script-colour'><colour/></texture></textures>", "(loadTexture) unknown element : colour")]
		[InlineData("<include><file/></include>", "(loadnclude) unknown element : file")]
		[InlineData("<module><file/></module>", "(loadmodule) unknown element : file")]
		public void AnUnknownElementOrEffectTypeThrows(string xml, string message)
		{
			Engine.Run(delegate {
				// Only Talnetec.Exception is accepted; any other exception type fails the test.
				Assert.Contains(message, Assert.Throws<Talnetec.Exception>(() => Engine.Script(xml)).Message);
			});
		}
	}
}
