/*
 * Pins the expected behaviour of a translation library, parsing helpers, small utilities and
 * wrappers over operating-system calls through xUnit facts and theories, one class per area. The
 * translation tests load a .tlx file with LoadTranslator and put it behind a
 * CombinedTranslateService. The test that registers the service in the process-wide
 * TranslateServiceRegistry puts the previous default back in a finally block, because every test
 * shares that registry. Parsing tests are mostly table-driven expectations. The system tests
 * change environment variables and temporary files or devices, and always restore or remove them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using de.dordato.interfaces;
using de.dordato.tl;
using de.dordato.util;
using de.dordato.util.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The .tlx texts as FormMain.Init joins them: one TlxTranslator per file in a
    /// CombinedTranslateService, registered as "MatrixGeneral" and as the default service;
    /// FormMainBase.UpdateLocales switches the locales and tells the clients.
    /// </summary>
    public class FoundationTranslationTests
    {
        /// <summary>
        /// Stores the translation of "Speichern" each time it is told the language changed, so a
        /// test can read which locale reached it; it offers no items of its own.
        /// </summary>
        class Client : TranslateClient
        {
            public string Text = "";
            public void TranslateLanguageChanged(TranslateService translateService) { Text = translateService.Translate("Speichern"); }
            public string GetPreferredTranslateServiceName() { return "MatrixGeneral"; }
            public TranslateItem[] GetTranslateItems() { return new TranslateItem[0]; }
        }

        /// <summary>
        /// Setting the native locale to "de" makes untranslated texts come back as the German
        /// source text. CreateNewEntryIfNotFound makes an unknown text get recorded as an
        /// unclassified row and sets Dirty, as the unknown-text test expects.
        /// </summary>
        static TlxTranslator LoadTranslator(string sFile)
        {
            TlxTranslator tlxTranslator = new TlxTranslator();
            tlxTranslator.TlxPackage.ReadXml(sFile);
            tlxTranslator.NativeLocale = "de";
            tlxTranslator.CreateNewEntryIfNotFound = true;
            return tlxTranslator;
        }

        /// <summary>
        /// The translator is also handed out, so tests can look past the combined service at its
        /// CurrentLocales, Dirty flag and package rows.
        /// </summary>
        static CombinedTranslateService LoadService(out TlxTranslator tlxTranslator)
        {
            CombinedTranslateService service = new CombinedTranslateService();
            tlxTranslator = LoadTranslator(TestData.Path("foundation/MatrixTexts.tlx"));
            service.AddTranslator(tlxTranslator);
            return service;
        }

        [Fact]
        public void TlxTexts_TranslateThroughTheDefaultServiceInTwoLocales()
        {
            TranslateServiceRegistry registry = TranslateServiceRegistry.Instance;
            // Saved before anything is replaced, so the finally block can make it the default
            // again for the other tests sharing the singleton registry.
            TranslateService previousDefault = registry[""];
            Client client = new Client();
            // The client is attached to the old default only; the assertion below expects it in
            // the new default's client list, so registering under "" is expected to carry clients
            // over.
            previousDefault.AddTranslateClient(client);
            TlxTranslator tlxTranslator;
            CombinedTranslateService service = LoadService(out tlxTranslator);
            try
            {
                registry.Add("MatrixGeneral", service);
                registry.Add("", service);
                TranslateService ts = registry.DefaultTranslateService;
                Assert.Same(service, ts);
                Assert.Equal(new[] { client }, ts.TranslateClients);
                // Only the locales with texts in the file are listed; the native "de" is not among
                // them.
                Assert.Equal(new[] { "en", "fr" }, ts.AvailableLocales);

                ts.CurrentLocales = new[] { "en" };
                Assert.Equal("Save", ts.Translate("Speichern"));
                // The path holds a ';', so it is quoted before going into the NameValueList entry;
                // otherwise the entry would be cut at the ';'. The expected result has {0}
                // replaced by the unquoted path.
                Assert.Equal(@"File C:\Daten\T1;2.dat could not be loaded!",
                    ts.Translate("Datei {0} konnte nicht geladen werden!", new NameValueList("{0}=" + Parsing.getQuotedString(@"C:\Daten\T1;2.dat") + ";")));
                // The sem's attributes come back in NameValueList text form, each value quoted and
                // ended by ';'.
                Assert.Equal("Category=\"Button\";", ts.GetAttributes("Speichern"));

                // the user's preferred locales: French first, English where French is not translated yet
                ts.CurrentLocales = new[] { "fr", "en" };
                // Setting CurrentLocales alone does not notify clients; this call reaches the
                // Client, which stores the French "Enregistrer".
                ts.FireTranslateLanguageChanged();
                Assert.Equal("Enregistrer", client.Text);
                // "Maschine" has no French text yet, so the next locale, "en", answers.
                Assert.Equal("Machine", ts.Translate("Maschine"));
                // a second native text of the project classified to the same sem
                Assert.Equal("Machine", ts.Translate("Anlage"));
                // Locales set on the combined service are expected to be passed down unchanged,
                // order included, to each translator.
                Assert.Equal(new[] { "fr", "en" }, tlxTranslator.CurrentLocales);
                // Every text asked for is known, so nothing was recorded as unclassified.
                Assert.Empty(tlxTranslator.TlxPackage.UnclassifiedTexts.Rows);
            }
            finally
            {
                // The name is removed first and the saved default is put back before the client is
                // detached, so the registry ends as it was before the test.
                registry.Remove("MatrixGeneral");
                registry.Add("", previousDefault);
                previousDefault.RemoveTranslateClient(client);
            }
        }

        [Fact]
        public void UnknownText_IsRecordedOnceAsUnclassified_AndReadsBackFromTheWrittenFile()
        {
            TlxTranslator tlxTranslator;
            CombinedTranslateService service = LoadService(out tlxTranslator);
            // The file has no Italian texts, so every lookup falls back to the native text.
            service.CurrentLocales = new[] { "it" };
            TlxPackage package = tlxTranslator.TlxPackage;

            // known texts without an Italian text show the native text and record nothing
            Assert.Equal("Speichern", service.Translate("Speichern"));
            Assert.Equal("X", service.Translate("X"));
            // Neither the known text nor "X" is recorded, so the translator stays clean.
            Assert.False(tlxTranslator.Dirty);

            Assert.Equal("Achse referenzieren", service.Translate("Achse referenzieren"));
            // Asked twice on purpose: the single row expected below shows a repeated unknown text
            // is recorded once.
            Assert.Equal("Achse referenzieren", service.Translate("Achse referenzieren"));
            Assert.True(tlxTranslator.Dirty);
            TlxPackage.UnclassifiedTextsRow row = Assert.Single(package.UnclassifiedTexts.Rows) as TlxPackage.UnclassifiedTextsRow;
            // The row keeps the native locale "de" and leaves comment and attributes empty.
            Assert.Equal(new[] { "Achse referenzieren", "de", "", "" }, new[] { row.Text, row.Locale, row.Comment, row.Attributes });
            // The new row is linked to the package's first project row.
            Assert.Same(package.TlProject.Rows[0], row.TlProjectRow);

            // what PageAdministration writes (NewTexts.tlx) is a .tlx the next start reads again
            string sFile = TestData.NewDir() + "NewTexts.tlx";
            package.WriteXml(sFile);
            // Reading the written file back keeps the unclassified row and does not mark the
            // translator dirty. Since "Speichern" still translates, writing also kept the existing
            // texts.
            TlxTranslator reread = LoadTranslator(sFile);
            reread.CurrentLocales = new[] { "en" };
            Assert.Equal("Achse referenzieren", reread.Translate("Achse referenzieren"));
            Assert.Single(reread.TlxPackage.UnclassifiedTexts.Rows);
            Assert.False(reread.Dirty);
            Assert.Equal("Save", reread.Translate("Speichern"));
        }

        [Fact]
        public void Package_AChangedSemUidCarriesItsLinks()
        {
            TlxTranslator tlxTranslator = LoadTranslator(TestData.Path("foundation/MatrixTexts.tlx"));

            // TlxEdit renames a sem when its attributes change
            TlxPackage.TlSemsRow sem = tlxTranslator.GetTlSems("Maschine")[0];
            // The new UID is the helper's UID for this sem with ".2" appended. The checks below
            // expect both native texts, "Maschine" and "Anlage", to stay linked and still
            // translate.
            sem.UID = TlxPackageHelper.CreateTlSemUID("MatrixTexts", "Maschine") + ".2";
            Assert.Equal(2, sem.GetTlTextsRows().Length);
            // Locale entries carry a code and a name; with no Italian text, the English text is
            // expected from the second entry.
            Assert.Equal("Machine", TlxPackageHelper.GetTlText(sem, new[] { "it Italian", "en English" }).Text);
            tlxTranslator.CurrentLocales = new[] { "en" };
            Assert.Equal("Machine", tlxTranslator.Translate("Anlage"));
        }

        [Fact]
        public void TranslateWithALocale_TakesAnyKindOfTranslator()
        {
            CombinedTranslateService service = new CombinedTranslateService();
            // The NullTranslator is added first. The expected native text shows that the first
            // translator's answer is taken even though the .tlx has an English text.
            service.AddTranslator(new NullTranslator());
            service.AddTranslator(LoadTranslator(TestData.Path("foundation/MatrixTexts.tlx")));
            // the pass-through translator comes first and answers
            Assert.Equal("Speichern", service.Translate("Speichern", "en"));
        }

        [Fact]
        public void GlobalReplacementHoldingItsOwnPlaceHolder_IsFilledInOnce()
        {
            TlxTranslator tlxTranslator;
            CombinedTranslateService service = LoadService(out tlxTranslator);
            service.CurrentLocales = new[] { "en" };
            // The replacement holds its own placeholder; the expected result shows one
            // substitution and no repeated expansion.
            service.SetGlobalReplacement("%M%", "Maschine %M%");
            Assert.Equal("Maschine %M%", service.Translate("%M%"));
        }
    }

    /// <summary>
    /// The token, property, function and field-width rules that the model, presets, menu and
    /// .tlx attribute strings rest on, as their callers read them.
    /// </summary>
    public class FoundationParsingTests
    {
        /// <summary>
        /// Quoted values keep separators and inner spaces, while unquoted values are trimmed.
        /// Inside quotes a backslash escapes a quote or a backslash. Outside quotes, as in C:\x, it
        /// stays literal.
        /// </summary>
        [Theory]
        // "" is one empty value: PmEdit/PmCheckBox test for "" themselves to get no items
        [InlineData("", new[] { "" })]
        // a closing separator adds no value (PmConversion.ToIntArray parses every value)
        [InlineData("1;2;", new[] { "1", "2" })]
        [InlineData("\"v0\";\"v;1\";", new[] { "v0", "v;1" })]
        [InlineData(" Red ; \" Green \";", new[] { "Red", " Green " })]
        [InlineData("\"a\\\"b\\\\\";C:\\x;", new[] { "a\"b\\", "C:\\x" })]
        public void TokenList_Splits(string sTokens, string[] saExpected)
        {
            Assert.Equal(saExpected, Parsing.getStringsFromTokenString(sTokens, ';'));
        }

        [Fact]
        public void TokenValue_OutOfRangeIsEmpty()
        {
            // The index counts from zero; an index past the end or below zero gives "" rather than
            // throwing.
            Assert.Equal("7", Parsing.getValFromTokenString("0;7;", 1));
            Assert.Equal("", Parsing.getValFromTokenString("0;7;", 2));
            Assert.Equal("", Parsing.getValFromTokenString("0;7;", -1));
        }

        [Fact]
        public void AttributeValues_RoundTrip_AndReadOlderForms()
        {
            string[] saValues = new[] { "a;b", "say \"hi\"", @"C:\dir\", "", " x ", "" };
            // Several values are stored each quoted and ended by ';', so separators, quotes and
            // backslashes inside them survive the round trip.
            string sStored = Parsing.EncodeAttributeValues(saValues);
            Assert.StartsWith("\"a;b\";", sStored);
            Assert.Equal(saValues, Parsing.DecodeAttributeValues(sStored));
            // a single value stays plain (LogFilter's selector value of a filter name)
            Assert.Equal("", Parsing.EncodeAttributeValues(new[] { "" }));
            Assert.Equal(new[] { "" }, Parsing.DecodeAttributeValues(""));
            Assert.Equal("New Filter", Parsing.EncodeAttributeValues(new[] { "New Filter" }));

            // presets line D:Axis[2].Pos="7.25";"0"; and plain values of older files
            Assert.Equal(new[] { "7.25", "0" }, Parsing.DecodeAttributeValues("\"7.25\";\"0\";", 0));
            Assert.Equal(new[] { "1", "2", "3" }, Parsing.DecodeAttributeValues("1;2;3"));
            Assert.Equal(new[] { "250", "", "" }, Parsing.DecodeAttributeValues("250", 3));
            Assert.Equal(new[] { "1" }, Parsing.DecodeAttributeValues("1;2;3", 1));
        }

        [Fact]
        public void Properties_ReadIntoNameValueList()
        {
            // the index check boxes' attributes of PmEditListView
            NameValueList nvl = Parsing.getPropertiesFromString("Label=\"Index\";DefVal=;Items=\";\";", ';');
            // An empty value after '=' reads as "", and a quoted ";" is a value, not a separator.
            Assert.Equal(new[] { "Index", "", ";" }, new[] { nvl["Label"], nvl["DefVal"], nvl["Items"] });
            Assert.Equal(3, nvl.AllKeys.Length);

            // message attributes: keys end at the first '=', are trimmed; the last entry wins;
            // entries without '=' are skipped
            nvl = Parsing.getPropertiesFromString(" {0} = \"a=b\" ;Flag;Text=1;Text=\"2;3\"", ';');
            // "Flag" has no '=', so only the keys {0} and Text remain, and Text holds its last
            // value.
            Assert.Equal(2, nvl.AllKeys.Length);
            Assert.Equal("a=b", nvl["{0}"]);
            Assert.Equal("2;3", nvl["Text"]);

            // what NameValueList writes reads back unchanged (sem attributes in .tlx files)
            NameValueList written = new NameValueList();
            written["Font"] = "Arial;10";
            written["Quote"] = "\"x\\\"";
            // The constructor parses the ToString form, so a ';' and escaped quotes inside values
            // come back intact.
            NameValueList reread = new NameValueList(written.ToString());
            Assert.Equal("Arial;10", reread["Font"]);
            Assert.Equal("\"x\\\"", reread["Quote"]);
            // Null input gives an empty list, not an exception.
            Assert.Empty(Parsing.getPropertiesFromString(null, ';').AllKeys);
        }

        [Fact]
        public void Functions_ReadHeadersAndQuotedArguments()
        {
            // the MatrixText headers; Type("") must still give the argument that is read
            string[][] fla = Parsing.GetFunctionsWithArgsFromString("Category(\"Machine\"), Type(\"\"),Close()");
            // Spaces after the commas between functions are allowed; Close() gives just its name
            // with no argument entry.
            Assert.Equal(3, fla.Length);
            Assert.Equal(new[] { "Category", "Machine" }, fla[0]);
            Assert.Equal(new[] { "Type", "" }, fla[1]);
            Assert.Equal(new[] { "Close" }, fla[2]);

            // Function writes arguments with ',', '(' or quotes quoted; they read back unchanged
            Function f = Function.FromString(new Function("Show", "a,b", "f(x)", "say \"hi\"").ToString());
            Assert.Equal("Show", f.Name);
            Assert.Equal(new[] { "a,b", "f(x)", "say \"hi\"" }, f.Arguments);
            Assert.Empty(Parsing.GetFunctionsWithArgsFromString(""));
        }

        [Fact]
        public void Functions_AddedAndRemovedAsWholeFunctionsOnly()
        {
            Function id = new Function("Id", "7");
            string s = Function.AddFunctionToString(id, "UserId(7)");
            // A function is appended after a ','. Adding one already present returns the string
            // unchanged, and removing Id(7) leaves UserId(7) alone even though it contains the
            // same text.
            Assert.Equal("UserId(7),Id(7)", s);
            Assert.Equal(s, Function.AddFunctionToString(id, s));
            Assert.Equal("UserId(7)", Function.RemoveFunctionFromString(id, s));
        }

        [Theory]
        [InlineData(200, 3, "24;;25%", new[] { 24, 126, 50 })]
        [InlineData(100, 3, "", new[] { 34, 33, 33 })]
        // "0" hides a column (FlexPanel); unreadable entries share the rest like empty ones
        [InlineData(100, 3, "0;x;50%", new[] { 0, 50, 50 })]
        // fixed sizes larger than the total stay as they are
        [InlineData(100, 3, "80;50", new[] { 80, 50, 0 })]
        public void FieldWidths_ShareTheTotal(int nTotal, int nCount, string sConstraints, int[] naExpected)
        {
            // Fixed sizes and percentages are taken first and empty entries share the rest. For
            // 200 with "24;;25%": 25% is 50 and 200-24-50 leaves 126. For 100 split three ways,
            // the leftover 1 goes to the first field, giving 34, 33, 33. For "80;50" nothing is
            // left, so the third field gets 0.
            Assert.Equal(naExpected, Parsing.GetFieldWidthsFromConstraints(nTotal, nCount, sConstraints));
        }

        [Fact]
        public void FieldWidths2_AreMarginsWithoutSharing()
        {
            // FlexButton's ButtonSpacing: left, top, right, bottom
            Assert.Equal(new[] { 5, 10, 0, 0 }, Parsing.GetFieldWidthsFromConstraints2(100, 4, "5;10%"));
            Assert.Equal(new[] { 0, 0, 0, 0 }, Parsing.GetFieldWidthsFromConstraints2(100, 4, ""));
        }
    }

    /// <summary>The utilities the library offers that no page uses.</summary>
    public class FoundationUtilTests
    {
        [Fact]
        public void CommandLine_SplitsItemsAndOptions()
        {
            string[] args = new[] { @"C:\Data\MyFile.txt", "/Lang=en", "-Debug", "Order", "/lang=fr", "-Url=a=b" };
            // Items are the arguments without a '/' or '-' prefix, in order. With case-insensitive
            // names the later /lang=fr overrides /Lang=en. An option without '=' reads as "", and
            // the value runs from the first '=', so "-Url=a=b" gives "a=b".
            CommandLine cl = new CommandLine("Matrix.exe", args, false);
            Assert.Equal(new[] { @"C:\Data\MyFile.txt", "Order" }, cl.Items);
            Assert.Equal("fr", cl.GetOption("LANG"));
            Assert.Equal("", cl.GetOption("debug"));
            Assert.Equal("a=b", cl.GetOption("url"));
            Assert.Null(cl.GetOption("Missing"));
            Assert.Equal("x", cl.GetOption("Missing", "x"));

            // With case-sensitive names, only the first spelling matches.
            CommandLine clCase = new CommandLine("Matrix.exe", args, true);
            Assert.Equal("en", clCase.GetOption("Lang"));
            Assert.Null(clCase.GetOption("LANG"));
        }

        [Fact]
        public void BackupFile_ThinsOlderBackupsMore()
        {
            DateTime now = new DateTime(2024, 3, 31, 12, 0, 0);
            List<string> names = new List<string>();
            for (int nDay = 1; nDay <= 40; nDay++)
            {
                // Backup names start with a timestamp in this format, one backup per day going
                // back 1 to 40 days.
                names.Add(now.AddDays(-nDay).ToString("yyyyMMdd'T'HHmmss") + "_Setup.bak");
            }
            // The expectations below treat the arguments as three newest kept, at most ten kept,
            // and a retention time of 35 days, counted back from the given time.
            List<string> toDelete = new List<string>(BackupFile.GetFilesToDelete(names.ToArray(), 3, 10, TimeSpan.FromDays(35), now));

            List<int> keptAges = new List<int>();
            for (int nDay = 1; nDay <= 40; nDay++)
            {
                if (!toDelete.Contains(names[nDay - 1]))
                {
                    keptAges.Add(nDay);
                }
            }
            Assert.Equal(10, keptAges.Count);
            // the three newest stay; nothing beyond the retention time stays
            Assert.Equal(new[] { 1, 2, 3 }, keptAges.GetRange(0, 3));
            Assert.True(keptAges[9] <= 35);
            // the gaps between kept backups grow (or stay) going back in time
            for (int i = 2; i < keptAges.Count; i++)
            {
                // Each gap between consecutive kept ages must be at least the gap before it; the
                // message lists the kept ages if it fails.
                Assert.True(keptAges[i] - keptAges[i - 1] >= keptAges[i - 1] - keptAges[i - 2], string.Join(",", keptAges));
            }

            // Ten backups are within the maximum, so none are deleted.
            Assert.Empty(BackupFile.GetFilesToDelete(names.GetRange(0, 10).ToArray(), 3, 10, TimeSpan.FromDays(35), now));
            // Asking to keep more newest backups than the maximum, or none at all, is expected to
            // throw.
            Assert.Throws<ApplicationException>(() => BackupFile.GetFilesToDelete(names.ToArray(), 11, 10, TimeSpan.FromDays(35), now));
            Assert.Throws<ApplicationException>(() => BackupFile.GetFilesToDelete(new[] { "20240330T120000.bak" }, 0, 10, TimeSpan.FromDays(35), now));
        }

        [Fact]
        public void Cachetable_StartsOverWhenFull()
        {
            // With room for three entries, the fourth distinct key clears the table and then
            // stores only itself.
            Cachetable cache = new Cachetable(3);
            cache["a"] = 1;
            cache["b"] = 2;
            cache["c"] = 3;
            Assert.Equal(2, cache["b"]);
            cache["d"] = 4;
            Assert.Single(cache);
            Assert.Equal(4, cache["d"]);
            Assert.Null(cache["a"]);
        }

        [Fact]
        public void StopWatches_LogLapsAndTotalsIntoStatisticalValues()
        {
            // A fresh id per run keeps this test apart from other users of the process-wide
            // StopWatches and StatisticalValues singletons.
            string sId = "FoundationUtilTests." + Guid.NewGuid().ToString("N");
            StopWatches.Instance.Reset(sId);
            Thread.Sleep(30);
            StopWatches.Instance.LogLapTimeSpan(sId, "a");
            Thread.Sleep(30);
            StopWatches.Instance.LogLapTimeSpan(sId, "a");
            StopWatches.Instance.LogTotalTime(sId);

            // Each lap is logged under the id plus "." plus the lap name; the total is logged
            // under the id alone.
            StatisticalValue lap = StatisticalValues.Instance[sId + ".a"];
            StatisticalValue total = StatisticalValues.Instance[sId];
            Assert.Equal(2, lap.Count);
            // Each lap follows a 30 ms sleep; the bound of 20 leaves slack.
            Assert.True(lap.Min >= 20, lap.Min.ToString());
            Assert.Equal(1, total.Count);
            // The total covers both laps, and the 1 ms allows for rounding.
            Assert.True(total.Sum >= lap.Sum - 1, total.Sum + " < " + lap.Sum);
            // LogTotalTime starts the watch over
            Assert.True(StopWatches.Instance[sId].MillisecondsSinceCreation < total.Sum);

            // Clearing the id resets the same statistic objects read above, laps included.
            StopWatches.Instance.Clear(sId);
            Assert.Equal(0, lap.Count);
            Assert.Equal(0, total.Count);
        }
    }

    /// <summary>
    /// The library's parts over Windows functions (serial port, network drive, recycle bin), here over
    /// their stand-in stubs/Win32: COMn is the device the environment variable COMn names, the trash is
    /// under XDG_DATA_HOME.
    /// </summary>
    public class FoundationWin32Tests
    {
        /// <summary>
        /// libc calls that create a pseudo-terminal; the test works its master end as the device on
        /// the far side of the port.
        /// </summary>
        [DllImport("libc")] static extern int posix_openpt(int nFlags);
        [DllImport("libc")] static extern int grantpt(int fd);
        [DllImport("libc")] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc")] static extern IntPtr read(int fd, byte[] buffer, IntPtr nCount);
        [DllImport("libc")] static extern IntPtr write(int fd, byte[] buffer, IntPtr nCount);
        [DllImport("libc")] static extern int close(int fd);

        [Fact]
        public void CommPort_SendsAndReceivesALineInEventAsciiMode()
        {
            // grantpt and unlockpt make the slave end usable. Its path from ptsname goes into
            // COM7, so port 7 opens it.
            int fdMaster = posix_openpt(2 | 0x100);     // O_RDWR | O_NOCTTY
            Assert.True(fdMaster >= 0 && grantpt(fdMaster) == 0 && unlockpt(fdMaster) == 0);
            Environment.SetEnvironmentVariable("COM7", Marshal.PtrToStringAnsi(ptsname(fdMaster)));
            CommPort port = new CommPort();
            port.PortNum = 7; port.BaudRate = 9600; port.ByteSize = 8; port.ReadTimeout = 20;
            port.ReceiveMode = CommPortReceiveMode.EventAscii;
            ManualResetEvent received = new ManualResetEvent(false);
            // The event is raised from another thread; the ManualResetEvent lets the test wait for
            // it.
            port.AsciiStringReceived += (sender, e) => received.Set();
            try
            {
                port.Open();
                port.WriteAscii("PING\r\n");
                byte[] buffer = new byte[64];
                // What the port wrote is read from the master end.
                int nRead = (int)read(fdMaster, buffer, (IntPtr)buffer.Length);
                Assert.Equal("PING\r\n", Encoding.ASCII.GetString(buffer, 0, nRead));

                byte[] answer = Encoding.ASCII.GetBytes("PONG 42\r\n");
                write(fdMaster, answer, (IntPtr)answer.Length);
                // Waits up to five seconds for the received line; the string read back has its
                // line ending stripped.
                Assert.True(received.WaitOne(5000));
                Assert.Equal("PONG 42", port.ReadAsciiString());
            }
            finally
            {
                // Closes both ends and clears COM7, so other tests never see the pseudo-terminal.
                port.Close();
                close(fdMaster);
                Environment.SetEnvironmentVariable("COM7", null);
            }
        }

        [Fact]
        public void NetworkDrive_MapsRefusesASecondMapOfTheSameNameAndUnmaps()
        {
            // An empty string means success. A second map of the same local name returns the
            // system message for the error code instead of throwing.
            Assert.Equal("", NetworkDrive.MapDrive(null, @"\\server\share", "W:", "", "", false, false, false));
            Assert.Equal(ApiCalls.GetSystemErrorMessage(85), NetworkDrive.MapDrive(null, @"\\server\other", "W:", "", "", false, false, false));  // ERROR_ALREADY_ASSIGNED
            Assert.Equal("", NetworkDrive.UnMapDrive("W:", false, false));
            // unmapped: the name is free again
            Assert.Equal("", NetworkDrive.MapDrive(null, @"\\server\other", "W:", "", "", false, false, false));
            Assert.Equal("", NetworkDrive.UnMapDrive("W:", false, false));
        }

        [Fact]
        public void DeleteFileToRecycleBin_RemovesTheFileFromItsFolder()
        {
            // A unique directory per run; XDG_DATA_HOME is pointed at it so the trash lands inside
            // it, and the old value is saved for the finally block.
            string sDir = Path.Combine(Path.GetTempPath(), "Win32Tests." + Guid.NewGuid().ToString("N"));
            string sFile = Path.Combine(sDir, "a file.txt");
            string sXdg = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Directory.CreateDirectory(sDir);
            File.WriteAllText(sFile, "content");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", sDir);
            try
            {
                IO.DeleteFileToRecycleBin(sFile);
                Assert.False(File.Exists(sFile));
                // The file is expected under Trash/files with its name unchanged, including the
                // space.
                Assert.Equal("content", File.ReadAllText(Path.Combine(sDir, "Trash/files/a file.txt")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", sXdg);
                // The recursive delete also removes the trash folder the test created.
                Directory.Delete(sDir, true);
            }
        }
    }
}
