/*
 * Sets up a command-line text replacement tool that passes a pattern, a replacement and optional
 * file patterns to a TextReplaceEngine. The constructor registers the options.
 * AdjustCmdLineOptions copies the parsed flags onto m_engine and splits the trailing arguments
 * into pattern, replacement and files. Main then relies on those stored settings to pick between
 * file and stdin processing. The process exit code is whatever Enter returns.
 */
using System;

using Shell.NET.Core.Engines;

namespace Shell.NET.TextReplace
{
	/// <summary>TextReplace Main Application</summary>
	public class App : LR.App.CmdLineApp
	{
		protected App()
		{
			// The short letters registered here are the keys AdjustCmdLineOptions later reads
			// through IsOptionSet and GetEncoding.
			AddCmdLineOption("create-bak",		'b', false,	false,	"false",	"-b",		"create backup file.");
			AddCmdLineOption("encoding",		'e', true,	false,	"utf-8",	"-e type",	"encoding type of the files.");
			AddCmdLineOption("ignore-case",		'i', false,	false,	"false",	"-i",		"ignore case of letters.");
			AddCmdLineOption("stdout",			'o', false, false,	"false",	"-o",		"write output to stdout.");
			AddCmdLineOption("regex",			'r', false,	false,	"false",	"-r",		"treat regex as a regular expression.");
			AddCmdLineOption("single",			's', false,	false,	"false",	"-s",		"treat input as one single line.");
			AddCmdLineOption("expand-entities",	'x', false,	false,	"false",	"-x",		"expand target entity references.");
		}

		[STAThread]
		static void Main(string[] args)
		{
			LR.App.CmdLineApp app = new Shell.NET.TextReplace.App();
			System.Environment.Exit(app.Enter(args));
		}

		protected override string[] UsageLines
		{
			get
			{
				string[] lines = {
					"usage: TextReplace [options] regex repl filepattern* ",
				};
				return lines;
			}
		}

		protected override string[] UsageLinesAfter
		{
			get
			{
				string[] lines = {
					"Notes:",
					"------",
					" * The encoding type can be any of the .NET supported encoding,",
					"   including default, ascii, utf-7, utf-8, and utf-16.",
				};
				return lines;
			}
		}

		protected override bool AdjustCmdLineOptions()
		{
			if ( ! base.AdjustCmdLineOptions() ) {
				return false;
			}

			m_engine.OptIgnoreCase	= IsOptionSet('i');
			m_engine.OptRegex		= IsOptionSet('r');
			m_engine.OptBackup		= IsOptionSet('b');
			m_engine.OptMultiline	= IsOptionSet('s');

			m_optStdOut				= IsOptionSet('o');
			// This flag must be read before the ExpandEntities calls below, because ExpandEntities
			// returns its input unchanged while it is false.
			m_optExpandEntities		= IsOptionSet('x');
			m_engine.OptEncoding	= GetEncoding('e');

			// At least a pattern and a replacement are required, and returning false here leaves
			// the engine without them.
			if ( m_opttail == null || m_opttail.Length < 2 ) {
				return false;
			}

			m_engine.Pattern = ExpandEntities(m_opttail[0]);
			m_engine.Replace = ExpandEntities(m_opttail[1]);

			// Only arguments after the first two are file patterns; a tail of four entries yields
			// m_files holding tail[2] and tail[3].
			if ( 2 < m_opttail.Length ) {
				m_files = new string[m_opttail.Length - 2];
				for ( int i=0; i < m_files.Length; ++i ) {
					m_files[i] = m_opttail[i+2];
				}
			}

			return true;
		}

		protected override int Main()
		{
			// With no file patterns the tool filters stdin to stdout, so -o only changes behaviour
			// when files are given.
			if ( m_files != null ) {
				if ( m_optStdOut ) {
					m_engine.DoTextReplace(StdOut, null, m_files);
				}
				else {
					m_engine.DoTextReplace(m_files);
				}
			}
			else {
				m_engine.TextReplace(StdIn, StdOut);
			}

			// The result is 0 whatever the engine did.
			return 0;
		}

		private string ExpandEntities(string src)
		{
			if ( !m_optExpandEntities ) {
				return src;
			}

			// Each placeholder is replaced literally, so "${lt}b${gt}" becomes "<b>".
			src = src.Replace("${lt}", "<");
			src = src.Replace("${gt}", ">");
			src = src.Replace("${qt}", "\"");
			src = src.Replace("${qs}", "'");
			src = src.Replace("${sp}", " ");

			return src;
		}

		//======================================================================
		//	フ　ィ　ー　ル　ド　変　数
		//======================================================================

		private bool		m_optStdOut;
		private bool		m_optExpandEntities;
		/// <summary>
		/// Stays null when only a pattern and a replacement were given, which makes Main use stdin.
		/// </summary>
		private string[]	m_files	= null;

		// メインエンジン。
		private Shell.NET.Core.Engines.TextReplaceEngine
							m_engine = new Shell.NET.Core.Engines.TextReplaceEngine();
	}
}
