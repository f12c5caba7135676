/*
 * Checks that scenes load, animate and draw. A scene file, plain or gzipped, is scripted as an
 * XmlMeshEffect that spans 0 to 1000 and drawn at chosen times, and the red quad's position is
 * checked by reading pixels. A scene loaded with Loader_xml is also written to a temporary file
 * with BinaryFormatter, drawn through a SceneBin effect and read back again. The loader's camera
 * fog values are checked too. Each test runs its body inside Engine.Run.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Talnetec.Glue.Mesh;
using Talnetec.Mesh.Loader;
using Xunit;

namespace Talnetec.Tests
{
	/// tests/data/scene.xml: a red quad in front of Camera01, moving from the left (timer 0) to the right (timer 1), its keys unevenly
	/// spaced; Camera02's target has the same keys; the material "plain" has no lightmap
	public class SceneTests
	{
		/// <summary>
		/// The red channel must be above 150 at x and exactly 0 at empty, both read on the middle
		/// row; x and empty are fractions of the screen width.
		/// </summary>
		static void AssertQuadAt(double x, double empty)
		{
			Assert.True(Engine.Pixel(x, 0.5)[0] > 150, "the quad is not at " + x);
			Assert.Equal(0, Engine.Pixel(empty, 0.5)[0]);
		}

		/// <summary>
		/// The filename and camera are pasted into the attribute values as they are, so neither may
		/// contain a quote. rootDirectory makes the scene file resolve under tests/data/.
		/// </summary>
		static void Script(string filename, string camera)
		{
			Engine.Script("<effects><effect type='XmlMeshEffect' name='scene' start='0' stop='1000'>" +
				"<parameter name='filename' type='System.String' value='" + filename + "'/>" +
				"<parameter name='rootDirectory' type='System.String' value='tests/data/'/>" +
				"<parameter name='camera' type='System.String' value='" + camera + "'/></effect></effects>");
		}

		[Theory]
		[InlineData("scene.xml")]
		[InlineData("scene.xml.gz")]
		public void AnXmlSceneMovesOverTheEffectsSpan(string filename)
		{
			Engine.Run(delegate {
				Script(filename, "Camera01");
				// Start and stop are in seconds, so drawing at 0.5 puts the timer near 0 (0.5 /
				// 1000 = 0.0005), and 999.5 puts it near 1 (0.9995). The quad is therefore at its
				// left and right keys.
				Engine.DrawAt(0.5);
				AssertQuadAt(0.32, 0.68);
				Engine.DrawAt(999.5);
				AssertQuadAt(0.68, 0.32);
			});
		}

		[Fact]
		public void ACameraLooksAtItsTargetAtTheTargetsKeyTimes()
		{
			Engine.Run(delegate {
				Script("scene.xml", "Camera02");
				// 250 seconds of a 1000-second span gives a timer of 0.25. At that point Camera02
				// must have the quad centred, with the left edge at 0.1 empty.
				Engine.DrawAt(250);
				AssertQuadAt(0.5, 0.1);
			});
		}

		static Scene LoadScene()
		{
			Loader_xml loader = new Loader_xml();
			loader.DataDir = "tests/data/";
			return loader.Load("scene.xml");
		}

		[Fact]
		public void ASceneSavedWithBinaryFormatterIsDrawnBySceneBin()
		{
			Engine.Run(delegate {
				Scene scene = LoadScene();
				// The file is never deleted. BinaryFormatter writes the whole Scene object graph
				// into it.
				string file = Path.GetTempFileName();
				using (FileStream stream = File.Create(file))
					new BinaryFormatter().Serialize(stream, scene);

				Engine.Script("<effects><effect type='SceneBin' name='bin' start='0' stop='1000'>" +
					"<parameter name='filename' type='System.String' value='" + file + "'/></effect></effects>");
				Engine.DrawAt(0.5);
				// The quad must be in the same place as with the XML scene at 0.5 seconds, so the
				// animation has to survive serialization.
				AssertQuadAt(0.32, 0.68);

				using (FileStream stream = File.OpenRead(file)) {
					// A second copy is deserialized to check material fields directly. The "plain"
					// material has no lightmap, so the null must stay null.
					Scene copy = (Scene)new BinaryFormatter().Deserialize(stream);
					Assert.Equal("red", copy.Materials["red"].Name);
					Assert.Null(copy.Materials["plain"].Lightmap);
				}
			});
		}

		[Fact]
		public void TheLoaderReadsTheCamerasFog()
		{
			Engine.Run(delegate {
				Camera camera = LoadScene().Cameras["Camera01"];
				Assert.True(camera.FogEnabled);
				// The colour has four float components. FogExponential 0 goes with the near and
				// far distances that follow.
				Assert.Equal(new float[] { 0, 0, 1, 1 }, camera.FogColor);
				Assert.Equal(0, camera.FogExponential);
				Assert.Equal(1.0, camera.FogNear);
				Assert.Equal(50.0, camera.FogFar);
			});
		}
	}
}
