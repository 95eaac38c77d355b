/*
 * Parses leading dash-prefixed arguments against options that a subclass registers, then either
 * runs the subclass's Main or prints usage. Subclasses call AddCmdLineOption before Enter. Enter
 * sets each matched option's Value and Set, keeps the remaining arguments in m_opttail, and runs
 * AdjustCmdLineOptions as a final check. Any parse or check failure ends in Usage, which returns
 * exit code 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LR.App
{
	/// <summary>Base of a command-line application: options and usage.</summary>
	public abstract class CmdLineApp
	{
		/// <summary>A registered option.</summary>
		private record Option(string Name, char Letter, bool HasArg, bool Required, string Syntax, string Description)
		{
			/// <summary>
			/// Starts as the registered default and is replaced by the argument that follows the
			/// option.
			/// </summary>
			public string Value;
			public bool Set;
		}

		protected void AddCmdLineOption(string name, char letter, bool hasArg, bool required, string defaultValue, string syntax, string description)
		{
			m_options.Add(new Option(name, letter, hasArg, required, syntax, description) { Value = defaultValue });
		}

		public int Enter(string[] args)
		{
			int i = 0;
			// Parsing stops at the first argument without a leading dash, so options must come
			// before positional arguments; for example -e shift_jis a b f leaves a b f as the
			// tail.
			for ( ; i < args.Length && args[i].StartsWith("-"); ++i ) {
				Option opt = m_options.Find(o => args[i] == "-" + o.Letter || args[i] == "--" + o.Name);
				// An unknown option, a lone dash, or an option that needs a value but comes last
				// all lead to usage.
				if ( opt == null || opt.HasArg && i + 1 == args.Length ) {
					return Usage();
				}
				opt.Set = true;
				if ( opt.HasArg ) {
					// The value is taken as is, even if it starts with a dash.
					opt.Value = args[++i];
				}
			}
			m_opttail = args[i..];
			return AdjustCmdLineOptions() ? Main() : Usage();
		}

		private int Usage()
		{
			StdOut.WriteLine(string.Join("\n", UsageLines));
			m_options.ForEach(o => StdOut.WriteLine("  {0,-10} {1}", o.Syntax, o.Description));
			StdOut.WriteLine(string.Join("\n", UsageLinesAfter));
			return 1;
		}

		protected virtual bool AdjustCmdLineOptions()
		{
			// Subclasses can override this to add checks; returning false prints usage instead of
			// running Main.
			return ! m_options.Exists(o => o.Required && ! o.Set);
		}

		protected bool IsOptionSet(char letter)
		{
			return m_options.Find(o => o.Letter == letter).Set;
		}

		protected Encoding GetEncoding(char letter)
		{
			string name = m_options.Find(o => o.Letter == letter).Value;
			// Registering the code-page provider lets names such as shift_jis resolve.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			return name == "default" ? Encoding.Default : Encoding.GetEncoding(name);
		}

		protected abstract int Main();

		protected abstract string[] UsageLines { get; }

		protected abstract string[] UsageLinesAfter { get; }

		protected TextReader StdIn => Console.In;

		protected TextWriter StdOut => Console.Out;

		protected string[]		m_opttail;
		private List<Option>	m_options = new List<Option>();
	}
}
