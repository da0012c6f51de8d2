/*
 * Static file-system helpers plus a string key-value store. The IO methods work directly on paths,
 * recurse through directory trees to delete, copy and compare them, and report text-file failures
 * as numeric codes instead of exceptions. NameValueList keeps its properties in a dictionary and
 * caches both its key array and its text form, clearing both on each change. Each public mutator
 * brackets its work in BeginInit and EndInit, so nested changes raise ValueChanged at most once,
 * and only when the text form differs from the one captured at the outermost BeginInit;
 * serialization stores only that text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using de.dordato.util.Win32;
using System.Runtime.InteropServices;
using System.Management;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.ComponentModel;

namespace de.dordato.util {

    public class IO {
        /// <summary>
        /// Deletes the files, and with Recursive whole subtrees, but keeps DelDir itself because
        /// bOnlyEmptyDir is passed as true; read-only, hidden and system files are left in place.
        /// </summary>
        public static void EmptyDir(string DelDir, bool Recursive) {
            DirectoryInfo diDelDir = new DirectoryInfo(DelDir);
            IO.DeleteDir(diDelDir, Recursive, false, false, false, true);
        }

        public static void DeleteDir(string DelDir, bool Recursive) {
            DirectoryInfo diDelDir = new DirectoryInfo(DelDir);
            IO.DeleteDir(diDelDir, Recursive, false, false, false, false);
        }

        public static void DeleteDir(DirectoryInfo DelDir, bool Recursive) {
            IO.DeleteDir(DelDir, Recursive, false, false, false, false);
        }

        public static void DeleteDir(string DelDir, bool Recursive, bool bDeleteReadOnly, bool bDeleteSystem, bool bDeleteHidden, bool bOnlyEmptyDir) {
            DirectoryInfo diDelDir = new DirectoryInfo(DelDir);
            IO.DeleteDir(diDelDir, Recursive, bDeleteReadOnly, bDeleteSystem, bDeleteHidden, bOnlyEmptyDir);
        }

        /// <summary>
        /// Works in three steps: files first, then subdirectories, then the directory itself. The
        /// recursive call always passes bOnlyEmptyDir as false, so subdirectories are removed
        /// entirely. Without bRecursive, subdirectories stay, and the final Directory.Delete then
        /// fails.
        /// </summary>
        public static void DeleteDir(DirectoryInfo diDelDir, bool bRecursive, bool bDeleteReadOnly, bool bDeleteSystem, bool bDeleteHidden, bool bOnlyEmptyDir) {
            // The mask keeps the upper attribute bits and puts back ReadOnly (1), Hidden (2) or
            // System (4) only when that kind is not to be deleted. Example with only
            // bDeleteReadOnly set: the mask is 0xfff6, so a ReadOnly|Archive file (0x21) becomes
            // 0x20 and is deleted, while a Hidden file (0x02) keeps its bit and is skipped.
            FileAttributes andMask = (FileAttributes)(0xfff0 | (bDeleteReadOnly ? 0 : 1) | (bDeleteHidden ? 0 : 2) | (bDeleteSystem ? 0 : 4));

            foreach (FileInfo fiFile in diDelDir.GetFiles()) {
                int num1 = (int)fiFile.Attributes;
                num1 &= (int)andMask;
                // The masked attributes are written back to every file, including files that are
                // then skipped, so a permitted flag is cleared on disk even when another flag
                // keeps the file.
                fiFile.Attributes = (FileAttributes)num1;
                // A file that still carries any of the three flags is kept, which leaves the
                // directory non-empty.
                if ((fiFile.Attributes & (FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System)) == 0) {
                    fiFile.Delete();
                }
            }

            foreach (DirectoryInfo diSubDir in diDelDir.GetDirectories()) {
                if (bRecursive) {
                    DeleteDir(diSubDir, bRecursive, bDeleteReadOnly, bDeleteSystem, bDeleteHidden, false);
                }
            }

            if (!bOnlyEmptyDir) {
                string DirToDelete = diDelDir.FullName;
                // if this directory is not empty an exception is thrown
                Directory.Delete(DirToDelete);
            }
        }

        public static void DeleteFileToRecycleBin(String sFilePath) {
            // The path is made absolute against the current directory before it is handed to the
            // shell.
            FileInfo oFile = new FileInfo(Path.GetFullPath(sFilePath));

            ShellApi.SHFILEOPSTRUCT FileOp = new ShellApi.SHFILEOPSTRUCT();

            // Send file to Recycle-Bin
            FileOp.wFunc = 3;
            // SHFileOperation expects a list of names ended by two null characters;
            // StringToHGlobalUni supplies one terminator and the appended null character the
            // second.
            FileOp.pFrom = Marshal.StringToHGlobalUni(oFile.FullName + "\0");
            FileOp.pTo = IntPtr.Zero;
            FileOp.fFlags = 1108;

            ShellApi.SHFileOperation(ref FileOp);

            // Only the shell's aborted flag is checked; an aborted operation becomes an
            // ApplicationException that carries the caller's original path.
            if (FileOp.fAnyOperationsAborted != 0) {
                throw new ApplicationException(string.Format("Error deleting file '{0}'.", sFilePath));
            }
        }

        /// <summary>
        /// Returns sAbsolutePath unchanged when sBasicPath is null or not an existing directory, or
        /// when the roots differ. Otherwise both paths are split on the separator and their shared
        /// leading parts are counted case-insensitively. One ".." is emitted per remaining base
        /// part, then the remaining file parts are appended. Example: base C:\a\b and C:\a\c\d.txt
        /// share two parts (C:, a), giving ..\c\d.txt.
        /// </summary>
        public static String GetRelativePath(String sAbsolutePath, String sBasicPath) {
            string sResultPath = "";
            sResultPath = sAbsolutePath;

            if ((sBasicPath == null) || (System.IO.Directory.Exists(sBasicPath) == false)) {
                return sAbsolutePath;
            } else {
                // Only the base is normalised with GetFullPath; sAbsolutePath is compared as
                // given.
                string sFullBaseDir = System.IO.Path.GetFullPath(sBasicPath);

                String sRelativePath = String.Empty;

                if (System.IO.Path.GetPathRoot(sResultPath).ToUpper() != System.IO.Path.GetPathRoot(sFullBaseDir).ToUpper()) {
                    sRelativePath = sAbsolutePath;
                } else {
                    String[] baseParts = sFullBaseDir.Trim(System.IO.Path.DirectorySeparatorChar).Split(System.IO.Path.DirectorySeparatorChar);
                    String[] fileParts = sResultPath.Trim(System.IO.Path.DirectorySeparatorChar).Split(System.IO.Path.DirectorySeparatorChar);

                    int same = 0;
                    for (int i = 0; i < Math.Min(baseParts.Length, fileParts.Length); i++) {
                        if (baseParts[i].ToLower().Equals(fileParts[i].ToLower()) == false) {
                            break;
                        }
                        same++;
                    }
                    if (same == 0) {
                        sRelativePath = sAbsolutePath;
                    }
                    for (int i = same; i < baseParts.Length; i++) {
                        if (i > same) {
                            sRelativePath += System.IO.Path.DirectorySeparatorChar;
                        }
                        sRelativePath += "..";
                    }
                    // When the path lies inside the base, no ".." is produced and the result
                    // starts with ".": base C:\a and C:\a\x.txt give .\x.txt.
                    if (sRelativePath.Length == 0) {
                        sRelativePath = ".";
                    }
                    for (int i = same; i < fileParts.Length; i++) {
                        sRelativePath += System.IO.Path.DirectorySeparatorChar;
                        sRelativePath += fileParts[i];
                    }
                }
                return sRelativePath;
            }
        }

        /// <summary>
        /// Copies the contents of sSourceDir into sDestinationDir itself, so the copy takes the
        /// destination's name, and recreates each subdirectory under its own name. Existing files
        /// are overwritten, and a missing source makes the call return without doing anything.
        /// </summary>
        public static void CopyDirectoryNewName(String sSourceDir, String sDestinationDir) {
            string[] fileList;
            DirectoryInfo dirToCopy = new DirectoryInfo(sSourceDir);
            if (dirToCopy.Exists == false) {
                return;
            }

            // A trailing separator is ensured so that entry names can be appended by plain
            // concatenation.
            if (sDestinationDir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) == false) {
                sDestinationDir = sDestinationDir + System.IO.Path.DirectorySeparatorChar;
            }
            if (!System.IO.Directory.Exists(sDestinationDir)) {
                System.IO.Directory.CreateDirectory(sDestinationDir);
            }
            fileList = Directory.GetFileSystemEntries(sSourceDir);
            foreach (string file in fileList) {
                if (System.IO.Directory.Exists(file)) {
                    CopyDirectoryNewName(file, sDestinationDir + System.IO.Path.GetFileName(file));
                } else {
                    System.IO.File.Copy(file, sDestinationDir + System.IO.Path.GetFileName(file), true);
                }
            }
        }

        /// <summary>
        /// Unlike CopyDirectoryNewName, this creates a folder named after the source inside
        /// sDestinationDir, so copying C:\src\docs to D:\backup yields D:\backup\docs with the full
        /// tree. Each subdirectory recurses with the new folder as its destination and so nests
        /// under its own name. Existing files are overwritten.
        /// </summary>
        public static void CopyDirectory(String sSourceDir, String sDestinationDir) {
            string[] fileList;
            DirectoryInfo dirToCopy = new DirectoryInfo(sSourceDir);
            if (dirToCopy.Exists == false) {
                return;
            }

            sDestinationDir = System.IO.Path.Combine(sDestinationDir, dirToCopy.Name) + System.IO.Path.DirectorySeparatorChar;
            if (!System.IO.Directory.Exists(sDestinationDir)) {
                System.IO.Directory.CreateDirectory(sDestinationDir);
            }
            fileList = Directory.GetFileSystemEntries(sSourceDir);
            foreach (string file in fileList) {
                //Falls Unterverzeichnis -> diese Funktion rekursiv austehen
                if (System.IO.Directory.Exists(file)) {
                    CopyDirectory(file, sDestinationDir);
                } else {  //Datei kopieren
                    System.IO.File.Copy(file, sDestinationDir + System.IO.Path.GetFileName(file), true);
                }
            }
        }

        /// <summary>
        /// Two trees count as equal when, level by level, they list the same number of entries,
        /// with identical names at the same positions, matching kinds, and files of equal length;
        /// file contents are not read. Names compare case-sensitively, and entries are matched by
        /// index, so both listings must come back in the same order. A missing path gives false.
        /// </summary>
        public static bool DirectoriesEqual(String sPathA, String sPathB) {
            DirectoryInfo diPathA = new DirectoryInfo(sPathA);
            if (diPathA.Exists == false) {
                return false;
            }
            DirectoryInfo diPathB = new DirectoryInfo(sPathB);
            if (diPathB.Exists == false) {
                return false;
            }
            FileSystemInfo[] aFilesA = diPathA.GetFileSystemInfos();
            FileSystemInfo[] aFilesB = diPathB.GetFileSystemInfos();
            if (aFilesA.Length != aFilesB.Length) {
                return false;
            }
            for (int i = 0; i < aFilesA.Length; i++) {
                FileSystemInfo fsiFileA = aFilesA[i];
                FileSystemInfo fsiFileB = aFilesB[i];
                if (fsiFileA.Name != fsiFileB.Name) {
                    return false;
                }
                if ((fsiFileA is FileInfo) && (fsiFileB is FileInfo)) {
                    FileInfo fiFileA = fsiFileA as FileInfo;
                    FileInfo fiFileB = fsiFileB as FileInfo;
                    if (fiFileA.Length != fiFileB.Length) {
                        return false;
                    }
                } else if ((fsiFileA is DirectoryInfo) && (fsiFileB is DirectoryInfo)) {
                    if (DirectoriesEqual(fsiFileA.FullName, fsiFileB.FullName) == false) {
                        return false;
                    }
                } else {
                    // One is FileInfo, and one is DirectoryInfo!
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds a character class that excludes every character from GetInvalidPathChars, each
        /// escaped with Regex.Escape, and requires at least one character, so an empty string is
        /// reported as invalid; a null argument makes IsMatch throw.
        /// </summary>
        public static bool ValidatePath(String sPath) {
            bool bRet = false;

            string invalidChars = String.Join("", Array.ConvertAll(System.IO.Path.GetInvalidPathChars(),
              delegate(char x) {
                  return Regex.Escape(x.ToString());
              }));
            Regex regEx = new Regex("^[^" + invalidChars + "]+$", RegexOptions.Compiled);

            bRet = regEx.IsMatch(sPath);

            return bRet;
        }

        /// <summary>
        /// Same check as ValidatePath, but against GetInvalidFileNameChars, which on Windows also
        /// contains the directory separators.
        /// </summary>
        public static bool ValidateFilename(String sFilename) {
            bool bRet = false;

            string invalidChars = String.Join("", Array.ConvertAll(System.IO.Path.GetInvalidFileNameChars(),
              delegate(char x) {
                  return Regex.Escape(x.ToString());
              }));
            Regex regEx = new Regex("^[^" + invalidChars + "]+$", RegexOptions.Compiled);

            bRet = regEx.IsMatch(sFilename);

            return bRet;
        }

        public static bool IsPathRooted(String sPath) {
            return System.IO.Path.IsPathRooted(sPath);
        }

        /// <summary>
        /// Returns 0 on success, 1 when the file does not exist, 2 on an IOException while reading
        /// and 99 on any other exception. alLines is cleared first and then filled line by line, so
        /// after code 2 or 99 it holds the lines read before the failure. Text is decoded with
        /// Encoding.Default.
        /// </summary>
        public static int ReadTextFile(String sFilename, ref List<String> alLines) {
            int retval = 0;
            alLines.Clear();

            FileInfo fi = new FileInfo(sFilename);
            StreamReader sr = null;

            if (fi.Exists) {
                try {
                    sr = new StreamReader(fi.FullName, Encoding.Default);
                    while (true) {
                        string b = sr.ReadLine();
                        if (b == null) {
                            break;
                        }
                        alLines.Add(b);
                    }
                }
                catch (IOException) {
                    retval = 2;
                }
                catch {
                    retval = 99;
                }
                finally {
                    if (sr != null) {
                        sr.Close();
                    }
                }
            } else {
                return 1;
            }
            return retval;
        }

        /// <summary>
        /// Writes the lines to a sibling temp file (C:\data\list.txt uses C:\data\list.tmp) and
        /// only afterwards swaps it in, so a failed write leaves the old file untouched. Returns 0
        /// on success, 1 when alLines is null, 2 or 3 when a leftover temp file could not be
        /// removed, and 99 when writing threw.
        /// </summary>
        public static int WriteTextFile(String sFilename, List<String> alLines) {
            int retval = 0;
            FileInfo fi = new FileInfo(sFilename);
            // The target's directory is created before any argument check, so it exists even when
            // the call returns 1.
            if (fi.Directory.Exists == false) {
                fi.Directory.Create();
            }
            if ((fi != null) && (alLines != null)) {
                String fitmp = Path.ChangeExtension(fi.FullName, ".tmp");
                FileInfo fitmpinfo = new FileInfo(fitmp);

                StreamWriter sw = null;

                // A stale temp file is removed first. If it still exists afterwards the code is 2,
                // if deleting throws it is 3, and in both cases nothing is written.
                if (fitmpinfo.Exists) {
                    try {
                        fitmpinfo.Delete();
                        fitmpinfo.Refresh();
                        if (fitmpinfo.Exists) {
                            retval = 2;
                        }
                    }
                    catch {
                        retval = 3;
                    }
                }
                if (retval == 0) {
                    try {
                        sw = new StreamWriter(fitmpinfo.FullName, false, Encoding.Default);
                        foreach (String s in alLines) {
                            sw.WriteLine(s);
                        }
                    }
                    catch {
                        retval = 99;
                    }
                    finally {
                        if (sw != null) {
                            sw.Close();
                        }
                        // Refresh is needed because FileInfo caches Exists and Length from its
                        // first query.
                        fitmpinfo.Refresh();

                        if (fitmpinfo.Exists && retval == 0) {
                            // The swap runs only for a non-empty temp file; an empty alLines
                            // writes nothing, so the target keeps its old content while 0 is still
                            // returned.
                            if (fitmpinfo.Length > 0) {
                                fi.Refresh();
                                // The current file is first renamed to backupfile.tmp in the same
                                // directory, and the temp file then takes the target name. The
                                // backup is deleted only once the target exists again. Exceptions
                                // from these moves are not caught here and reach the caller.
                                String fibak = Path.Combine(fi.DirectoryName, "backupfile.tmp");
                                if (fi.Exists) {
                                    fi.MoveTo(fibak);
                                }
                                if (File.Exists(sFilename) == false) {
                                    fitmpinfo.MoveTo(sFilename);
                                }
                                if (File.Exists(sFilename)) {
                                    if (File.Exists(fibak)) {
                                        File.Delete(fibak);
                                    }
                                }
                            }
                        }
                    }
                }
            } else {
                retval = 1;
            }
            return retval;
        }
    }

    /// <summary>
    /// Key lookups use the dictionary's default case-sensitive comparison, and every key or value
    /// order follows the dictionary's enumeration order.
    /// </summary>
    [Serializable]
    public class NameValueList : System.Runtime.Serialization.ISerializable, System.Runtime.Serialization.IDeserializationCallback, System.ComponentModel.ISupportInitialize {

        public event System.EventHandler ValueChanged;
        /// <summary>
        /// Raising is suppressed while any BeginInit is open; the event is passed to
        /// WinFormUtils.FireEventSynchronized.
        /// </summary>
        protected virtual void OnValueChanged(System.EventArgs e) {
            if (this.nInitUpDownCnt == 0) {
                de.dordato.winforms.WinFormUtils.FireEventSynchronized(ValueChanged, this, e);
            }
        }

        /// <summary>
        /// Only the outermost BeginInit captures the text form, so PutProperty, which calls the
        /// indexer and so begins and ends again, still compares against the value from before
        /// PutProperty started.
        /// </summary>
        void ISupportInitialize.BeginInit() {
            if (this.nInitUpDownCnt == 0) {
                sOldValue = this.ToString();
            }
            this.nInitUpDownCnt++;
        }
        /// <summary>
        /// Fires ValueChanged when the counter returns to zero and the text differs; the comparison
        /// is on text, so a change that rebuilds the same text raises nothing.
        /// </summary>
        void ISupportInitialize.EndInit() {
            this.nInitUpDownCnt--;
            if (this.nInitUpDownCnt == 0) {
                if (this.ToString() != sOldValue) {
                    OnValueChanged(EventArgs.Empty);
                }
            }
        }

        private int nInitUpDownCnt = 0;
        private string sOldValue = null;

        public NameValueList() {
        }

        /// <summary>
        /// Chains to the copying constructor with the parsed list, then stores sProperties, so
        /// ToString returns the caller's exact text until the first change.
        /// </summary>
        public NameValueList(string sProperties)
            : this(Parsing.getPropertiesFromString(sProperties, ';')) {
            this.sProperties = sProperties;
        }

        public NameValueList(string sProperties, char chSeparator)
            : this(Parsing.getPropertiesFromString(sProperties, chSeparator)) {
            this.sProperties = sProperties;
        }

        public NameValueList(NameValueList properties) {
            foreach (string sKey in properties.AllKeys) {
                string sValue = properties[sKey];
                this[sKey] = sValue;
            }
        }

        /// <summary>
        /// Each inner array gives the name at index 0 and the value at index 1; a later duplicate
        /// name overwrites an earlier one.
        /// </summary>
        public NameValueList(string[][] saaNameValuePairs) {
            foreach (string[] saNameValuePair in saaNameValuePairs) {
                string sValue = saNameValuePair[1];
                this[saNameValuePair[0]] = sValue;
            }
        }

        public NameValueList(NameValuePair[] saNameValuePairs) {
            foreach (NameValuePair pNameValuePair in saNameValuePairs) {
                this[pNameValuePair.sName] = pNameValuePair.sValue;
            }
        }

        public NameValueList(System.Xml.XmlAttributeCollection xmlAttributes) {
            FromXmlAttributes(xmlAttributes);
        }

        // Methods

        public void FromString(string sProperties) {
            ((ISupportInitialize)this).BeginInit();
            // The indexer setter clears this again for every parsed key, so the stored text
            // survives only when the input yields no keys; otherwise ToString rebuilds it. Input
            // here is always split on ';'.
            this.sProperties = sProperties;
            htNameValues.Clear();
            NameValueList netList = Parsing.getPropertiesFromString(sProperties, ';');
            foreach (string sKey in netList.AllKeys) {
                string sValue = netList[sKey];
                this[sKey] = sValue;
            }
            ((ISupportInitialize)this).EndInit();
        }

        public void FromXmlAttributes(System.Xml.XmlAttributeCollection xmlAttributes) {
            ((ISupportInitialize)this).BeginInit();
            foreach (System.Xml.XmlAttribute xmla in xmlAttributes) {
                this[xmla.Name] = xmla.Value;
            }
            ((ISupportInitialize)this).EndInit();
        }

        /// <summary>
        /// Builds the text lazily, one name=quoted value; entry per key in AllKeys order, and
        /// caches it until the next change.
        /// </summary>
        public override string ToString() {
            if (sProperties == null) {
                sProperties = "";
                foreach (string sKey in this.AllKeys) {
                    sProperties += sKey + "=" +
                        Parsing.getQuotedString(this[sKey]) + ";";
                }
            }
            return sProperties;
        }

        /// <summary>
        /// Copies the dictionary entries directly, without events and without the cached text;
        /// ValueChanged subscribers are not carried over.
        /// </summary>
        public object Clone() {
            NameValueList nvlCopyInstance = new NameValueList();
            foreach (string sKey in htNameValues.Keys) {
                nvlCopyInstance.htNameValues[sKey] = htNameValues[sKey];
            }
            return nvlCopyInstance;
        }

        public void Clear() {
            ((ISupportInitialize)this).BeginInit();
            htNameValues.Clear();
            allKeys = null;
            sProperties = null;
            ((ISupportInitialize)this).EndInit();
        }

        // Properties

        public string[] AllKeys {
            // The array is built on first use after a change, and the same instance is returned
            // until the next change clears it.
            get {
                if (allKeys == null) {
                    allKeys = new string[htNameValues.Count];
                    htNameValues.Keys.CopyTo(allKeys, 0);
                }
                return allKeys;
            }
        }

        /// <summary>
        /// Removing an absent name leaves the text unchanged, so no event fires.
        /// </summary>
        public void Remove(string name) {
            ((ISupportInitialize)this).BeginInit();
            htNameValues.Remove(name);
            allKeys = null;
            sProperties = null;
            ((ISupportInitialize)this).EndInit();
        }

        public int Count {
            get {
                return htNameValues.Count;
            }
        }

        /// <summary>
        /// Walks the values in enumeration order, so each call is linear in Count; an index outside
        /// 0..Count-1 yields null.
        /// </summary>
        public string this[int i] {
            get {
                int d = 0;
                foreach (string sValue in htNameValues.Values) {
                    if (d == i)
                        return sValue;
                    d++;
                }
                return null;
            }
        }

        /// <summary>
        /// get or set a property value by it's name
        /// </summary>
        /// <returns>the property's value or null if it isn't defined</returns>
        public string this[string sName] {
            [System.Diagnostics.DebuggerStepThrough]
            get {
                string v;
                if (htNameValues.TryGetValue(sName, out v)) {
                    return v;
                } else {
                    return null;
                }
            }
            // Assigning null stores a null value under the name, whereas PutProperty removes the
            // name instead.
            set {
                ((ISupportInitialize)this).BeginInit();
                htNameValues[sName] = value;
                allKeys = null;
                sProperties = null;
                ((ISupportInitialize)this).EndInit();
            }
        }

        public string GetProperty(string sName, string sDefaultValue) {
            string v;
            if (htNameValues.TryGetValue(sName, out v)) {
                return v;
            } else {
                return sDefaultValue;
            }
        }

        public void PutProperty(string sName, string sValue) {
            ((ISupportInitialize)this).BeginInit();
            if (sValue == null) {
                Remove(sName);
            } else {
                this[sName] = sValue;
            }
            ((ISupportInitialize)this).EndInit();
        }

        public NameValuePair[] GetNameValuePairs() {
            List<NameValuePair> vNameValuePairs = new List<NameValuePair>();
            foreach (string sName in this.AllKeys) {
                vNameValuePairs.Add(new NameValuePair(sName, this.GetProperty(sName, null)));
            }
            return vNameValuePairs.ToArray();
        }

        /// <summary>
        /// True when every key of this list exists in nvlOther with an equal value. Extra keys in
        /// nvlOther are ignored, so the test is one-sided, and an empty list is compatible with any
        /// other.
        /// </summary>
        public bool GetCompatible(NameValueList nvlOther) {
            foreach (string sKey in this.AllKeys) {
                string sTemp = nvlOther.GetProperty(sKey, null);
                if ((sTemp == null) || (!sTemp.Equals(this[sKey])))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// All state is rebuilt from the single stored string via FromString; the dictionary
        /// already exists because field initializers run before this body.
        /// </summary>
        public NameValueList(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
            this.FromString(info.GetString("sProperties"));
        }

        /// <summary>
        /// Only the text form is saved, which is why the fields themselves are marked
        /// NonSerialized.
        /// </summary>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
            info.AddValue("sProperties", this.ToString());
        }

        #region IDeserializationCallback Members

        void System.Runtime.Serialization.IDeserializationCallback.OnDeserialization(object sender) {
        }

        #endregion

        [NonSerialized()]
        private string sProperties = null;
        [NonSerialized()]
        private string[] allKeys = null;
        [NonSerialized()]
        private System.Collections.Generic.Dictionary<string, string> htNameValues = new System.Collections.Generic.Dictionary<string, string>();
    }

    /// <summary>
    /// CompareTo orders pairs by name alone using String.CompareTo, and a cast failure throws when
    /// it is given another type.
    /// </summary>
    [Serializable]
    public class NameValuePair : System.IComparable {
        public readonly string sName;
        public readonly string sValue;

        public NameValuePair(String sName, String sValue) {
            this.sName = sName;
            this.sValue = sValue;
        }

        #region IComparable Members

        public int CompareTo(Object o) {
            return sName.CompareTo(((NameValuePair)o).sName);
        }

        #endregion
    }
}
