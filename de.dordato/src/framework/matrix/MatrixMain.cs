/*
 * Starts the main application: a splash form runs on its own UI thread while the main form is
 * built on the calling thread, data-manager and access events are hooked to logging and system
 * messages, and edit colours are set. The threads share formSplash and the formSplashReady event;
 * the main thread waits on the event before it reads the splash icon, then closes the splash by
 * marshaling Close onto the splash thread and enters its own message loop. StartHelp picks a
 * localized help or PDF file by trying the user's language, country, German and no suffix in that
 * order, and then opens the requested help view.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.IO;

using de.dordato.pm.core;
using de.dordato.pm.winforms;
using de.dordato.winforms;

namespace de.dordato.framework.matrix
{
 
    partial class MatrixMain
    {
        /// <summary>
        /// Delegate type needed to pass formSplash.Close to Control.Invoke.
        /// </summary>
        private delegate void CloseFunc();

        /// <summary>
        /// Written by the splash thread and read and cleared by the main thread; the main thread
        /// reads it only after formSplashReady is set.
        /// </summary>
        private static FormSplash formSplash;

        /// <summary>
        /// Manual-reset and initially unsignaled; once set it stays set.
        /// </summary>
        private static ManualResetEvent formSplashReady = new ManualResetEvent(false);

        private static void Run()
        {
            // The splash thread starts before the main form is created and initialised, so the
            // splash shows during that work.
            Thread formSplashThread = new Thread(new ThreadStart(runFormSplash));
            formSplashThread.Start();

            MF.Services.PmDataManager.UnknownPmDataValueLoaded += new UnknownPmDataLoadedEventHandler(PmDataManager_UnknownPmDataValueLoaded);
            MF.Services.PmDataManager.DeprecatedPmDataValueLoaded += new PmDataEventHandler(PmDataManager_DeprecatedPmDataValueLoaded);
            // Both views share one handler, so denied access in the operation view also raises
            // message W0001.
            MF.Services.PmDataViewForSetup.AccessDenied += new EventHandler(PmDataViewForSetup_AccessDenied);
            MF.Services.PmDataViewForOperation.AccessDenied += new EventHandler(PmDataViewForSetup_AccessDenied);

            FormMain formMain;
            formMain = new FormMain();

            formMain.Load += new EventHandler(formMain_Load);

            // Passes the application name and lists of data model, preset, start menu, text and
            // message files; the sixth list is empty and the last argument is null.
            formMain.Init(
                "MatrixMain",
                new string[]
                {    
                    "MatrixPmDataModel.xml",
                    "MatrixMainPmDataModel.xml"
                },
                new string[]
                {
          			"MatrixPresets.xml",
                    "MatrixPresetsDesignFonts.xml",
                    "MatrixMainPresets.xml"
                },
                new string[]
                {
                    "MatrixMainStartMenuStructure.xml"
                },
                new string[]
                {
                    "MatrixTexts.tlx",
                    "MatrixMainTexts.tlx"
                },
                new string[]
                {
                    "MatrixMessages.tlx",
                    "MatrixMainMessages.tlx"
                },
                new string[]
                {
                },
                null);


             // The header width is changed only when the header is a MatrixHeader; any other
             // header keeps its setting.
             if (MF.Services.FormMain.Header is MatrixHeader)
            {
                MatrixHeader matrixHeader = MF.Services.FormMain.Header as MatrixHeader;
                matrixHeader.AppControlTopWidth = 10;
            }

            // 010_ Darstellungs-Parameter definieren
            // ======================================
            NavigationController.BackColorEditNormal = Color.FromArgb(255, 255, 255);		// D_Start_WEISS.
            NavigationController.BackColorEditReadOnly = Color.FromArgb(192, 192, 192);		// C0C0C0 : grau.
            NavigationController.BackColorEditSelected = Color.FromArgb(0, 192, 96);		// 00C060 : gruen.
            NavigationController.BackColorEditEditing = Color.FromArgb(255, 204, 0);		// FFCC00 : ocker.
            NavigationController.BackColorEditError = Color.FromArgb(255, 0, 0);			// D_Fehler_ROT. : rot.

            // 020_ Iconzuordnung vornehmen
            // =====================================================================
            formSplashReady.WaitOne();
            // The WaitOne above blocks until the splash thread has created the form and its
            // handle; without it formSplash could still be null here.
            formMain.Icon = formSplash.Icon;

            // 199_ CreateSplashScreen anhalten - SplashFenster beenden
            formSplash.Invoke(new CloseFunc(formSplash.Close));
            // The Invoke above runs Close on the splash thread, which ends its message loop; the
            // form is then disposed and both references cleared.
            formSplash.Dispose();
            formSplash = null;
            MF.Services.FormSplash = null;


            // Blocks until the main form closes.
            Application.Run(formMain);
        }

        // 250_ HelpStart über das AnwenderInfoAppControl steuern
        // ======================================================================================================

        private static void StartHelp(object sender, NavNodeEventArgs e)
        {
            #region Matrix-Helpfile laden
            string navID = e.NavNode.NavId;
            string currentUser = MF.Services.UserManager.CurrentUser;
            // Index 0 of PreferredLocale is used as the language and index 1 as the country.
            string preferredLanguage = MF.Services.PmDataViewForSetup.GetValue("User[" + currentUser + "].PreferredLocale", 0);
            string preferredCountry = MF.Services.PmDataViewForSetup.GetValue("User[" + currentUser + "].PreferredLocale", 1);
            // Suffixes are tried in this order; for language en and country US the help files
            // looked for are <short name>Help_en.chm, then _US, then _de, then <short
            // name>Help.chm.
            string[] testLanguages = new string[] { "_" + preferredLanguage, "_" + preferredCountry, "_de", "" };
            foreach (string testLanguage in testLanguages)
            {
                string resourceMatrixHelpFile = Path.Combine(MF.Services.ResourceDir.FullName, MF.Services.FormMain.ApplicationShortName + "Help" + testLanguage + ".chm");
                // The first file that exists wins; if none exists, HelpNamespace keeps whatever
                // value it had.
                if (File.Exists(resourceMatrixHelpFile))
                {
                    MF.Services.FormMain.HelpProvider.HelpNamespace = resourceMatrixHelpFile;
                    break;
                }
            }
            #endregion

            // The node id chooses the view; index, table of contents and the fixed topics all use
            // the help file chosen above.
            switch (navID)
            {
                case "Index":
                    Help.ShowHelp(MF.Services.FormMain, MF.Services.FormMain.HelpProvider.HelpNamespace, HelpNavigator.KeywordIndex, null);
                    break;

                case "TOC":
                    Help.ShowHelp(MF.Services.FormMain, MF.Services.FormMain.HelpProvider.HelpNamespace, HelpNavigator.TableOfContents, null);
                    break;

                case "HowTo":
                    Help.ShowHelp(MF.Services.FormMain, MF.Services.FormMain.HelpProvider.HelpNamespace, HelpNavigator.Topic, "HowTo.htm");
                    break;

                case "FAQ":
                    Help.ShowHelp(MF.Services.FormMain, MF.Services.FormMain.HelpProvider.HelpNamespace, HelpNavigator.Topic, "FAQ.htm");
                    break;

                case "ChangeHistory":
                    Help.ShowHelp(MF.Services.FormMain, MF.Services.FormMain.HelpProvider.HelpNamespace, HelpNavigator.Topic, "ChangeHistory.htm");
                    break;

                // Looks for <short name>_OperatingManual plus the same suffixes as .pdf and opens
                // the first one found through the shell; if none exists, nothing happens.
                case "OperatingManual":
                    foreach (string testLanguage in testLanguages)
                    {
                        string resourceMatrixOperatingManualFile = Path.Combine(MF.Services.ResourceDir.FullName, MF.Services.FormMain.ApplicationShortName + "_" + navID + testLanguage + ".pdf");
                        if (File.Exists(resourceMatrixOperatingManualFile))
                        {
                            try
                            {
                                Process.Start(resourceMatrixOperatingManualFile);
                            }
                            catch
                            {
                                // A failure to start the viewer is reported as a translated
                                // non-fatal error instead of being thrown.
                                MF.Services.HandleNonFatalError(MF.Services.TranslateServiceGeneral.Translate("Das PDF-Dokument kann nicht angezeigt werden. Möglicherweise ist Acrobat Reader nicht korrekt installiert."));
                            }

                            break;
                        }
                    }
                    break;

                // Same search as the operating manual, using the ReferenceManual file name; the
                // returned process is not used.
                case "ReferenceManual":
                    foreach (string testLanguage in testLanguages)
                    {
                        string resourceMatrixReferenceManualFile = Path.Combine(MF.Services.ResourceDir.FullName, MF.Services.FormMain.ApplicationShortName + "_" + navID + testLanguage + ".pdf");
                        if (File.Exists(resourceMatrixReferenceManualFile))
                        {
                            try
                            {
                                Process pdfProcess = Process.Start(resourceMatrixReferenceManualFile);
                            }
                            catch
                            {
                                MF.Services.HandleNonFatalError(MF.Services.TranslateServiceGeneral.Translate("Das PDF-Dokument kann nicht angezeigt werden. Möglicherweise ist Acrobat Reader nicht korrekt installiert."));
                            }

                            break;
                        }
                    }
                    break;

                // Any unknown node id shows the table of contents.
                default:
                    Help.ShowHelp(MF.Services.FormMain, MF.Services.FormMain.HelpProvider.HelpNamespace, HelpNavigator.TableOfContents, null);
                    break;
            }
        }


        /// <summary>
        /// Runs on the splash thread, so the form belongs to this thread's message loop.
        /// </summary>
        private static void runFormSplash()
        {
            formSplash = new FormSplash();
            MF.Services.FormSplash = formSplash;
            // Reading Handle forces the window handle to be created, which the main thread's
            // Invoke needs; only then is the ready event set.
            IntPtr splashHandle = formSplash.Handle;
            formSplashReady.Set();
            Application.Run(formSplash);
        }

        /// <summary>
        /// Logs each unknown value with its qualified id and the loaded value as message L0001.
        /// </summary>
        private static void PmDataManager_UnknownPmDataValueLoaded(object sender, UnknownPmDataLoadedEventArgs e)
        {
            MF.Services.MessagingService.CreateLogMessage("L0001", "Text=UnknownPmDataValueLoaded(" + e.QualifiedPmId.ToString() + "=" + e.Value + ");");
        }

        /// <summary>
        /// Writes one L0002 log entry for every deprecated item in the event.
        /// </summary>
        private static void PmDataManager_DeprecatedPmDataValueLoaded(object sender, PmDataEventArgs e)
        {
            foreach (PmDataItem pmDataItem in e.PmDataItems)
            {
                MF.Services.MessagingService.CreateLogMessage("L0002", "Text=DeprecatedPmDataValueLoaded(" + pmDataItem.QualifiedPmId.ToString() + ");");
            }
        }

        /// <summary>
        /// Raised for both setup and operation views; posts system message W0001 at high priority.
        /// </summary>
        private static void PmDataViewForSetup_AccessDenied(object sender, EventArgs e)
        {
            MF.Services.SystemMessagingService.CreateActiveMessage("W0001", SystemMessagingPriority.High);
        }

        private static void formMain_Load(object sender, EventArgs e)
        {
        }
    }
}
