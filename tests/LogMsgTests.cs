/*
 * Tests for the messaging and logging parts. A small tree of messaging services is built for each
 * messaging test: a root with a system service below it. The first class drives one message
 * through its states for each mode and records what the root reports after each step. It also
 * checks full ids, translated texts and the message display. The other two classes write a text
 * log channel and read it back, and check filter lines against log entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Control = System.Windows.Forms.Control;
using Message = de.dordato.messaging.Message;
using de.dordato.framework.matrix;
using de.dordato.logging;
using de.dordato.messaging;
using de.dordato.tl;
using de.dordato.util;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The two messaging services as FormMain.Init joins them: the root service with the
    /// application's short name and the system service "MatrixSystem" as its child. Dispose takes
    /// them down as FormMain does on closing.
    /// </summary>
    sealed class LogMsgServices : IDisposable
    {
        /// <summary>
        /// Every full id the tests expect begins with this root name, "MatrixMain", because
        /// messages report their path from the root down.
        /// </summary>
        public readonly MessagingService Root = new MessagingService("MatrixMain", 100);
        public readonly MessagingService SystemService = new MessagingService("MatrixSystem", 100);

        /// <summary>
        /// The root is initialized and started before the system service is attached, and the child
        /// is started only after it joins. Dispose undoes these steps in reverse order, detaching
        /// the child before either service stops.
        /// </summary>
        public LogMsgServices()
        {
            Root.Initialize();
            Root.Start();
            Root.AddMessagingService(SystemService);
            SystemService.Initialize();
            SystemService.Start();
        }

        public void Dispose()
        {
            Root.RemoveMessagingService(SystemService);
            SystemService.Stop();
            SystemService.DeInitialize();
            Root.Stop();
            Root.DeInitialize();
        }
    }

    public class LogMsgMessagingTests
    {
        /// <summary>
        /// Hold time in milliseconds, passed to CreateMessage. A step that expects no change sleeps
        /// 800 ms, twice this. An automatic change must come at least 200 ms, half of it, after the
        /// second activation.
        /// </summary>
        const int HoldTime = 400;

        /// <summary>
        /// Steps: activate | reset | activate | hold time passes | ResetAllMessages (the header's
        /// click) | deactivate | reset. Each step lists the states the root service reported.
        /// </summary>
        [Theory]
        [InlineData(1, "Activated|-|-|-|-|Deactivated,Resetted|-")]
        [InlineData(MessageGroup.TransientMessage, "Activated|-|-|Deactivated,Resetted|-|-|-")]
        [InlineData(3, "Activated|-|-|Deactivated|-|-|Resetted")]
        [InlineData(4, "Activated|Deactivated,Resetted|Activated|Deactivated|Resetted|-|-")]
        [InlineData(SystemMessagingPriority.High, "Activated|Deactivated,Resetted|Activated|-|Deactivated,Resetted|-|-")]
        [InlineData(6, "Activated,Deactivated|Resetted|Activated,Deactivated|-|Resetted|-|-")]
        [InlineData(7, "Activated,Deactivated,Resetted|-|Activated,Deactivated,Resetted|-|-|-|-")]
        public void ModeTakesTheMessageThroughItsLifeCycle(int nMode, string sExpected)
        {
            // Seven entries, one for each step listed in the summary; entry 3 is the hold-time
            // step.
            string[] expected = sExpected.Split('|');
            List<Message> events = new List<Message>();
            List<string> steps = new List<string>();
            // The handler appends to the same list under this lock, so every read of the list
            // takes the lock as well.
            Func<int> count = () => { lock (events) { return events.Count; } };
            Action endStep = () =>
            {
                lock (events)
                {
                    // Earlier steps account for as many events as they have comma-separated
                    // states, and "-" counts as zero. For example, after "Activated" and
                    // "Deactivated,Resetted" nDone is 3, so this step only sees events from index
                    // 3 on.
                    int nDone = steps.Sum(s => s == "-" ? 0 : s.Split(',').Length);
                    List<string> states = events.Skip(nDone).Select(m => m.MessageState.ToString()).ToList();
                    steps.Add(states.Count == 0 ? "-" : string.Join(",", states));
                }
            };

            using (LogMsgServices services = new LogMsgServices())
            {
                // The handler is attached to the root, but messages are made on the child. Every
                // recorded event has therefore passed up to the root, which the last assert
                // confirms through the full id.
                services.Root.MessageChange += (s, e) => { lock (events) { events.AddRange(e.Messages); } };
                // The mode is the second argument. Some rows pass named constants
                // (MessageGroup.TransientMessage, SystemMessagingPriority.High) where the others
                // pass plain numbers.
                services.SystemService.CreateMessage("M0001", nMode, "", HoldTime);

                services.SystemService.ActivateMessage("M0001"); endStep();
                services.SystemService.ResetMessage("M0001"); endStep();
                // Started just before the second activation, so the elapsed time measures from the
                // activation the hold time applies to.
                Stopwatch sw = Stopwatch.StartNew();
                services.SystemService.ActivateMessage("M0001"); endStep();

                int nBefore = count();
                // With nothing expected, the test sleeps past the hold time so that a late timer
                // change would still appear in this step. Otherwise it spins until the expected
                // number of new events arrives, for example one more for mode 4's "Deactivated",
                // waiting at most 5 s.
                if (expected[3] == "-")
                {
                    Thread.Sleep(2 * HoldTime);
                }
                else
                {
                    Assert.True(SpinWait.SpinUntil(() => count() >= nBefore + expected[3].Split(',').Length, 5000));
                    Assert.True(sw.ElapsedMilliseconds >= HoldTime / 2, "deactivated after " + sw.ElapsedMilliseconds + " ms");
                }
                // Any event that arrives after this point is counted in the following step, so the
                // waits above decide where each state lands.
                endStep();

                // This is the step that differs most between modes: modes 1, 3, 6 and 7 report
                // nothing here.
                services.SystemService.ResetAllMessages(); endStep();
                services.SystemService.DeactivateMessage("M0001"); endStep();
                services.SystemService.ResetMessage("M0001"); endStep();

                Assert.Equal(sExpected, string.Join("|", steps));
                Assert.All(events, m => Assert.Equal("MatrixMain.MatrixSystem.M0001", m.FullMessageId));
            }
        }

        [Fact]
        public void ServiceAddedWithItsChildrenGivesTheirMessagesTheFullPath()
        {
            using (LogMsgServices services = new LogMsgServices())
            {
                MessagingService axis = new MessagingService("Axis", 100);
                MessagingService drive = new MessagingService("Drive", 100);
                axis.AddMessagingService(drive);
                drive.CreateMessage("E0002", 4, "", 5000);
                // The drive's message exists before the subtree is attached, yet its full id
                // includes the whole new path.
                services.SystemService.AddMessagingService(axis);
                Assert.Equal("MatrixMain.MatrixSystem.Axis.Drive.E0002", drive.GetMessage("E0002").FullMessageId);
                drive.DeInitialize();
                axis.DeInitialize();
            }
        }

        [Fact]
        public void ResetFromTheMessageListResetsTheStoredMessage()
        {
            using (LogMsgServices services = new LogMsgServices())
            {
                // The message list keeps the messages of the events and resets by their full id
                // (PageMessageList.buttonReset_Click).
                Message listed = null;
                // Only the first message of the latest event is kept. The test relies on the event
                // having been raised by the time CreateActiveMessage returns, otherwise listed
                // would still be null below.
                services.Root.MessageChange += (s, e) => listed = e.Messages[0];
                services.SystemService.CreateActiveMessage("E0001", 4, "", 5000);

                // The reset goes to the root by the full id, so the root must find a message held
                // by its child.
                services.Root.ResetMessage(listed.FullMessageId);

                Assert.Equal(MessageState.Resetted, services.SystemService.GetMessage("E0001").MessageState);
                Assert.Empty(services.Root.ActivatedMessages);
            }
        }

        [Fact]
        public void MessageTextIsTranslatedFromTheMessagesTlx()
        {
            // The messaging translate service as FormMain.Init builds it from a messages file.
            CombinedTranslateService translateService = new CombinedTranslateService();
            // NativeLocale is "de", and the assert below shows it stays the current locale even
            // after a text is asked for in "en".
            TlxTranslator tlxTranslator = new TlxTranslator();
            tlxTranslator.TlxPackage.ReadXml(TestData.Path("logmsg/Messages.tlx"));
            tlxTranslator.NativeLocale = "de";
            tlxTranslator.CreateNewEntryIfNotFound = true;
            translateService.AddTranslator(tlxTranslator);

            using (LogMsgServices services = new LogMsgServices())
            {
                services.Root.TranslateService = translateService;
                // Parameter {0} is inserted unchanged, while {1} carries the TL: prefix and is
                // translated itself. In the English text "Datei fehlt" stays but "Achse" becomes
                // "axis".
                Message message = services.SystemService.CreateActiveMessage("S0002", 5, "{0}=\"Datei fehlt\";{1}=TL:Achse;");

                // The header shows the id and translates by the full id (MatrixHeader: UseFullId).
                Assert.Equal("MatrixSystem.S0002: Nicht fataler Softwarefehler an Achse: Datei fehlt",
                    services.Root.GetTranslatedText(message, true, true));
                Assert.Equal("Non-fatal software error at axis: Datei fehlt",
                    services.Root.GetTranslatedText(message, false, true, false, "en"));
                Assert.Equal("de", translateService.CurrentLocales[0]);

                // Text= is shown as it is, although the .tlx has a text for L0001 (MF's log message).
                Message log = services.Root.CreateLogMessage("L0001", "Text=" + "StartPostFinishCommand" + "(" + "Zugriff verweigert" + ")" + @";");
                Assert.Equal(MessageState.Resetted, log.MessageState);
                Assert.Equal("L0001: StartPostFinishCommand(Zugriff verweigert)", services.Root.GetTranslatedText(log, false));
            }
        }

        [Fact]
        public void MessageDisplayShowsTheActiveMessageOfHighestPriority()
        {
            using (LogMsgServices services = new LogMsgServices())
            {
                WinFormsTest.Run(form =>
                {
                    MessageDisplay display = new MessageDisplay();
                    display.DisplayMessageId = true;
                    display.UseFullId = true;
                    MessageAppearance maDefault = new MessageAppearance("Default", 0, Color.Black, Color.Silver, Color.Black, Color.Silver);
                    MessageAppearance maError = new MessageAppearance("E", 0, Color.White, Color.Red, Color.Red, Color.White);
                    MessageAppearance maWarning = new MessageAppearance("W", 0, Color.Black, Color.Yellow, Color.Yellow, Color.Black);
                    display.SetMessageAppearance("Default", maDefault);
                    display.SetMessageAppearance("E", maError);
                    display.SetMessageAppearance("W", maWarning);
                    form.Controls.Add(display);
                    // Reading Handle creates the control's window handle before the messaging
                    // service is assigned.
                    IntPtr handle = display.Handle;
                    display.MessagingService = services.Root;
                    // The first child control holds the shown line of text; the asserts poll its
                    // Text.
                    Control line = display.Controls[0];

                    services.Root.CreateActiveMessage("I0001", 1);
                    services.SystemService.CreateActiveMessage("W0001", SystemMessagingPriority.High, "");
                    // No translate service is set here, so each text part shows the bare id, as in
                    // "MatrixSystem.E0001: E0001".
                    services.SystemService.CreateActiveMessage("E0001", 4, "", 5000);
                    // The display updates asynchronously, so WaitFor polls for up to 5 s and
                    // reports the last text if the wait fails.
                    Assert.True(WinFormsTest.WaitFor(() => line.Text == "MatrixSystem.E0001: E0001", 5000), line.Text);
                    // The appearance follows the id's first letter: "E" for E0001, "W" for W0001,
                    // and Default for I0001.
                    Assert.Same(maError, display.CurrentMessageAppearance);

                    services.SystemService.ResetMessage("E0001");
                    Assert.True(WinFormsTest.WaitFor(() => line.Text == "MatrixSystem.W0001: W0001", 5000), line.Text);
                    Assert.Same(maWarning, display.CurrentMessageAppearance);

                    // I has no appearance of its own.
                    services.Root.ResetAllMessages();
                    // The reset from the root also reaches the child's W0001. I0001 is created
                    // with mode 1, which the lifecycle theory shows ignores ResetAllMessages, so
                    // it is the one left.
                    Assert.True(WinFormsTest.WaitFor(() => line.Text == "I0001: I0001", 5000), line.Text);
                    Assert.Same(maDefault, display.CurrentMessageAppearance);
                });
            }
        }
    }

    public class LogMsgLogTests
    {
        [Fact]
        public void TextFileChannelWritesTheDayFileAndLogReaderReadsItBack()
        {
            DirectoryInfo logDir = new DirectoryInfo(TestData.NewDir());
            LogService logService = new LogService();
            LogChannel debugLog = logService.CreateTextFileLogChannel("Debug", logDir, TimeSpan.FromDays(3));
            debugLog.MaxEntriesPerSecond = 0;
            // With two entries allowed per minute, the third accepted entry is replaced by the
            // skip notice and the fourth returns false.
            debugLog.MaxEntriesPerMinute = 2;

            // MF's start entry.
            Assert.True(debugLog.AddLogEntry(new Function("LogOriginator", "MatrixFramework"), new Function("Event", "LifeCycle"), new Function("Message", "Matrix Framework started")));
            // More detailed than the channel writes: dropped and not counted.
            Assert.False(debugLog.AddLogEntry(new Function[] { new Function("Message", "Detail") }, LogVerbosity.Highest));
            debugLog.WriteVerbosity = LogVerbosity.Highest;
            // Once WriteVerbosity is raised, the same entry is written and counts toward the
            // limit. It then appears in the file with LogVerbosity(100).
            Assert.True(debugLog.AddLogEntry(new Function[] { new Function("Message", "Detail") }, LogVerbosity.Highest));
            // The limit is reached: this entry becomes the skip notice, the next one is skipped.
            Assert.True(debugLog.AddLogEntry("Third", "entry"));
            Assert.False(debugLog.AddLogEntry("Fourth", "entry"));

            // The channel writes one file per day, named from the current date plus
            // "_Debug_Log.txt".
            string sPath = Path.Combine(logDir.FullName, DateTime.Now.ToString("yyyy-MM-dd") + "_Debug_Log.txt");
            // A line of another program, in the short - long form.
            File.AppendAllText(sPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + ": Updater - Paket installiert" + Environment.NewLine);
            // Four lines remain: the start entry, Detail, the skip notice and the appended foreign
            // line.
            string[] lines = File.ReadAllLines(sPath).Where(l => !IsHeader(l)).ToArray();
            Assert.Equal(4, lines.Length);
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}: LogOriginator\(MatrixFramework\),Event\(LifeCycle\),Message\(Matrix Framework started\)$", lines[0]);
            Assert.EndsWith(": Message(Detail),LogVerbosity(100)", lines[1]);
            Assert.EndsWith(": LogOriginator(LoggingChannel),Event(Skip),Message(More than 2 per minute. Skipping.)", lines[2]);

            // At Normal the Detail entry is left out, while the skip notice and the foreign line
            // still appear. The foreign line is read as ShortText "Updater" and LongText "Paket
            // installiert".
            Assert.Equal(new[] { "Matrix Framework started", "More than 2 per minute. Skipping.", "Updater|Paket installiert" },
                Read(logService, LogVerbosity.Normal));
            Assert.Equal(new[] { "Matrix Framework started", "Detail", "More than 2 per minute. Skipping.", "Updater|Paket installiert" },
                Read(logService, LogVerbosity.Highest));
        }

        /// <summary>
        /// Lines with these two names are treated as the file's header and are left out of both the
        /// line checks and the reader's results.
        /// </summary>
        static bool IsHeader(string sLine)
        {
            return sLine.Contains("AppShortName(") || sLine.Contains("MatrixLicenceId(");
        }

        static string[] Read(LogService logService, LogVerbosity verbosity)
        {
            List<LogEntry> entries = new List<LogEntry>();
            LogReader logReader = new LogReader();
            logReader.StartDateTime = DateTime.Today;
            logReader.LogVerbosity = verbosity;
            // The callback adds under a lock in case the reader calls it from more than one
            // thread.
            logReader.ProcessLogEntries(logService, new[] { "Debug" }, (s, e) => { lock (entries) { entries.Add(e.LogEntry); } });
            return entries.Where(e => !IsHeader(e.ToString()))
                .Select(e => e.Content["Message"] != null ? e.Content.GetFirstArgument("Message", "")
                    : e.Content.GetFirstArgument("ShortText", "") + "|" + e.Content.GetFirstArgument("LongText", ""))
                .ToArray();
        }
    }

    public class LogMsgFilterTests
    {
        /// <summary>
        /// Two lines as the filter's menus build them and the setup stores them: a pump or valve
        /// that did not skip, or any entry with an error message.
        /// </summary>
        static FunctionList StoredCriteria()
        {
            Function line1 = new Function("FunctionFilter", "");
            // The first line starts empty and gets its two conditions added as strings. The whole
            // list is then turned into a string and parsed again, the way it would be stored.
            line1.Load("FunctionFilter", new string[] { });
            line1.AddArgument(new Function("LogOriginator", "Pump*", "Valve?").ToString());
            line1.AddArgument(new Function("Event", "!Skip").ToString());
            Function line2 = new Function("FunctionFilter", new Function("Message", "*error*").ToString());
            return FunctionList.FromString(new FunctionList(new Function[] { line1, line2 }).ToString());
        }

        /// <summary>
        /// Within a line, all conditions must match; any one matching line shows the entry.
        /// MainPump fails "Pump*" because the pattern is anchored at the start, Event(Start) alone
        /// has no LogOriginator, and the Highest row is cut off by the display verbosity.
        /// </summary>
        [Theory]
        [InlineData("LogOriginator(Pump1),Event(Start)", LogVerbosity.Normal, true)]
        [InlineData("LogOriginator(Valve2),Event(Open)", LogVerbosity.Normal, true)]
        [InlineData("LogOriginator(MainPump),Event(Start)", LogVerbosity.Normal, false)]
        [InlineData("LogOriginator(Pump1),Event(Skip)", LogVerbosity.Normal, false)]
        [InlineData("Event(Start)", LogVerbosity.Normal, false)]
        [InlineData("LogOriginator(Drive),Message(disk error)", LogVerbosity.Normal, true)]
        [InlineData("LogOriginator(Pump1),Event(Start)", LogVerbosity.Highest, false)]
        public void FilterLinesSelectTheEntries(string sContent, LogVerbosity verbosity, bool bShown)
        {
            WinFormsTest.Run(form =>
            {
                LogFilter logFilter = new LogFilter();
                // the display verbosity as the data model gives it (Normal)
                ((de.dordato.pm.winforms.PmEdit)logFilter.Controls.Find("pmEditVerbosity", true)[0]).SetValue(0, "40");
                logFilter.FilterCriteria = StoredCriteria();
                LogEntry entry = new LogEntry(DateTime.Now, "Debug", verbosity, FunctionList.FromString(sContent));
                Assert.Equal(bShown, logFilter.CheckLogEntry(entry));
                logFilter.Dispose();
            });
        }

        [Fact]
        public void FilterValueWithRegexCharactersMatchesAsWritten()
        {
            WinFormsTest.Run(form =>
            {
                LogFilter logFilter = new LogFilter();
                ((de.dordato.pm.winforms.PmEdit)logFilter.Controls.Find("pmEditVerbosity", true)[0]).SetValue(0, "40");
                // If "+" were read as a regex quantifier, the pattern would match "PumpValve" or
                // "PumppValve" but not the literal "Pump+Valve" of this entry.
                logFilter.FilterCriteria = new FunctionList(new Function[] { new Function("FunctionFilter", new Function("LogOriginator", "Pump+Valve").ToString()) });
                LogEntry entry = new LogEntry(DateTime.Now, "Debug", LogVerbosity.Normal, FunctionList.FromString("LogOriginator(Pump+Valve),Event(Start)"));
                Assert.True(logFilter.CheckLogEntry(entry));
                logFilter.Dispose();
            });
        }
    }
}
