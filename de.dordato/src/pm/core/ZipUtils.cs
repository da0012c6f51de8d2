/*
 * Writes files and directory trees into zip archives with SharpZipLib, extracts an archive into a
 * directory, lists entry names and loads one XML entry into an XmlDocument. The writers open and
 * overwrite the target file, set compression level 5, and hand each top-level item to the
 * recursive WriteElement2ZipEntry, which sets every entry name through a path prefix. The readers
 * pass entry names through GetNameFromZipEntry and then, for listing and lookup, through
 * PathSyntax, so names returned or compared use the platform's separator.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;

using ICSharpCode.SharpZipLib.Zip;

namespace de.dordato.pm.core
{
	public class ZipUtils
	{
		public ZipUtils()
		{
		}

		/// <summary>
		/// Same as the overload below with no exclusion pattern.
		/// </summary>
		private static void WriteElement2ZipEntry(FileSystemInfo fsiSource, ZipOutputStream zos, string sDir)
		{
			WriteElement2ZipEntry(fsiSource, zos, sDir, null);
		}

		/// <summary>
		/// A file becomes one entry named sDir plus its name. A directory becomes an entry ending
		/// in "/" and then recurses with that longer prefix. For example, sDir "docs/" and a folder
		/// "img" holding "a.png" give "docs/img/" and "docs/img/a.png".
		/// </summary>
		private static void WriteElement2ZipEntry(FileSystemInfo fsiSource, ZipOutputStream zos, string sDir, string sRegExp_Exclude)
		{
            if (sRegExp_Exclude != null)
            {
                // The pattern is tested against the bare name at every level, not the path, and it
                // is unanchored. A matching directory drops its whole subtree.
                if (Regex.IsMatch(fsiSource.Name, sRegExp_Exclude))
                {
                    //File-/DirectoryName matches the regular expression --> Absolutely ignore this file/subdirectory!
                    return;
                }
            }

			if (fsiSource is FileInfo)
			{
				FileStream fsSource = null;
				try
				{
					ZipEntry entry = new ZipEntry(sDir + fsiSource.Name);
					entry.DateTime = fsiSource.LastWriteTime;

					// The entry must be opened before writing, because the bytes written next to
					// zos belong to this entry.
					zos.PutNextEntry(entry);

					FileInfo fi = (FileInfo) fsiSource;

					fsSource = File.OpenRead(fi.FullName);

					byte[] buffer = new byte[16384];
					// Copies in 16 KB blocks and stops after the first read shorter than the
					// buffer. For a size that is an exact multiple of 16384, the final 0-byte read
					// ends the loop.
					while (true)
					{
						int read = fsSource.Read(buffer, 0, buffer.Length);
						zos.Write(buffer, 0, read);
						if (read < buffer.Length)
						{
							break;
						}
					}
				}
				finally
				{
					// Closes only the source file, even if the entry or the copy throws. The zip
					// stream stays with the caller.
					if (fsSource != null)
					{
						fsSource.Close();
					}
				}
			}
			else
			{
				ZipEntry entry = new ZipEntry(sDir + fsiSource.Name + "/");
				entry.DateTime = fsiSource.LastWriteTime;

				zos.PutNextEntry(entry);

				DirectoryInfo di = (DirectoryInfo) fsiSource;

				// Returns both files and subdirectories, so the recursion covers the whole tree.
				FileSystemInfo[] fsiDirContents = di.GetFileSystemInfos();

				foreach (FileSystemInfo fsi in fsiDirContents)
				{
					WriteElement2ZipEntry(fsi, zos, sDir + fsiSource.Name + "/", sRegExp_Exclude);
				}
			}
		}

        /// <summary>
        /// Each item is "source" or "source;targetDir". A directory source adds its contents under
        /// targetDir joined with its own name. For example, "C:\data\logs" with no target gives
        /// "logs/x.txt", while a target "backup" gives "backup\logs/x.txt" on Windows, because
        /// Path.Combine inserts the platform separator.
        /// </summary>
        public static void WriteData2ZipFile(string[] saSourceDataTargetDirs, string sZipFile)
        {
            ZipOutputStream fs = new ZipOutputStream(File.Create(sZipFile));
            fs.SetLevel(5);

            foreach (string sSourceDataTargetDir in saSourceDataTargetDirs)
            {
                string[] saSDTD = sSourceDataTargetDir.Split(';');

                string sSourceData = "";
                string sTargetDir = "";

                if (saSDTD.Length == 0)
                {
                    continue;
                }
                else if (saSDTD.Length == 1)
                {
                    sSourceData = saSDTD[0];
                }
                else if (saSDTD.Length == 2)
                {
                    sSourceData = saSDTD[0];
                    sTargetDir = saSDTD[1];
                }
                else
                {
                    // An item with two or more ';' separators is rejected.
                    throw new ArgumentException("Too many arguments in one or more items of the 'saSourceDataTargetDirs' argument!");
                }

                // A source that is neither an existing directory nor an existing file is skipped
                // without error.
                if (Directory.Exists(sSourceData))
                {
                    DirectoryInfo di = new DirectoryInfo(sSourceData);

                    sTargetDir = Path.Combine(sTargetDir, di.Name);

                    FileSystemInfo[] fsiDirContents = di.GetFileSystemInfos();

                    foreach (FileSystemInfo fsi in fsiDirContents)
                    {
                        WriteElement2ZipEntry(fsi, fs, sTargetDir + "/");
                    }
                }
                else if (File.Exists(sSourceData))
                {
                    FileInfo fi = new FileInfo(sSourceData);

                    // A "/" is appended only to a non-empty target, so a file with no target lands
                    // at the archive root.
                    sTargetDir = sTargetDir == "" ? sTargetDir : sTargetDir + "/";

                    WriteElement2ZipEntry(fi, fs, sTargetDir);
                }
            }

            fs.Close();
        }

		public static void WriteDir2ZipFile(string sDir, string sZipFile)
		{
			string[] dirs = { sDir };
			WriteDir2ZipFile(dirs, sZipFile);
		}

		/// <summary>
		/// Each existing directory's contents go under the directory's own last name, with no
		/// exclusion. Missing directories are skipped, and two directories with the same last name
		/// share one prefix.
		/// </summary>
		public static void WriteDir2ZipFile(string[] saDirs, string sZipFile)
		{
			ZipOutputStream fs = new ZipOutputStream(File.Create(sZipFile));
			fs.SetLevel(5);

            foreach (string sDir in saDirs)
            {
                if (Directory.Exists(sDir))
                {
                    DirectoryInfo di = new DirectoryInfo(sDir);
                    FileSystemInfo[] fsiDirContents = di.GetFileSystemInfos();

                    foreach (FileSystemInfo fsi in fsiDirContents)
                    {
                        WriteElement2ZipEntry(fsi, fs, di.Name + "/");
                    }
                }
            }

			fs.Close();
		}

		public static void WriteDir2ZipFile(string[] saDirs, string[] saZipDirNames, string sZipFile)
		{
			WriteDir2ZipFile(saDirs, saZipDirNames, sZipFile, null);
		}

        /// <summary>
        /// Receives the integer percent computed in the five-argument overload.
        /// </summary>
        public delegate void ReportProgressInPercent(int nPercent);

        public static void WriteDir2ZipFile(string[] saDirs, string[] saZipDirNames, string sZipFile, ReportProgressInPercent reportCallback)
        {
            WriteDir2ZipFile(saDirs, saZipDirNames, sZipFile, reportCallback, null);
        }

        /// <summary>
        /// saZipDirNames runs parallel to saDirs, and its item i names the archive folder for
        /// directory i, so it needs at least as many items.
        /// </summary>
        public static void WriteDir2ZipFile(string[] saDirs, string[] saZipDirNames, string sZipFile, ReportProgressInPercent reportCallback, string sRegExp_Exclude)
		{
			ZipOutputStream fs = new ZipOutputStream(File.Create(sZipFile));
			fs.SetLevel(5);

            for (int i = 0; i < saDirs.Length; i++)
            {
                string sDir = saDirs[i];
                if (Directory.Exists(sDir))
                {
                    DirectoryInfo di = new DirectoryInfo(sDir);
                    FileSystemInfo[] fsiDirContents = di.GetFileSystemInfos();

                    foreach (FileSystemInfo fsi in fsiDirContents)
                    {
                        WriteElement2ZipEntry(fsi, fs, saZipDirNames[i] + "/", sRegExp_Exclude);
                    }
                }

                if (reportCallback != null)
                {
                    // This is reported once per item, missing directories included, using integer
                    // division. With 3 directories it reports 33, 66, 100, and an empty saDirs
                    // reports nothing.
                    reportCallback((i+1) * 100 / saDirs.Length);
                }
            }

			fs.Close();
		}

		/// <summary>
		/// Extracts only file entries. Folders come from the file paths, and existing files are
		/// overwritten.
		/// </summary>
		public static void WriteZipFile2Dir(string sZipFile, string sDir)
		{
			ZipInputStream s = new ZipInputStream(File.OpenRead(sZipFile));

			DirectoryInfo di = new DirectoryInfo(sDir);

			string sBaseDir = di.FullName;
			// The trailing separator keeps the prefix check below from accepting a sibling such as
			// "C:\out2" when the target is "C:\out".
			if (!sBaseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				sBaseDir += Path.DirectorySeparatorChar;
			}
        
			ZipEntry entry;

			while ((entry = s.GetNextEntry()) != null)
			{
				if (!entry.IsDirectory)
				{
                    string sName = GetNameFromZipEntry(entry);

                    // A leading "/" would make Path.Combine treat the name as rooted and drop
                    // sDir.
                    if (sName.StartsWith("/"))
                    {
                        sName = sName.Substring(1);
                    }

					FileInfo fi = new FileInfo(Path.Combine(sDir, sName));
					// A resolved path outside the target, for example from "../x.txt", stops
					// extraction with an exception. Files already written stay on disk.
					if (!fi.FullName.StartsWith(sBaseDir, StringComparison.OrdinalIgnoreCase))
					{
						s.Close();
						throw new ApplicationException("de.dordato.pm.core.ZipUtils.WriteZipFile2Dir: Zip entry '" + sName + "' lies outside the target directory!");
					}
					fi.Directory.Create();
					FileStream fs = fi.Create();

					byte[] byBuf = new byte[16384];
					// ZipInputStream.Read returns only the current entry's data and 0 at its end,
					// which ends the loop.
					while (true)
					{
						int read = s.Read(byBuf, 0, byBuf.Length);
						fs.Write(byBuf, 0, read);
						if (read < 1) break;
					}

					fs.Close();
				}
			}

			s.Close();
		}

        /// <summary>
        /// Returns every entry name in archive order, including directory entries, normalized by
        /// PathSyntax. Any failure closes the streams and throws an ApplicationException without
        /// the original exception.
        /// </summary>
        public static string[] GetZipEntries(string sZipFile)
        {
            List<string> lstDatei = new List<string>();

            ZipInputStream s = null;
            FileStream fs = null;

            try
            {
                XmlDocument oXmlDoc = new XmlDocument();

                fs = File.OpenRead(sZipFile);
                s = new ZipInputStream(fs);

                if (s == null)
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }

                    return lstDatei.ToArray();
                }

                ZipEntry entry = s.GetNextEntry();

                while (entry != null)
                {
                    lstDatei.Add(PathSyntax(GetNameFromZipEntry(entry)));
                    entry = s.GetNextEntry();
                }

                s.Close();
            }
            catch
            {
                if (s != null)
                {
                    s.Close();
                }

                if (fs != null)
                {
                    fs.Close();
                }

                throw new ApplicationException("de.dordato.pm.core.ZipUtils.GetZipEntries: Error reading zip entries!");
            }

            return lstDatei.ToArray();
        }

        /// <summary>
        /// Splits the name into directory and file name and joins them again. On Windows this turns
        /// "a/b/c.xml" into "a\b\c.xml", a root "/c.xml" gives "c.xml" through the "\" check, and a
        /// directory entry "docs/" gives "docs".
        /// </summary>
        private static string PathSyntax(string sPathIn)
        {
            string sDir = Path.GetDirectoryName(sPathIn);
            string sFile = Path.GetFileName(sPathIn);

            if (sDir == "\\")
            {
                sDir = "";
            }

            return Path.Combine(sDir, sFile);
        }

        /// <summary>
        /// Each pair maps the character in the first column to the one in the second.
        /// </summary>
        private static char[][] UmlautLUT = { new char[] { '─', 'Ä' },
                                              new char[] { 'Í', 'Ö' },
                                              new char[] { '▄', 'Ü' },
                                              new char[] { 'õ', 'ä' },
                                              new char[] { '÷', 'ö' },
                                              new char[] { '³', 'ü' },
                                              new char[] { '▀', 'ß' } };

        /// <summary>
        /// Every character of a matching name is checked against all pairs, and every occurrence is
        /// replaced. Names of other versions are returned unchanged.
        /// </summary>
        private static string GetNameFromZipEntry(ZipEntry ze)
        {
            if (ze.Version == 20) //Name is encoded according to old mapping...
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder(ze.Name);
                for (int i = 0; i < sb.Length; i++)
                {
                    for (int j = 0; j < UmlautLUT.Length; j++)
                    {
                        if (sb[i] == UmlautLUT[j][0])
                        {
                            sb[i] = UmlautLUT[j][1];
                        }
                    }
                }
                return sb.ToString();
            }
            else
            {
                return ze.Name;
            }
        }

        /// <summary>
        /// Loads the first file entry whose normalized name equals sXmlFile exactly, case-sensitive
        /// and with PathSyntax separators, for example "conf\app.xml" on Windows. If no entry
        /// matches or the zip cannot be opened, it returns an empty XmlDocument.
        /// </summary>
        public static XmlDocument GetXmlDocumentFromZip(string sZipFile, string sXmlFile)
        {
            XmlDocument oXmlDoc = new XmlDocument();

            ZipInputStream s = null;
            FileStream fs = null;

            try
            {
                try
                {
                    fs = File.OpenRead(sZipFile);
                    s = new ZipInputStream(fs);
                }
                catch
                {
                    // Open failures are swallowed here, so s stays null and the empty document is
                    // returned below.
                    if (s != null)
                    {
                        s.Close();
                    }

                    if (fs != null)
                    {
                        fs.Close();
                    }
                }

                if (s == null)
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }

                    return oXmlDoc;
                }

                ZipEntry entry = s.GetNextEntry();

                while (entry != null)
                {
                    if (entry.IsFile)
                    {
                        string sName = PathSyntax(GetNameFromZipEntry(entry));

                        if (sName == sXmlFile)
                        {
                            MemoryStream ms = new MemoryStream();
                            byte[] byBuf = new byte[16384];

                            while (true)
                            {
                                int read = s.Read(byBuf, 0, byBuf.Length);
                                ms.Write(byBuf, 0, read);
                                if (read < 1) break;
                            }

                            // Rewinds the buffered entry so the reader parses it from the start.
                            ms.Position = 0;

                            XmlTextReader oTxtReader = new XmlTextReader(ms);
                            // With no resolver, DTDs and external entities the XML refers to are
                            // not loaded.
                            oTxtReader.XmlResolver = null;
                            oXmlDoc = new XmlDocument();
                            oXmlDoc.Load(oTxtReader);
                            
                            // Stops at the first match, so later entries with the same name are
                            // ignored.
                            break;
                        }
                    }

                    entry = s.GetNextEntry();
                }

                s.Close();
            }
            catch
            {
                if (s != null)
                {
                    s.Close();
                }

                if (fs != null)
                {
                    fs.Close();
                }

                // Read or parse errors surface only as this generic ApplicationException.
                throw new ApplicationException("de.dordato.pm.core.ZipUtils.GetXmlDocumentFromZip: Error creating XmlDocument!");
            }

            return oXmlDoc;
        }
	}
}
