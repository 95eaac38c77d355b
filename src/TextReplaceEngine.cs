/*
 * Builds one Regex from the option flags and applies it to text from a reader, either line by line
 * or, in multiline mode, to the whole input at once. The file overload expands each wildcard
 * pattern within its directory and decodes each file with OptEncoding after skipping a leading
 * preamble. It runs TextReplace on the text and sends the result to the given writer or writes it
 * back over the file.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Shell.NET.Core.Engines
{
	/// <summary>Replaces text in a stream or in the files that patterns name.</summary>
	public class TextReplaceEngine
	{
		public bool OptIgnoreCase, OptRegex, OptBackup, OptMultiline;
		public Encoding OptEncoding;
		public string Pattern, Replace;

		public void TextReplace(TextReader input, TextWriter output)
		{
			// Multiline mode uses Singleline so that a dot also matches newlines.
			RegexOptions options = (OptIgnoreCase ? RegexOptions.IgnoreCase : 0) | (OptMultiline ? RegexOptions.Singleline : 0);
			Regex regex = new Regex(OptRegex ? Pattern : Regex.Escape(Pattern), options);
			// Doubling each dollar keeps a literal replacement such as $1 from being read as a
			// group reference.
			string replace = OptRegex ? Replace : Replace.Replace("$", "$$");

			if ( OptMultiline ) {
				output.Write(regex.Replace(input.ReadToEnd(), replace));
				return;
			}
			// Matches cannot span lines here, and WriteLine ends every line with a newline,
			// including a last line that had none.
			for ( string line; (line = input.ReadLine()) != null; ) {
				output.WriteLine(regex.Replace(line, replace));
			}
		}

		public void DoTextReplace(string[] filePatterns)
		{
			DoTextReplace(null, null, filePatterns);
		}

		public void DoTextReplace(TextWriter output, TextWriter log, string[] filePatterns)
		{
			foreach ( string pattern in filePatterns ) {
				string dir = Path.GetDirectoryName(pattern);
				// Wildcards work only in the file-name part; a bare name such as *.txt has an
				// empty directory, which becomes the current one.
				foreach ( string file in Directory.GetFiles(dir == "" ? "." : dir, Path.GetFileName(pattern)) ) {
					log?.WriteLine(file);
					byte[] bytes = File.ReadAllBytes(file);
					int bom = bytes.AsSpan().StartsWith(OptEncoding.Preamble) ? OptEncoding.Preamble.Length : 0;
					StringWriter result = new StringWriter();
					TextReplace(new StringReader(OptEncoding.GetString(bytes, bom, bytes.Length - bom)), result);

					if ( output != null ) {
						output.Write(result);
						continue;
					}
					if ( OptBackup ) {
						// The backup is taken before the rewrite, so it holds the original bytes,
						// and it overwrites any earlier backup.
						File.Copy(file, file + ".bak", true);
					}
					// Any original preamble bytes are written back ahead of the re-encoded text.
					File.WriteAllBytes(file, [.. bytes[..bom], .. OptEncoding.GetBytes(result.ToString())]);
				}
			}
		}
	}
}
