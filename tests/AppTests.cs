/*
 * Runs the built TextReplace program as a child process and checks its exit code, its standard
 * output and the files it changes. Run feeds standard input and collects the output. Read turns
 * each file byte into one Latin1 character, so the comparisons see the raw bytes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace Shell.NET.TextReplace.Tests
{
	/// <summary>Runs the built TextReplace program as a user does.</summary>
	public class AppTests
	{
		private static (int, string) Run(string input, params string[] args)
		{
			ProcessStartInfo info = new("dotnet", [AppContext.BaseDirectory + "TextReplace.dll", .. args]) { RedirectStandardInput = true, RedirectStandardOutput = true };
			using Process process = Process.Start(info);
			process.StandardInput.Write(input);
			// Closing input signals end of input, so the program's reads can finish.
			process.StandardInput.Close();
			// Output is read in full before WaitForExit, so a full pipe cannot block the child.
			string output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			return (process.ExitCode, output);
		}

		private static string Read(string path) => Encoding.Latin1.GetString(File.ReadAllBytes(path));

		/// <summary>
		/// Each case is expected to be rejected: a lone positional argument, an unknown -z, and -e
		/// without its value.
		/// </summary>
		[Theory]
		[InlineData("onlyone")]
		[InlineData("-z", "a", "b")]
		[InlineData("-e")]
		public void BadCommandLinePrintsUsage(params string[] args)
		{
			(int code, string output) = Run("", args);
			Assert.Equal(1, code);
			// Expects a usage header, then seven option lines, then the Notes text.
			Assert.Matches("^usage: TextReplace .*\n(  -.*\n){7}Notes:", output);
		}

		/// <summary>
		/// Cases cover a literal pattern whose dollar stays literal, group swapping with -r,
		/// case-insensitive matching, -s matching across a newline without adding a final newline,
		/// and -x tokens expanded in pattern and replacement.
		/// </summary>
		[Theory]
		[InlineData("a.c abc\n", "$1 abc\n", "a.c", "$1")]
		[InlineData("a.c abc\n", ".a ba\n", "-r", "(a)(.)c", "$2$1")]
		[InlineData("Hello hello\n", "bye bye\n", "--ignore-case", "hello", "bye")]
		[InlineData("ab\ncd", "aXd", "-s", "-r", "b.c", "X")]
		[InlineData("a 'b\n", "<\"b\n", "-x", "a${sp}${qs}", "${lt}${qt}")]
		public void ReplacesStdInToStdOut(string input, string expected, params string[] args)
		{
			Assert.Equal((0, expected), Run(input, args));
		}

		[Fact]
		public void ReplacesFilesInPlaceWithBackup()
		{
			string dir = Directory.CreateTempSubdirectory().FullName;
			File.WriteAllText(dir + "/a.txt", "foo\n");
			File.WriteAllText(dir + "/b.dat", "foo\n");
			// Only a.txt matches the wildcard, the backup keeps the original text, and nothing is
			// printed.
			Assert.Equal((0, ""), Run("", "-b", "foo", "bar", dir + "/*.txt"));
			Assert.Equal("bar\n", Read(dir + "/a.txt"));
			Assert.Equal("foo\n", Read(dir + "/a.txt.bak"));
			Assert.Equal("foo\n", Read(dir + "/b.dat"));
		}

		[Fact]
		public void StdOutOptionLeavesFileUntouched()
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "foo\n");
			Assert.Equal((0, "bar\n"), Run("", "-o", "foo", "bar", file));
			Assert.Equal("foo\n", Read(file));
		}

		[Fact]
		public void EncodingOptionReadsAndWritesThatEncoding()
		{
			string file = Path.GetTempFileName();
			File.WriteAllBytes(file, [0x93, 0xFA, 0x96, 0x7B, 0x0A]);	// 日本 in shift_jis
			// Expects the first character's bytes to stay as they are and the second character to
			// be replaced, with no preamble added.
			Assert.Equal((0, ""), Run("", "-e", "shift_jis", "本", "語", file));
			Assert.Equal(new byte[] { 0x93, 0xFA, 0x8C, 0xEA, 0x0A }, File.ReadAllBytes(file));
		}
	}
}
