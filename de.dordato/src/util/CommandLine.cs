using System;
using System.Collections;

namespace de.dordato.util
{
	/// <summary>
	/// Command Line Classes
	/// 
	/// WIN32 standard:
	/// MyFile.exe C:\Data\MyFile.txt Order/dir /roamship
	/// args[0] = "C:\Data\MyFile.txt"
	/// args[1] = "Order"
	/// args[2] = "dir"
	/// args[3] = "/roamship"
	/// 
	/// UNIX & WIN32 standard:
	/// MyFile.exe C:\Data\MyFile.txt Order -dir --roamship
	/// args[0] = "C:\Data\MyFile.txt"
	/// args[1] = "Order"
	/// args[2] = "-dir"
	/// args[3] = "--roamship"
	/// 
	/// </summary>
	public class CommandLine
	{
		protected string			sProgramPath;
		protected string[]			args;
		protected bool				bCaseSensitive;
		protected ArrayList			alItems		= new ArrayList();
		protected Hashtable			htOptions	= new Hashtable();

		public CommandLine(string sProgramPath, string[] args, bool bCaseSensitive)
		{
			this.sProgramPath 	= sProgramPath;
			this.args 			= args;
			this.bCaseSensitive	= bCaseSensitive;
			this.parseArgs(this.args);
		}

		/// <summary>
		/// Returns the value of a given option or null when the option is not present
		/// </summary>
		public string GetOption(string sOptionKey)
		{
			return this.GetOption(sOptionKey, null);
		}

		/// <summary>
		/// Returns the value of a given option and the default value if the given option is not present
		/// </summary>
		public string GetOption(string sOptionKey, string sDefaultValue)
		{
			// Keys are stored upper-cased when case-insensitive, so lookups are upper-cased too. A
			// null key throws here.
			string s = (string) htOptions[bCaseSensitive ? sOptionKey : sOptionKey.ToUpper()];
			if (s == null)
			{
				return sDefaultValue;
			}
			else
			{
				return s;
			}
		}

		/// <summary>
		/// Get a list of the option keys in the current command line
		/// </summary>
		public string[] OptionKeys
		{
			get
			{
				string[] sa = new string[htOptions.Count];
				htOptions.Keys.CopyTo(sa, 0);
				return sa;
			}
		}

		/// <summary>
		/// Get a list of the items in the current command line, items maybe file paths
		/// </summary>
		public string[] Items
		{
			get
			{
				string[] sa = new string[alItems.Count];
				alItems.CopyTo(sa, 0);
				return sa;
			}
		}

		/// <summary>
		/// Parses an arg-list and sets up internal hashtables for options and items
		/// 
		/// WIN32 standard:
		/// MyFile.exe C:\Data\MyFile.txt Order/dir /roamship
		/// args[0] = "C:\Data\MyFile.txt"
		/// args[1] = "Order"
		/// args[2] = "dir"
		/// args[3] = "/roamship"
		/// 
		/// UNIX & WIN32 standard:
		/// MyFile.exe C:\Data\MyFile.txt Order -dir --roamship
		/// args[0] = "C:\Data\MyFile.txt"
		/// args[1] = "Order"
		/// args[2] = "-dir"
		/// args[3] = "--roamship"
		/// </summary>
		protected void parseArgs(string[] args)
		{
			for (int i = 0; i < args.Length; i ++)
			{
				string sArg = args[i];

				// Both '/' and '-' start an option, and only one leading character is stripped, so
				// "--dir" is stored as "-dir".
				if (sArg.StartsWith("/") || sArg.StartsWith("-"))
				{
					int nPos 	= sArg.IndexOf('=');
					string sK;
					string sV;
					// With no '=', or '=' right after the prefix, the whole rest becomes the key
					// with an empty value, so "/=x" gives key "=x".
					if (nPos < 1)
					{
						sK 	= sArg.Substring(1);
						sV 	= "";
					}
					else
					{
						sK 	= sArg.Substring(1, nPos-1);
						sV	= sArg.Substring(nPos+1);
					}
					// If an option repeats, the last occurrence wins.
					htOptions[bCaseSensitive ? sK : sK.ToUpper()] = sV;
				}
				else
				{
					// Anything not starting with '/' or '-' is kept in order as a positional item.
					alItems.Add(sArg);
				}
			}
		}
	}
}
