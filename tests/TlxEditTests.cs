/*
 * Drives TlxEdit's main window from tests. Run builds FormMain in a test message loop and hands it
 * to the body; afterwards it closes the window, disposes LocalServices, joins its probe thread,
 * clears the static instance and writes back the registry tree it saved beforehand. Tests reach
 * FormMain's private methods through Call, find controls by name and menu items by text, and read
 * list columns with Column. Modal dialogs that a call opens are answered by AnswerDialogs, whose
 * timer ticks on the UI thread while the dialog waits. Each package is opened from a fresh copy,
 * so saving never alters the test data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using de.dordato.tl;
using TlxEdit;
using Xunit;

namespace Tests
{
    /// <summary>
    /// TlxEdit's main window as its Main starts it (FormMain sets up LocalServices and hosts
    /// PageClassifiedTexts), shown inside the test's message loop. The program's settings under
    /// HKCU\Software\Pritevel are put back afterwards.
    /// </summary>
    static class TlxEditHarness
    {
        /// <summary>
        /// Everything below this key of HKEY_CURRENT_USER is saved before a test and rebuilt after
        /// it.
        /// </summary>
        const string RegistryRoot = @"Software\Pritevel";
        /// <summary>
        /// Call and the probe-thread field lookup use these flags, so both find only instance
        /// members that are not public.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        public static void Run(Action<FormMain> body)
        {
            // Taken before the form exists, so settings the window writes while starting are
            // undone too.
            Dictionary<string, Dictionary<string, object>> saved = SaveRegistry();
            try
            {
                WinFormsTest.Run(host =>
                {
                    FormMain formMain = new FormMain();
                    // Read after FormMain is constructed, since constructing it sets this
                    // instance; holding a reference lets the finally block reach it even after the
                    // window has closed.
                    LocalServices localServices = LocalServices.Instance;
                    try
                    {
                        formMain.Show();
                        body(formMain);
                    }
                    finally
                    {
                        // A test leaves no changes to ask about; closing disposes LocalServices
                        // (once more here, should a failed test have left the window open), and
                        // its probe thread ends before the settings are put back.
                        localServices.ValidateTlxPackage();
                        formMain.Close();
                        localServices.Dispose();
                        ((Thread)typeof(LocalServices).GetField("searchForTlxServiceThread", Private).GetValue(localServices)).Join(5000);
                    }
                });
            }
            finally
            {
                // FormMain sets the one LocalServices of the process; the next test starts afresh.
                typeof(LocalServices).GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                // Restoration sits in the outer finally, so it runs after a failed body and after
                // the message loop has ended.
                RestoreRegistry(saved);
            }
        }

        /// <summary>Calls a method of FormMain below its file dialog (OpenTlxPackage, ImportTlxPackage).</summary>
        public static void Call(FormMain formMain, string sMethod, params object[] args)
        {
            try
            {
                // Only non-public instance methods are looked up, and the arguments must match the
                // method's parameters for Invoke to succeed.
                typeof(FormMain).GetMethod(sMethod, Private).Invoke(formMain, args);
            }
            catch (TargetInvocationException exc)
            {
                // Rethrows the method's own exception with its original stack, so tests see a
                // FormatException or an assertion as such rather than a TargetInvocationException.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exc.InnerException).Throw();
            }
        }

        public static T Find<T>(Control root, string sName) where T : Control
        {
            // Searches all descendants and returns the first match. A name that is not found
            // throws IndexOutOfRangeException from the empty array, and a control of the wrong
            // type throws InvalidCastException.
            return (T)root.Controls.Find(sName, true)[0];
        }

        public static MenuItem Menu(FormMain formMain, int nMenu, string sText)
        {
            // nMenu picks a top-level menu by position, and the text must match exactly, ampersand
            // included, as in "&Speichern".
            foreach (MenuItem menuItem in formMain.Menu.MenuItems[nMenu].MenuItems)
            {
                if (menuItem.Text == sText)
                    return menuItem;
            }
            // An unknown text throws, with that text as the message.
            throw new ArgumentException(sText);
        }

        public static string[] Column(ListView listView, int nColumn)
        {
            // One entry per list row in display order; column 0 is the item's own text, and later
            // columns are its subitems.
            string[] sa = new string[listView.Items.Count];
            for (int i = 0; i < sa.Length; i++)
                sa[i] = listView.Items[i].SubItems[nColumn].Text;
            return sa;
        }

        public static string CopyOfPackage(string sName)
        {
            // The copy lies in a new directory, so a test that saves changes only its own copy.
            string sFile = TestData.NewDir() + sName;
            File.Copy(TestData.Path("tlxedit/" + sName), sFile);
            return sFile;
        }

        /// <summary>
        /// Answers the modal dialogs the code under test opens, one answer per dialog in turn,
        /// from a timer of the message loop, as a user would. An answer that fails closes its
        /// dialog (so nothing blocks) and is thrown again by Dispose, which also stops the timer.
        /// </summary>
        public static IDisposable AnswerDialogs(params Action<Form>[] answers)
        {
            return new DialogAnswers(answers);
        }

        sealed class DialogAnswers : IDisposable
        {
            /// <summary>
            /// Answers are used in the order given: the first modal dialog found gets the first
            /// answer, the next dialog the second.
            /// </summary>
            readonly Queue<Action<Form>> queue;
            /// <summary>
            /// Holds the dialogs already handed an answer; a dialog still open on a later tick is
            /// skipped rather than answered twice.
            /// </summary>
            readonly List<Form> answered = new List<Form>();
            /// <summary>
            /// A Windows Forms timer raises Tick on the UI thread through the message loop, which a
            /// modal dialog keeps running, so answers run while ShowDialog is waiting.
            /// </summary>
            readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            /// <summary>
            /// Holds the last exception an answer threw; a later failure replaces an earlier one.
            /// </summary>
            Exception failure;

            public DialogAnswers(Action<Form>[] answers)
            {
                queue = new Queue<Action<Form>>(answers);
                timer.Interval = 50;
                timer.Tick += Tick;
                timer.Start();
            }

            void Tick(object sender, EventArgs e)
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.Modal && form.Visible && !answered.Contains(form) && queue.Count > 0)
                    {
                        // The dialog is marked before its answer runs, so an answer that only
                        // posts its work with BeginInvoke does not get the same dialog again on
                        // the next tick.
                        answered.Add(form);
                        try
                        {
                            queue.Dequeue()(form);
                        }
                        catch (Exception exc)
                        {
                            failure = exc;
                            // Closing the dialog lets its ShowDialog return, so the call under
                            // test finishes and Dispose can report the failure.
                            form.Close();
                        }
                        // At most one dialog is answered per tick; a second one waits for the next
                        // tick.
                        return;
                    }
                }
            }

            public void Dispose()
            {
                // The timer stops first, so no answer runs after the using block ends.
                timer.Dispose();
                // A failed answer is reported before the count check, as the real cause.
                if (failure != null)
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
                Assert.True(queue.Count == 0, "a dialog the test expected did not open");
            }
        }

        static Dictionary<string, Dictionary<string, object>> SaveRegistry()
        {
            Dictionary<string, Dictionary<string, object>> saved = new Dictionary<string, Dictionary<string, object>>();
            // The key is opened read-only. When it is missing, nothing is saved, and the restore
            // then only deletes.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryRoot))
            {
                if (key != null)
                    SaveKey(key, RegistryRoot, saved);
            }
            return saved;
        }

        static void SaveKey(RegistryKey key, string sPath, Dictionary<string, Dictionary<string, object>> saved)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            // Values are kept by name, with the default value under the empty name that
            // GetValueNames gives it.
            foreach (string sName in key.GetValueNames())
                values[sName] = key.GetValue(sName);
            // Each key gets an entry even without values, so empty subkeys come back on restore.
            saved[sPath] = values;
            foreach (string sSubKey in key.GetSubKeyNames())
            {
                // Recurses depth-first, with full paths below HKEY_CURRENT_USER as the dictionary
                // keys.
                using (RegistryKey subKey = key.OpenSubKey(sSubKey))
                    SaveKey(subKey, sPath + @"\" + sSubKey, saved);
            }
        }

        static void RestoreRegistry(Dictionary<string, Dictionary<string, object>> saved)
        {
            // The whole tree is removed first, so keys and values a test added do not survive;
            // false makes a missing key no error.
            Registry.CurrentUser.DeleteSubKeyTree(RegistryRoot, false);
            foreach (KeyValuePair<string, Dictionary<string, object>> entry in saved)
            {
                // CreateSubKey also creates missing parents, so the dictionary's order does not
                // matter.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(entry.Key))
                {
                    foreach (KeyValuePair<string, object> value in entry.Value)
                        key.SetValue(value.Key, value.Value);
                }
            }
        }
    }

    /// <summary>Packages in TlxEdit's main window: open, edit, save, reopen, import, sort.</summary>
    public class TlxEditMainWindowTests
    {
        const int ColumnFr = 4; // Native, Ersetzungen, Attribute, en, fr

        [Fact]
        public void EditTranslation_SavedAndReopened()
        {
            string sFile = TlxEditHarness.CopyOfPackage("Texte.tlx");
            TlxEditHarness.Run(formMain =>
            {
                TlxEditHarness.Call(formMain, "OpenTlxPackage", sFile);
                ListView listView = TlxEditHarness.Find<ListView>(formMain, "listViewClassifiedTexts");
                // Package order as stored, before any sort is chosen.
                Assert.Equal(new[] { "Zylinder", "Achse", "Motor" }, TlxEditHarness.Column(listView, 0));
                Assert.Equal("TlxEdit - Texte.tlx", formMain.Text);

                // Motor has no French text yet: selecting it gives the editor a new row for it.
                listView.Items[2].Selected = true;
                TlxEditHarness.Find<TextBox>(formMain, "textBoxTranslatedText").Text = "Moteur";
                // The status is set through the combo box, using the enum's value as the index.
                TlxEditHarness.Find<ComboBox>(formMain, "comboBoxTranslatedTextStatus").SelectedIndex = (int)TlTextStatus.Translated;
                // The list cell follows the editor at once, without a save.
                Assert.Equal("Moteur", listView.Items[2].SubItems[ColumnFr].Text);
                Assert.True(LocalServices.Instance.IsTlxPackageDirty());

                TlxEditHarness.Menu(formMain, 0, "&Speichern").PerformClick();
                Assert.False(LocalServices.Instance.IsTlxPackageDirty());

                // Reopening the same path reads the saved file back into the list.
                TlxEditHarness.Call(formMain, "OpenTlxPackage", sFile);
                // The other French texts come back unchanged beside the new Moteur.
                Assert.Equal(new[] { "Cylindre", "Axe?", "Moteur" }, TlxEditHarness.Column(listView, ColumnFr));
                // The row's status was stored too, not only its text.
                TlxPackage.TlTextsRow tlTextsRow = TlxPackageHelper.GetTlText(LocalServices.Instance.GetTlSemsRowFromUID("Texte.Motor"), "fr");
                Assert.Equal((short)TlTextStatus.Translated, tlTextsRow.Status);

                // A text row without a text shows an empty text.
                TlxPackageHelper.GetTlText(LocalServices.Instance.GetTlSemsRowFromUID("Texte.Zylinder"), "fr")["Text"] = DBNull.Value;
                listView.Items[0].Selected = true;
                Assert.Equal("", TlxEditHarness.Find<TextBox>(formMain, "textBoxTranslatedText").Text);
            });
        }

        [Fact]
        public void Import_OnlyTheTickedLocaleComesIn()
        {
            string sFile = TlxEditHarness.CopyOfPackage("Texte.tlx");
            TlxEditHarness.Run(formMain =>
            {
                TlxEditHarness.Call(formMain, "OpenTlxPackage", sFile);
                string[] saOffered = null;
                // Two dialogs are expected in turn: the import filter, then the message box the
                // import shows afterwards.
                using (TlxEditHarness.AnswerDialogs(
                    form =>
                    {
                        FormImportFilter formImportFilter = (FormImportFilter)form;
                        // Column 2 of the language list is recorded before any change, to check
                        // which locales were offered.
                        saOffered = TlxEditHarness.Column(formImportFilter.listView_Languages, 2);
                        formImportFilter.listView_Languages.Items[1].Checked = true; // fr
                        ((Button)formImportFilter.AcceptButton).PerformClick();
                    },
                    form => form.Close())) // "2 Texte importiert (fr)."
                {
                    TlxEditHarness.Call(formMain, "ImportTlxPackage", TestData.Path("tlxedit/Import.tlx"));
                }

                // Both locales of the import exist at the target.
                Assert.Equal(new[] { "en", "fr" }, saOffered);
                LocalServices localServices = LocalServices.Instance;
                TlxPackage.TlSemsRow achse = localServices.GetTlSemsRowFromUID("Texte.Achse");
                Assert.Equal("Axis", TlxPackageHelper.GetTlText(achse, "en").Text);
                Assert.Equal("Axe", TlxPackageHelper.GetTlText(achse, "fr").Text);
                Assert.Equal((short)TlTextStatus.Translated, TlxPackageHelper.GetTlText(achse, "fr").Status);
                // Pumpe was not in the target. It is found through its native text, and the import
                // gave it the UID Texte.Pumpe with only a French text.
                TlxPackage.TlSemsRow pumpe = localServices.GetClassifiedTextsRowFromNative("Pumpe").TlSemsRow;
                Assert.Equal("Texte.Pumpe", pumpe.UID);
                Assert.Null(TlxPackageHelper.GetTlText(pumpe, "en"));
                Assert.Equal("Pompe", TlxPackageHelper.GetTlText(pumpe, "fr").Text);

                ListView listView = TlxEditHarness.Find<ListView>(formMain, "listViewClassifiedTexts");
                // Motor still has no French text, and the imported Pumpe is added as a fourth row.
                Assert.Equal(new[] { "Cylindre", "Axe", "", "Pompe" }, TlxEditHarness.Column(listView, ColumnFr));
                // An import marks the package as changed without saving it.
                Assert.True(localServices.IsTlxPackageDirty());
            });
        }

        [Fact]
        public void Import_ALocaleTheTargetLacksStaysUnticked()
        {
            string sFile = TlxEditHarness.CopyOfPackage("Texte.tlx");
            TlxEditHarness.Run(formMain =>
            {
                TlxEditHarness.Call(formMain, "OpenTlxPackage", sFile);
                bool bTicked = true;
                using (TlxEditHarness.AnswerDialogs(
                    form => form.BeginInvoke(new MethodInvoker(() =>
                    {
                        ListView listView = ((FormImportFilter)form).listView_Languages;
                        listView.Items[0].Checked = true; // de: the target holds en;fr
                        // WaitFor gives the dialog up to 2 seconds to untick de; bTicked stays
                        // true only if the tick remained.
                        bTicked = !WinFormsTest.WaitFor(() => !listView.Items[0].Checked, 2000);
                        listView.Items[1].Checked = true; // en
                        ((Button)form.AcceptButton).PerformClick();
                    })),
                    form => form.Close(), // "Die Sprache ist im Zielprojekt nicht enthalten!"
                    form => form.Close())) // "3 Texte importiert (en)."
                {
                    TlxEditHarness.Call(formMain, "ImportTlxPackage", TestData.Path("logmsg/Messages.tlx"));
                }

                Assert.False(bTicked);
                TlxPackage.TlSemsRow achse = LocalServices.Instance.GetTlSemsRowFromUID("Texte.Achse");
                // Only en came in: Achse has the English text from the import and no German row.
                Assert.Equal("axis", TlxPackageHelper.GetTlText(achse, "en").Text);
                Assert.Null(TlxPackageHelper.GetTlText(achse, "de"));
            });
        }

        [Fact]
        public void Sort_NachSpalteBeforeAnyColumnClick_ThenUnsortiertShowsPackageOrder()
        {
            string sFile = TlxEditHarness.CopyOfPackage("Texte.tlx");
            TlxEditHarness.Run(formMain =>
            {
                TlxEditHarness.Call(formMain, "OpenTlxPackage", sFile);
                ListView listView = TlxEditHarness.Find<ListView>(formMain, "listViewClassifiedTexts");

                // Choosing sort by column before any column header was clicked sorts by the first
                // column, ascending.
                TlxEditHarness.Find<RadioButton>(formMain, "radioButtonSortByColumn").Checked = true;
                Assert.Equal(new[] { "Achse", "Motor", "Zylinder" }, TlxEditHarness.Column(listView, 0));

                // Unsortiert returns to the order the package stores.
                TlxEditHarness.Find<RadioButton>(formMain, "radioButtonSortLikeInTlxPackage").Checked = true;
                Assert.Equal(new[] { "Zylinder", "Achse", "Motor" }, TlxEditHarness.Column(listView, 0));
            });
        }
    }

    /// <summary>FormOptions' settings as the main window takes them: the service probe and the font.</summary>
    public class TlxEditOptionsTests
    {
        /// <summary>Fills FormOptions the way a user does and presses OK.</summary>
        static Action<Form> AnswerOptions(string sUrl, bool bUseTlxService, string sFont)
        {
            // A null URL or font leaves that box as the dialog filled it; the check box is always
            // set.
            return form =>
            {
                FormOptions formOptions = (FormOptions)form;
                if (sUrl != null)
                    TlxEditHarness.Find<TextBox>(formOptions, "textBoxTlxServiceUrl").Text = sUrl;
                TlxEditHarness.Find<CheckBox>(formOptions, "checkBoxUseTlxService").Checked = bUseTlxService;
                if (sFont != null)
                    TlxEditHarness.Find<TextBox>(formOptions, "textBoxFont").Text = sFont;
                ((Button)formOptions.AcceptButton).PerformClick();
            };
        }

        [Fact]
        public void ServiceCheck_AnswersFromTheStandIn()
        {
            // A free port of 127.0.0.1 for the stand-in.
            TcpListener tcpListener = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system choose a free port; the listener is stopped at once so the
            // service process can bind that port.
            tcpListener.Start();
            int nPort = ((IPEndPoint)tcpListener.LocalEndpoint).Port;
            tcpListener.Stop();

            // The service executable is expected beside the test assembly and is started under
            // mono with the port as its only argument.
            string sExe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(TlxEditHarness).Assembly.CodeBase).LocalPath), "TlxService.exe");
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", "\"" + sExe + "\" " + nPort);
            startInfo.UseShellExecute = false;
            // Output is redirected so the first line can show that the service is up.
            startInfo.RedirectStandardOutput = true;
            using (Process service = Process.Start(startInfo))
            {
                try
                {
                    // ReadLine blocks until the service prints its first line, so the window
                    // starts only once the port is listening.
                    Assert.Contains("listening", service.StandardOutput.ReadLine());
                    TlxEditHarness.Run(formMain =>
                    {
                        StatusBar statusBar = TlxEditHarness.Find<StatusBar>(formMain, "statusBar");
                        // Status bar panel 1 shows the link to the service, and before any options
                        // are set it reads not connected.
                        Assert.Equal("TlxService: nicht verbunden", statusBar.Panels[1].Text);

                        using (TlxEditHarness.AnswerDialogs(AnswerOptions("http://127.0.0.1:" + nPort + "/TlxService.asmx", true, null)))
                        {
                            // The options dialog opened by this menu item gets the URL and the
                            // check box from the answer above.
                            TlxEditHarness.Menu(formMain, 1, "&Optionen...").PerformClick();
                        }

                        // The probe runs on its own thread, so the panel is polled for up to 10
                        // seconds.
                        Assert.True(WinFormsTest.WaitFor(() => statusBar.Panels[1].Text != "TlxService: nicht verbunden", 10000));
                        Assert.Equal("TlxService: Version 1.0.0.0", statusBar.Panels[1].Text);
                    });
                }
                finally
                {
                    // The service is killed if it is still running and waited for either way, even
                    // when an assertion failed.
                    if (!service.HasExited)
                        service.Kill();
                    service.WaitForExit();
                }
            }
        }

        [Fact]
        public void Font_KeepsBoldAndItalic()
        {
            TlxEditHarness.Run(formMain =>
            {
                Font font = new Font(FontFamily.GenericSansSerif, 10.5f, FontStyle.Bold | FontStyle.Italic);
                // The font goes in as the same text form the options dialog takes.
                string sFont = LocalServices.Instance.GetStringFromFont(font);
                using (TlxEditHarness.AnswerDialogs(AnswerOptions(null, false, sFont)))
                {
                    TlxEditHarness.Menu(formMain, 1, "&Optionen...").PerformClick();
                }

                // Style and size both arrive at the main window's font.
                Assert.Equal(FontStyle.Bold | FontStyle.Italic, formMain.Font.Style);
                Assert.Equal(10.5f, formMain.Font.SizeInPoints);
            });
        }
    }

    /// <summary>Deleting a text and the search in TlxEdit's list.</summary>
    public class TlxEditDeleteAndSearchTests
    {
        /// <summary>Clicks the button of a message box (Mono labels them with the answer).</summary>
        static void Click(Form form, DialogResult answer)
        {
            // Looks only at the form's direct controls.
            foreach (Control control in form.Controls)
            {
                // The button text must equal the enum name, such as Yes or OK.
                if (control is Button && control.Text == answer.ToString())
                {
                    ((Button)control).PerformClick();
                    return;
                }
            }
            throw new ArgumentException("no button " + answer);
        }

        /// <summary>Löschen on a selected text, answered Yes: the text, its sem and translations go, also from the saved file.</summary>
        [Fact]
        public void Delete_RemovesTheTextFromListAndPackage()
        {
            string sFile = TlxEditHarness.CopyOfPackage("Texte.tlx");
            TlxEditHarness.Run(formMain =>
            {
                TlxEditHarness.Call(formMain, "OpenTlxPackage", sFile);
                ListView listView = TlxEditHarness.Find<ListView>(formMain, "listViewClassifiedTexts");
                // Row 1 is Achse in package order.
                listView.Items[1].Selected = true;
                using (TlxEditHarness.AnswerDialogs(form => Click(form, DialogResult.Yes)))
                {
                    // The first item of the list's context menu deletes, and its confirmation is
                    // answered Yes above.
                    listView.ContextMenu.MenuItems[0].PerformClick();
                }
                Assert.Equal(new[] { "Zylinder", "Motor" }, TlxEditHarness.Column(listView, 0));
                TlxPackage package = LocalServices.Instance.TlxTranslator.TlxPackage;
                Assert.Null(LocalServices.Instance.GetTlSemsRowFromUID("Texte.Achse"));
                Assert.Equal(2, package.ClassifiedTexts.Rows.Count);
                // No translation row refers to the removed UID.
                Assert.Empty(package.TlTexts.Select("TlSem_UID = 'Texte.Achse'"));
                Assert.True(LocalServices.Instance.IsTlxPackageDirty());

                TlxEditHarness.Menu(formMain, 0, "&Speichern").PerformClick();
                // After saving, reopening the file shows that the deletion reached it.
                TlxEditHarness.Call(formMain, "OpenTlxPackage", sFile);
                Assert.Equal(new[] { "Zylinder", "Motor" }, TlxEditHarness.Column(listView, 0));
            });
        }

        /// <summary>The search selects the next text holding the search text (any case), else says it found none.</summary>
        [Fact]
        public void Search_SelectsTheTextThatHoldsIt_OrSaysNoneDoes()
        {
            string sFile = TlxEditHarness.CopyOfPackage("Texte.tlx");
            TlxEditHarness.Run(formMain =>
            {
                TlxEditHarness.Call(formMain, "OpenTlxPackage", sFile);
                ListView listView = TlxEditHarness.Find<ListView>(formMain, "listViewClassifiedTexts");
                TextBox textBoxSearch = TlxEditHarness.Find<TextBox>(formMain, "textBoxSearch");
                Button buttonSearch = TlxEditHarness.Find<Button>(formMain, "buttonSearch");
                // Upper-case OTOR finds Motor, so the match ignores case and may lie inside the
                // text.
                textBoxSearch.Text = "OTOR";
                buttonSearch.PerformClick();
                Assert.Equal("Motor", listView.SelectedItems.Count == 1 ? listView.SelectedItems[0].Text : null);

                textBoxSearch.Text = "Pumpe";
                // No text holds Pumpe, so a message box opens and is answered OK.
                using (TlxEditHarness.AnswerDialogs(form => Click(form, DialogResult.OK)))
                {
                    buttonSearch.PerformClick();
                }
                // The earlier selection stays when nothing is found.
                Assert.Equal("Motor", listView.SelectedItems.Count == 1 ? listView.SelectedItems[0].Text : null);
            });
        }
    }
}
