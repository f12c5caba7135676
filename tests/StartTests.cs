/*
 * Runs the built Talnetec.exe under mono as a separate process, from a fresh temporary folder, and
 * checks its exit code and combined output. It also checks that Configuration.Load rejects unknown
 * elements in a known section and in an unknown section.
 */
using System;
using System.Diagnostics;
using System.IO;
using Talnetec.Main;
using Xunit;

namespace Talnetec.Tests
{
	public class StartTests
	{
		/// runs Talnetec.exe in its own Mono process from a folder holding a copy of tests/data as data/
		static string Start(string arguments, out int exitCode)
		{
			// A new GUID-named folder per call keeps runs apart; these folders are not deleted.
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			string data = Path.Combine(Engine.Root, "tests/data");
			foreach (string file in Directory.GetFiles(data, "*", SearchOption.AllDirectories)) {
				// The Substring drops the data path plus its separator. For example,
				// tests/data/red.png is copied to folder/data/red.png.
				string target = Path.Combine(folder, "data", file.Substring(data.Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target);
			}
			Directory.CreateDirectory(Path.Combine(folder, "data/effects"));
			// The effects assembly is not under tests/data, so it is copied on its own.
			File.Copy(Path.Combine(Engine.Root, "data/effects/Talnetec.Effects.dll"), Path.Combine(folder, "data/effects/Talnetec.Effects.dll"));

			// The exe path is quoted so that spaces in Engine.Root survive; the arguments are
			// appended unquoted.
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Engine.Root, "bin/Talnetec.exe") + "\" " + arguments);
			info.WorkingDirectory = folder;
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			using (Process process = Process.Start(info)) {
				// Both streams are drained asynchronously before waiting. Otherwise a full pipe
				// buffer could block the child while this thread waits for it to exit.
				var output = process.StandardOutput.ReadToEndAsync();
				var errors = process.StandardError.ReadToEndAsync();
				// The process gets 60 seconds. It is killed before the assert so that a hung run
				// does not outlive the test.
				bool ended = process.WaitForExit(60000);
				if (!ended)
					process.Kill();
				Assert.True(ended, "Talnetec.exe did not end");
				exitCode = process.ExitCode;
				// Standard output comes first and standard error after it, so lines from the two
				// streams are not interleaved in time order.
				return output.Result + errors.Result;
			}
		}

		[Fact]
		public void TheDemoRunsToTheEndOfItsTrackWithTheConfigurationOfTheDataOption()
		{
			int exitCode;
			// The --data path is relative to the temporary working folder.
			string output = Start("--data data/alt/", out exitCode);
			Assert.Equal(0, exitCode);
			Assert.Contains("resizing to 96x64", output);
			Assert.Contains("Music stop", output);
		}

		[Fact]
		public void AnUnknownOptionStopsTheProgram()
		{
			int exitCode;
			string output = Start("-q", out exitCode);
			Assert.NotEqual(0, exitCode);
			Assert.Contains("unknown command line option :-q", output);
		}

		[Fact]
		public void AnUnknownConfigurationElementThrows()
		{
			// The trailing slash is needed because file paths are built below by appending names
			// to folder.
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + "/";
			Directory.CreateDirectory(folder);
			File.WriteAllText(folder + "video.xml", "<configuration><video><colour>red</colour></video></configuration>");
			File.WriteAllText(folder + "magic.xml", "<configuration><magic><spell>1</spell></magic></configuration>");
			Engine.Run(delegate {
				Configuration configuration = new Configuration();
				configuration.DataPath = folder;
				Assert.Contains("unknown element in video section : colour", Assert.Throws<Talnetec.Exception>(() => configuration.Load("video.xml")).Message);
				Assert.Contains("unknown magic element: spell", Assert.Throws<Talnetec.Exception>(() => configuration.Load("magic.xml")).Message);
			});
		}
	}
}
