using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using de.dordato.framework.matrix;
using de.dordato.pm.core;
using de.dordato.winforms;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace Tests
{
	/// <summary>
	/// The program MatrixMain, started once for all Program tests in an application domain of its
	/// own whose entry assembly is MatrixMain.exe: its Main runs through AppDomain.ExecuteAssembly
	/// (MF's services for the program folder, the splash, FormMain.Init on the shipped resources/,
	/// Application.Run). MF is a once-per-domain singleton that ends the process on a second start or
	/// on a restart, and its window stays open until the process ends. Main takes the folder from the
	/// command line (here the test host's), so MF's services for the test's program folder are made
	/// first, on the same thread; Main's own call then finds them made.
	/// The program's statics (MF, the error handler, the synchronizing control, the translators, the
	/// data views) stay in its domain, away from the other test classes. A test's body is a lambda
	/// without captures (its class is serializable) that runs in the program's domain; P holds the
	/// steps a user takes there.
	/// </summary>
	public sealed class ProgramFixture
	{
		readonly ProgramDriver driver;

		public ProgramFixture()
		{
			string sOut = Path.GetDirectoryName(typeof(ProgramFixture).Assembly.Location);
			// The program folder lies one level down, so the backup and Temp folders PageUpdate puts
			// beside it stay in this test's folder.
			string sRoot = TestData.NewDir() + "MatrixMain" + Path.DirectorySeparatorChar;
			foreach (string sDir in new[] { "resources", "templates" })
			{
				Directory.CreateDirectory(sRoot + sDir);
				foreach (string sFile in Directory.GetFiles(Path.Combine(sOut, sDir)))
					File.Copy(sFile, sRoot + sDir + Path.DirectorySeparatorChar + Path.GetFileName(sFile));
			}
			// The program's build output (with the test assemblies the lambdas need); the menu loads
			// its pages from <root>/Matrix.Dll: a copy of the loaded assembly resolves to it.
			foreach (string sFile in Directory.GetFiles(sOut))
				File.Copy(sFile, sRoot + Path.GetFileName(sFile));
			File.Copy(sRoot + "Matrix.dll", sRoot + "Matrix.Dll");
			P.SeedFileDb(sRoot);

			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = sRoot;
			setup.ConfigurationFile = sRoot + "MatrixMain.exe.config";
			AppDomain domain = AppDomain.CreateDomain("MatrixMain", null, setup);
			domain.SetData("Root", sRoot);
			domain.SetData("Out", sOut);
			Exception failure = null;
			Thread thread = new Thread(() =>
			{
				try
				{
					domain.DoCallBack(P.CreateServices);
					domain.ExecuteAssembly(sRoot + "MatrixMain.exe");
				}
				catch (Exception ex)
				{
					failure = ex;
				}
			});
			thread.IsBackground = true;
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			driver = (ProgramDriver)domain.CreateInstanceAndUnwrap(typeof(ProgramDriver).Assembly.FullName, typeof(ProgramDriver).FullName);
			DateTime dtEnd = DateTime.Now.AddSeconds(120);
			while (!driver.Started())
			{
				if (!thread.IsAlive || DateTime.Now > dtEnd)
					throw new Xunit.Sdk.XunitException("MatrixMain did not start: " + failure);
				Thread.Sleep(100);
			}
		}

		/// <summary>Runs a test's body in the program's domain.</summary>
		public void Run(Action body)
		{
			Throw(driver.Run(body, null));
		}

		public void Run<T>(Action<T> body, T arg)
		{
			Throw(driver.Run(body, new object[] { arg }));
		}

		static void Throw(string sFailure)
		{
			if (sFailure != null)
				throw new Xunit.Sdk.XunitException(sFailure);
		}
	}

	/// <summary>Lives in the program's domain: runs a test's body from the start page; failures come back as text.</summary>
	public sealed class ProgramDriver : MarshalByRefObject
	{
		/// <summary>True once the main window shows; notes the page the program started on.</summary>
		public bool Started()
		{
			if (MF.Services == null || !MF.Services.MatrixInitialized || P.Main == null || !P.Main.IsHandleCreated)
				return false;
			return P.Ui(() =>
			{
				if (P.PageAtStart == null && P.Main.Visible)
				{
					P.PageAtStart = P.Nav.CurrentNode.FullNavId;
					P.UserAtStart = MF.Services.UserManager.CurrentUser;
				}
				return P.Main.Visible;
			});
		}

		public string Run(Delegate body, object[] args)
		{
			try
			{
				P.Home();
				body.DynamicInvoke(args);
				return null;
			}
			catch (System.Reflection.TargetInvocationException ex)
			{
				return ex.InnerException.ToString();
			}
			catch (Exception ex)
			{
				return ex.ToString();
			}
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}

	/// <summary>The user's steps in the running program; the UI parts run on its UI thread.</summary>
	public static class P
	{
		public static string PageAtStart;
		public static string UserAtStart;

		public static FormMain Main
		{
			get { return MF.Services.FormMain as FormMain; }
		}

		public static NavigationController Nav
		{
			get { return MF.Services.NavigationController; }
		}

		public static PmDataView Setup
		{
			get { return MF.Services.PmDataViewForSetup; }
		}

		/// <summary>
		/// The data the program finds at its start: the FileDB holds a file it can't read and the
		/// system data with the user to log on at the start, the backup folder an older and a newer
		/// backup of the machine's data.
		/// </summary>
		public static void SeedFileDb(string sRoot)
		{
			string sStage = TestData.NewDir();
			string sMachineDir = Path.Combine(sStage, "FileDB.xml", "PmMachine");
			Directory.CreateDirectory(sMachineDir);
			Directory.CreateDirectory(sRoot + "FileDB.Backups");
			foreach (string sBackup in new[] { "20000101T000000", "20100101T000000" })
			{
				string sType = sBackup.StartsWith("2010") ? "Newest backup" : "Oldest backup";
				File.WriteAllText(Path.Combine(sMachineDir, "T.dat"),
					"H: Category(\"Machine\")\r\nH: Type(\"\")\r\nD:Machine.MachineType=\"" + sType + "\";\r\n");
				ZipUtils.WriteDir2ZipFile(Path.Combine(sStage, "FileDB.xml"), sRoot + "FileDB.Backups" + Path.DirectorySeparatorChar + sBackup + "_FileDb.zip");
			}
			Directory.CreateDirectory(sRoot + Path.Combine("FileDB.xml", "PmMachine"));
			File.WriteAllText(sRoot + Path.Combine("FileDB.xml", "PmMachine", "T.dat"), "<broken");
			Directory.CreateDirectory(sRoot + Path.Combine("FileDB.xml", "PmSystem"));
			File.WriteAllText(sRoot + Path.Combine("FileDB.xml", "PmSystem", "T.dat"),
				"H: Category(\"System\")\r\nH: Type(\"\")\r\nD:System.AutoUserLogOnName=\"admin\";\r\n");
		}

		/// <summary>
		/// Main's first step with the test's program folder, on Main's thread; the user answers the
		/// start's offer to restore the FileDB with OK.
		/// </summary>
		public static void CreateServices()
		{
			MF.Create_MF_Services((string)AppDomain.CurrentDomain.GetData("Root"));
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += (s, e) =>
			{
				foreach (Form form in OpenForms())
				{
					Button ok = form.Modal && form.Text == "MatrixMain" ? FindButton(form, DialogResult.OK) : null;
					if (ok != null)
					{
						ok.PerformClick();
						timer.Dispose();
					}
				}
			};
			timer.Start();
		}

		public static T Ui<T>(Func<T> step)
		{
			T result = default(T);
			Exception failure = null;
			IAsyncResult ar = Main.BeginInvoke(new MethodInvoker(() =>
			{
				try { result = step(); }
				catch (Exception ex) { failure = ex; }
			}));
			if (!ar.AsyncWaitHandle.WaitOne(60000))
				throw new TimeoutException("UI step did not end");
			Main.EndInvoke(ar);
			if (failure != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
			return result;
		}

		public static void Ui(Action step)
		{
			Ui(() => { step(); return 0; });
		}

		public static void WaitFor(Func<bool> condition, string sWhat)
		{
			DateTime dtEnd = DateTime.Now.AddSeconds(20);
			while (!Ui(condition))
			{
				Assert.True(DateTime.Now < dtEnd, "Timed out waiting for " + sWhat);
				Thread.Sleep(50);
			}
		}

		/// <summary>
		/// Each test starts on the start page with admin logged on, no dialog open and the data as
		/// saved (a page left with changes asks whether to keep them: No).
		/// </summary>
		public static void Home()
		{
			Answering(() =>
			{
				while (Nav.IsNavigationSuspended)
					Nav.ShowDialogEnd(true);
				MF.Services.UserManager.UserLogOn("admin", "");
				Nav.NavigateTo("Start");
				if (Setup.IsAnyDirty())
					Setup.LoadAll();
			}, DialogResult.No);
			ErrorFiles = Directory.GetFiles(MF.Services.LogDir.FullName, "*_Exception.txt").Length;
		}

		static int ErrorFiles;

		/// <summary>An error shows as the program's exception box (a dialog page) and a file.</summary>
		public static void AssertNoError()
		{
			Thread.Sleep(300);
			string sDialog = Ui(() => !Nav.IsNavigationSuspended ? null : Dialog() != null ? Dialog().MessageBoxText : "a dialog");
			Assert.Null(sDialog);
			Assert.Equal(ErrorFiles, Directory.GetFiles(MF.Services.LogDir.FullName, "*_Exception.txt").Length);
		}

		/// <summary>As the task bar does: the navigation controller goes to a full nav id.</summary>
		public static Control Navigate(string sFullNavId)
		{
			return Ui(() =>
			{
				Nav.NavigateTo(sFullNavId);
				return Nav.CurrentNode.Navigatable as Control;
			});
		}

		public static Control Find(Control parent, string sName)
		{
			Control[] found = parent.Controls.Find(sName, true);
			Assert.True(found.Length == 1, sName + " not found");
			return found[0];
		}

		/// <summary>Types a value into a page's field (a PmEdit).</summary>
		public static void Type(Control page, string sName, string sValue)
		{
			((de.dordato.pm.winforms.PmEdit)Find(page, sName)).SetValue(0, sValue);
		}

		/// <summary>Keys as the program gets them from the keyboard: posted to the focused window, its message loop takes them.</summary>
		public static void Press(Control focused, params Keys[] keys)
		{
			Ui(() =>
			{
				foreach (Keys key in keys)
					foreach (de.dordato.util.Win32.ApiCalls.WM msg in new[] { de.dordato.util.Win32.ApiCalls.WM.KEYDOWN, de.dordato.util.Win32.ApiCalls.WM.KEYUP })
						de.dordato.util.Win32.ApiCalls.PostMessage(focused.Handle, (int)msg, (IntPtr)(int)key, IntPtr.Zero);
			});
		}

		public static void Click(Control parent, string sName)
		{
			((Button)Find(parent, sName)).PerformClick();
		}

		public static PageMessageBox Dialog()
		{
			foreach (Control control in Nav.NavigatableContainer.Controls)
				if (control is PageMessageBox && control.Visible)
					return (PageMessageBox)control;
			return null;
		}

		static Form[] OpenForms()
		{
			List<Form> forms = new List<Form>();
			foreach (Form form in Application.OpenForms)
				forms.Add(form);
			return forms.ToArray();
		}

		/// <summary>The button of a box for an answer: the program's boxes name them, Mono's label them.</summary>
		static Button FindButton(Control parent, DialogResult answer)
		{
			foreach (Control control in parent.Controls)
			{
				Button button = control as Button;
				if (button != null && button.Visible && (button.Text == answer.ToString()
					|| string.Equals(button.Name, "flexButton" + answer, StringComparison.OrdinalIgnoreCase)))
					return button;
				button = FindButton(control, answer);
				if (button != null)
					return button;
			}
			return null;
		}

		/// <summary>
		/// Runs a step on the UI thread; the modal boxes it opens are answered in turn as a user
		/// clicks (the last answer for any further box). Gives the boxes' texts.
		/// </summary>
		public static List<string> Answering(Action step, params DialogResult[] answers)
		{
			return Ui(() =>
			{
				List<string> texts = new List<string>();
				// a box is answered once per showing (a page may show the same box again)
				HashSet<Form> answered = new HashSet<Form>();
				EventHandler hidden = (s, e) => answered.Remove((Form)s);
				Timer timer = new Timer();
				timer.Interval = 100;
				timer.Tick += (s, e) =>
				{
					foreach (Form form in OpenForms())
					{
						Button button = form.Visible && form.Modal && !answered.Contains(form)
							? FindButton(form, answers[Math.Min(texts.Count, answers.Length - 1)]) : null;
						if (button != null)
						{
							answered.Add(form);
							form.VisibleChanged -= hidden;
							form.VisibleChanged += hidden;
							FormMessageBoxWithTimeout box = form as FormMessageBoxWithTimeout;
							texts.Add(box != null ? box.MessageBoxText : form.Text);
							button.PerformClick();
						}
					}
				};
				timer.Start();
				try
				{
					step();
				}
				finally
				{
					timer.Dispose();
					foreach (Form form in OpenForms())
						form.VisibleChanged -= hidden;
				}
				return texts;
			});
		}
	}

	[CollectionDefinition("Program")]
	public class ProgramCollection : ICollectionFixture<ProgramFixture>
	{
	}

	/// <summary>The program's start and the user's first jobs.</summary>
	[Collection("Program")]
	public class ProgramStartTests
	{
		readonly ProgramFixture p;

		public ProgramStartTests(ProgramFixture p)
		{
			this.p = p;
		}

		[Fact]
		public void Start_ShowsHeaderTaskBarAndStartPageWithServicesUp()
		{
			p.Run(() => P.Ui(() =>
			{
				Assert.Equal("Start", P.PageAtStart);
				Assert.IsType<PageMatrixStartPage>(P.Nav.GetNavNodeByFullNavId("Start").Navigatable);
				MatrixHeader header = Assert.IsType<MatrixHeader>(P.Main.Header);
				Assert.True(header.Visible && MF.Services.MatrixTaskBar.Visible);
				Assert.Equal("MatrixMain", P.Main.Text);
				Assert.NotNull(P.Nav.GetNavNodeByFullNavId("Settings").FlexButton);
				Assert.Same(MF.Services.TranslateServiceGeneral, de.dordato.tl.TranslateServiceRegistry.Instance["MatrixGeneral"]);
				Assert.True(MF.Services.MessagingService != null && MF.Services.SystemMessagingService != null);
				Assert.True(Directory.Exists(Path.Combine(MF.Services.ApplicationDir.FullName, "LogFiles")));
				Assert.Equal("admin", P.Setup.GetSelectorValues("User")[0]);
			}));
		}

		/// <summary>The FileDB it can't read is restored from the newest backup (it took the oldest).</summary>
		[Fact]
		public void Start_RestoresTheNewestFileDbBackup()
		{
			p.Run(() => P.Ui(() =>
			{
				Assert.Equal("Newest backup", P.Setup.GetValue("Machine.MachineType", 0));
				Assert.Equal("Newest backup", P.Main.Header.MachineType);
			}));
		}

		/// <summary>The menu's entries that open a page (the hidden ones are opened by their parent page).</summary>
		public static IEnumerable<object[]> Pages()
		{
			System.Xml.XmlDocument menu = new System.Xml.XmlDocument();
			menu.Load(Path.Combine(Path.GetDirectoryName(typeof(P).Assembly.Location), "resources", "MatrixMainStartMenuStructure.xml"));
			foreach (System.Xml.XmlElement element in menu.SelectNodes("//*[@Navigatable and not(@Visible='false')]"))
			{
				string sFullNavId = element.GetAttribute("NavId");
				for (System.Xml.XmlElement parent = (System.Xml.XmlElement)element.ParentNode; parent != menu.DocumentElement; parent = (System.Xml.XmlElement)parent.ParentNode)
					sFullNavId = parent.GetAttribute("NavId") + "/" + sFullNavId;
				yield return new object[] { sFullNavId };
			}
		}

		/// <summary>Every page opens without an error; with the PLC link off, the PLC pages say so instead.</summary>
		[Theory]
		[MemberData(nameof(Pages))]
		public void Navigate_OpensEveryPageOfTheMenu(string sFullNavId)
		{
			p.Run(id =>
			{
				Control page = P.Navigate(id);
				P.Ui(() =>
				{
					if (id.StartsWith("Diagnosis/Pvi/") && MF.Services.PviCom == null)
					{
						Assert.Equal("Die PVI-Schnittstelle ist nicht aktiviert!", P.Dialog().MessageBoxText);
						P.Nav.ShowDialogEnd(true);
					}
					else
					{
						Assert.Equal(id, P.Nav.CurrentNode.FullNavId);
						Assert.True(page != null && page.Visible);
					}
				});
				P.AssertNoError();
			}, sFullNavId);
		}

		/// <summary>
		/// System > Bildschirmreinigung: Start, then leaving the page (which unblocks the input) before
		/// the run ends; the run's end gives no error (it stopped the released block) and shows the
		/// page's box again.
		/// </summary>
		[Fact]
		public void ScreenCleaner_LeftDuringARun_EndsWithoutErrorAndShowsItsBox()
		{
			p.Run(() =>
			{
				Control page = P.Navigate("System/ScreenCleaner");
				// the run's 300 ticks, quicker
				Timer timer = (Timer)typeof(PageScreenCleaner).GetField("timer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(page);
				int nHeight = P.Ui(() => P.Find(page, "flexBox").Height);
				try
				{
					P.Ui(() =>
					{
						timer.Interval = 1;
						P.Click(page, "flexButtonStart");
					});
					P.Navigate("Start");
					P.WaitFor(() => !timer.Enabled, "the run's end");
					P.AssertNoError();
					Assert.Equal(nHeight, P.Ui(() => P.Find(page, "flexBox").Height));
				}
				finally
				{
					P.Ui(() => timer.Interval = 100);
				}
			});
		}

		/// <summary>
		/// The PLC link as shipped (the driver's stand-in and its simulated PLC): Watch > Hinzufügen, the
		/// PLC's counter checked on the select page, OK; the watch list shows its value and follows the PLC.
		/// </summary>
		[Fact]
		public void Watch_AddsAPlcVariableAndFollowsItsValue()
		{
			p.Run(() =>
			{
				Control page = P.Navigate("Diagnosis/Pvi/Watch");
				P.Ui(() => P.Click(page, "matrixButtonAddParam"));
				Control select = P.Ui(() => P.Nav.CurrentNode.Navigatable as Control);
				ListView variables = P.Ui(() => (ListView)P.Find(select, "pmListView"));
				Func<ListView, ListViewItem> counter = list =>
				{
					foreach (ListViewItem item in list.Items)
						foreach (ListViewItem.ListViewSubItem subItem in item.SubItems)
							if (subItem.Text == "gCounter")
								return item;
					return null;
				};
				P.WaitFor(() => counter(variables) != null, "the PLC's variables");
				P.Ui(() =>
				{
					counter(variables).Checked = true;
					P.Click(select, "matrixButtonOK");
				});
				ListView watch = P.Ui(() => (ListView)P.Find(page, "listViewIoList"));
				P.WaitFor(() => watch.Items.Count == 1 && counter(watch) != null && counter(watch).SubItems[5].Text != "", "gCounter's value");
				long nFirst = long.Parse(P.Ui(() => counter(watch).SubItems[5].Text));
				P.WaitFor(() => long.Parse(counter(watch).SubItems[5].Text) > nFirst, "the PLC's next count");
				P.AssertNoError();
			});
		}

		/// <summary>As PageUserLogOnDialog does: a wrong password is refused, admin's is taken; then log off.</summary>
		[Fact]
		public void LogOn_AdminThroughTheLogOnPage_ThenLogOff()
		{
			p.Run(() =>
			{
				P.Navigate("User/UserLogOff");
				Control page = P.Navigate("User/UserLogOn/admin");
				P.Ui(() =>
				{
					Assert.Equal("", MF.Services.UserManager.CurrentUser);
					P.Type(page, "pmEditPassword", "wrong");
					P.Click(page, "matrixButtonLogOn");
					Assert.Equal("", MF.Services.UserManager.CurrentUser);
					Assert.Equal("Falsches Passwort - Anmeldung abgelehnt", P.Dialog().MessageBoxText);
					P.Click(P.Dialog(), "matrixButton3");
					Assert.False(P.Nav.IsNavigationSuspended);

					P.Type(page, "pmEditPassword", "");
					P.Click(page, "matrixButtonLogOn");
					Assert.Equal("admin", MF.Services.UserManager.CurrentUser);
					Assert.Equal(MF.Services.UserManager.CurrentUserDisplayName, P.Main.Header.User);
					Assert.Contains("Administrator", P.Main.Header.User);
				});
				P.Navigate("User/UserLogOff");
				P.Ui(() => Assert.Equal("", MF.Services.UserManager.CurrentUser));
				P.AssertNoError();
			});
		}

		/// <summary>
		/// A password typed into the log-on page's field and ended with Return (or Tab) logs
		/// on once with that text: a wrong one is refused once, the right one is taken; no jump to
		/// Herunterfahren, and the task bar is enabled again after the box.
		/// </summary>
		[Fact]
		public void LogOn_TypedPassword_RunsOnceWithTheTypedText()
		{
			p.Run(() =>
			{
				string sOld = P.Ui(() => P.Setup.GetValue("User[admin].Password", 0));
				P.Ui(() => P.Setup.SetValue("User[admin].Password", 0, P.Setup.PmConversion.Encrypt("pw")));
				try
				{
					P.Navigate("User/UserLogOff");
					Control page = P.Navigate("User/UserLogOn/admin");
					Control field = P.Ui(() => ((de.dordato.pm.winforms.PmEdit)P.Find(page, "pmEditPassword")).EditFields[0]);
					int nLogOns = 0;
					P.Ui(() => ((Button)P.Find(page, "matrixButtonLogOn")).Click += (s, e) => nLogOns++);
					foreach (Keys end in new[] { Keys.Return, Keys.Tab })
					{
						P.Press(field, Keys.W, Keys.R, Keys.O, Keys.N, Keys.G);
						P.WaitFor(() => field.Text == "wrong", "the typed password");
						P.Press(field, end);
						P.WaitFor(() => P.Dialog() != null, "the refusal");
						Thread.Sleep(300);
						P.Ui(() =>
						{
							Assert.Equal(1, nLogOns);
							Assert.Equal("Falsches Passwort - Anmeldung abgelehnt", P.Dialog().MessageBoxText);
							P.Click(P.Dialog(), "matrixButton3");
							Assert.True(MF.Services.MatrixTaskBar.Enabled);
							nLogOns = 0;
						});
					}
					P.Press(field, Keys.P, Keys.W);
					P.WaitFor(() => field.Text == "pw", "the typed password");
					P.Press(field, Keys.Return);
					P.WaitFor(() => MF.Services.UserManager.CurrentUser == "admin", "the log-on");
					P.AssertNoError();
					P.Ui(() => Assert.Equal(1, nLogOns));
					P.Ui(() => Assert.NotSame(P.Nav.GetNavNodeByNavId("ShutDown"), P.Nav.CurrentNode));
				}
				finally
				{
					P.Ui(() => P.Setup.SetValue("User[admin].Password", 0, sOld));
				}
			});
		}

		/// <summary>The language menu switches the shell to English and back.</summary>
		[Fact]
		public void Language_SwitchesToEnglishAndBack()
		{
			p.Run(() =>
			{
				P.Navigate("User/Language/en");
				P.WaitFor(() => P.Nav.GetNavNodeByFullNavId("Settings").FlexButton.Text == "Settings", "the English task bar");
				P.Ui(() => Assert.Equal("en", MF.Services.TranslateServiceGeneral.CurrentLocales[0]));
				P.Navigate("User/Language/de");
				P.WaitFor(() => P.Nav.GetNavNodeByFullNavId("Settings").FlexButton.Text == "Einstellungen", "the German task bar");
				P.AssertNoError();
			});
		}

		/// <summary>
		/// A setting edited on PageGeneralSettings and saved with its OK is read back by a new data
		/// manager on the same FileDB, as at the next start.
		/// </summary>
		[Fact]
		public void Setting_EditedSavedWithOk_IsKeptForTheNextStart()
		{
			p.Run(() =>
			{
				Control page = P.Navigate("Settings/GeneralSettings");
				P.Ui(() =>
				{
					P.Type(page, "pmEditSerialNr", "SN-4711");
					Assert.True(P.Setup.IsDirty("Machine"));
					P.Click(page, "matrixButtonOk");
					Assert.False(P.Setup.IsDirty("Machine"));
					Assert.Equal("Start", P.Nav.CurrentNode.FullNavId);
				});
				P.AssertNoError();

				PmDataManager manager = new PmDataManager();
				manager.InitForFileDb(MF.Services.FileDbDir.FullName, MF.Services.FileDbSystemDir.FullName);
				foreach (string sModel in new[] { "MatrixPmDataModel.xml", "MatrixMainPmDataModel.xml" })
					manager.AddModelXmlFile(Path.Combine(MF.Services.ResourceDir.FullName, sModel));
				manager.LoadDataModel();
				manager.AddPresetXmlFile(Path.Combine(MF.Services.ResourceDir.FullName, "MatrixMainPresets.xml"));
				PmFactory factory = new PmFactory();
				factory.AddPmDataManager("MatrixPmDataManager", manager);
				factory.CreatePmDataViewport("SetupViewport", "MatrixPmDataManager", "");
				PmDataView view = new PmDataView();
				view.PmDataViewName = "NextStart";
				try
				{
					view.InitDistributed(factory, "SetupViewport", "MatrixPmDataManager");
					view.LoadAll();
					Assert.Equal("SN-4711", view.GetValue("Machine.SerialNr", 0));
				}
				finally
				{
					PmDataView.RemoveDataView("NextStart");
				}
			});
		}

		/// <summary>
		/// Cancel on a changed page asks before discarding: "Abbruch" (with the menu's F-keys) keeps
		/// the page and its change (it answered OK and discarded), OK discards and leaves.
		/// </summary>
		[Fact]
		public void Cancel_OnAChangedPage_AsksBeforeDiscarding()
		{
			p.Run(() =>
			{
				Control page = P.Navigate("Settings/GeneralSettings");
				P.Ui(() =>
				{
					string sSaved = P.Setup.GetValue("Machine.SerialNr", 0);
					P.Type(page, "pmEditSerialNr", "SN-unsaved");
					P.Click(page, "matrixButtonCancel");
					Assert.Equal("Wollen Sie die Änderungen wirklich verwerfen?", P.Dialog().MessageBoxText);
					P.Click(P.Dialog(), "matrixButton2");
					Assert.False(P.Nav.IsNavigationSuspended);
					Assert.Equal("Settings/GeneralSettings", P.Nav.CurrentNode.FullNavId);
					Assert.Equal("SN-unsaved", P.Setup.GetValue("Machine.SerialNr", 0));

					P.Click(page, "matrixButtonCancel");
					P.Click(P.Dialog(), "matrixButton3");
					Assert.Equal("Start", P.Nav.CurrentNode.FullNavId);
					Assert.Equal(sSaved, P.Setup.GetValue("Machine.SerialNr", 0));
				});
				P.AssertNoError();
			});
		}

		/// <summary>
		/// Discarding on Administration with no licence id reloads the values, and the reload's
		/// licence check shows its message; once that is answered the page is left with no dialog open.
		/// </summary>
		[Fact]
		public void Cancel_OnAdministrationWithNoLicenceId_DiscardsAfterTheLicenceMessage()
		{
			p.Run(() =>
			{
				Control page = P.Navigate("System/Administration");
				P.Ui(() =>
				{
					Assert.Equal("", P.Setup.GetValue("System.LicenceId", 0));
					P.Type(page, "pmEditDebugVerbosityLevel", "3");
					P.Click(page, "matrixButtonCancel");
					P.Click(P.Dialog(), "matrixButton3");
					Assert.Equal("Der Lizenz-ID muss mindestens 6-stellig sein.", P.Dialog().MessageBoxText);
					P.Click(P.Dialog(), "matrixButton3");
					Assert.Null(P.Dialog());
					Assert.False(P.Nav.IsNavigationSuspended);
					Assert.True(MF.Services.MatrixTaskBar.Enabled);
					Assert.Equal("Start", P.Nav.CurrentNode.FullNavId);
					Assert.False(P.Setup.IsDirty("System"));
				});
				P.AssertNoError();
			});
		}
	}

	/// <summary>The task bar's hot keys and favourites.</summary>
	[Collection("Program")]
	public class ProgramTaskBarTests
	{
		readonly ProgramFixture p;

		public ProgramTaskBarTests(ProgramFixture p)
		{
			this.p = p;
		}

		/// <summary>F1 is Keys.F1 (it gave F2); digits stand for themselves.</summary>
		[Theory]
		[InlineData("F1", Keys.F1)]
		[InlineData("5", Keys.D5)]
		public void HotKey_GivesItsKey(string sHotKey, Keys key)
		{
			Assert.Equal((int)key, MatrixTaskBar.GetKeyDataFromHotKey(sHotKey));
		}

		/// <summary>
		/// A favourite whose page is disabled is removed when chosen, and the one added after it is
		/// renumbered (it parsed the page's title as a number); adding a favourite twice removes it.
		/// </summary>
		[Fact]
		public void Favorites_DisabledPageIsRemovedAndTheOthersRenumbered()
		{
			p.Run(() =>
			{
				P.Navigate("System/Administration");
				P.Navigate("Extras/FavoritesAdd");
				P.Navigate("Settings/GeneralSettings");
				P.Navigate("Extras/FavoritesAdd");
				P.Ui(() =>
				{
					Assert.Equal("Favorite1", Favorite("System/Administration").GetProperty("NavId"));
					Assert.Equal("Favorite2", Favorite("Settings/GeneralSettings").GetProperty("NavId"));
					NavNode administration = P.Nav.GetNavNodeByFullNavId("System/Administration");
					administration.PutProperty("Enabled", "false");
					try
					{
						P.Nav.NavigateTo(Favorite("System/Administration").FullNavId);
					}
					finally
					{
						administration.PutProperty("Enabled", "true");
					}
					Assert.Equal("Settings/GeneralSettings", P.Nav.CurrentNode.FullNavId);
					Assert.Null(Favorite("System/Administration"));
					Assert.Equal("Favorite1", Favorite("Settings/GeneralSettings").GetProperty("NavId"));

					P.Nav.NavigateTo("Extras/FavoritesAdd");
					Assert.Null(Favorite("Settings/GeneralSettings"));
				});
				P.AssertNoError();
			});
		}

		static NavNode Favorite(string sTargetFullNavId)
		{
			foreach (NavNode node in P.Nav.GetNavNodeByFullNavId("Extras").ChildNodes)
				if (node.GetProperty("TargetFullNavId") == sTargetFullNavId)
					return node;
			return null;
		}

		/// <summary>
		/// In a menu whose entries are all disabled, Up and Down come back (they looped for ever) and
		/// an entry's hot key runs nothing, so the menu stays open.
		/// </summary>
		[Fact]
		public void Menu_EveryEntryDisabled_ArrowKeysComeBackAndHotKeysRunNothing()
		{
			p.Run(() =>
			{
				NavNode[] entries = P.Ui(() => P.Nav.GetNavNodeByFullNavId("Settings").VisibleChildNodes);
				MatrixMenu menu = P.Ui(() =>
				{
					foreach (NavNode node in entries)
						node.PutProperty("Enabled", "false");
					MatrixMenu shown = new MatrixMenu();
					shown.Show(MF.Services.MatrixTaskBar, entries, System.Drawing.Point.Empty, P.Main.RectangleToScreen(P.Main.ClientRectangle), "", false);
					return shown;
				});
				try
				{
					P.Press(P.Find(menu, "flexPanel"), Keys.Down, Keys.Up, Keys.D1);
					P.Ui(() =>
					{
						Assert.True(menu.Visible);
						Assert.Equal("Start", P.Nav.CurrentNode.FullNavId);
					});
				}
				finally
				{
					P.Ui(() =>
					{
						foreach (NavNode node in entries)
							node.PutProperty("Enabled", "true");
						menu.Dispose();
					});
				}
			});
		}
	}

	/// <summary>Online activation goes to the licence server's client, which refuses here.</summary>
	[Collection("Program")]
	public class ProgramActivationTests
	{
		readonly ProgramFixture p;

		public ProgramActivationTests(ProgramFixture p)
		{
			this.p = p;
		}

		/// <summary>The page's button, its question answered Yes: the refusal is shown, nothing is activated.</summary>
		[Fact]
		public void OnlineActivation_IsRefusedAndThePageShowsTheRefusal()
		{
			p.Run(() =>
			{
				Control page = P.Navigate("System/ProductActivation");
				P.Ui(() => P.Type(page, "pmEditOnlineActivationCustomerName", "Test Customer"));
				List<string> boxes = P.Answering(() => P.Click(page, "matrixButtonActivate"), DialogResult.Yes, DialogResult.OK);
				Assert.Equal(2, boxes.Count);
				Assert.StartsWith("Dieses System hat noch keine Matrix-Lizenz.", boxes[0]);
				Assert.StartsWith("Ein Fehler trat bei der Produkt-Aktivierung auf.", boxes[1]);
				Assert.Contains("Activation refused", boxes[1]);
				P.Ui(() =>
				{
					Assert.Equal("", P.Setup.GetValue("System.ActivationCode", 0));
					Assert.Equal("", P.Setup.GetValue("System.MatrixLicence", 0));
					Assert.False(MF.Services.IsLocalMessageAppearance);
				});
				P.AssertNoError();
			});
		}
	}

	/// <summary>The host's facts through the WMI stand-in.</summary>
	[Collection("Program")]
	public class ProgramHostTests
	{
		readonly ProgramFixture p;

		public ProgramHostTests(ProgramFixture p)
		{
			this.p = p;
		}

		static Version Kernel()
		{
			string sRelease = File.ReadAllText("/proc/sys/kernel/osrelease");
			System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(sRelease, @"^(\d+)\.(\d+)(?:\.(\d+))?");
			return new Version(int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value), match.Groups[3].Success ? int.Parse(match.Groups[3].Value) : 0);
		}

		/// <summary>This machine's operating system as OsInfo reads it.</summary>
		[Fact]
		public void OsInfo_ReadsThisMachine()
		{
			Assert.Equal(Kernel(), de.dordato.util.OsInfo.Version);
			Assert.Contains(de.dordato.util.OsInfo.Caption, File.ReadAllText("/etc/os-release"));
			Assert.Equal(Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit", de.dordato.util.OsInfo.OsArchitecture);
			Assert.Equal("", de.dordato.util.OsInfo.ServicePack);
		}

		/// <summary>The version checks compare major and minor with each Windows version's.</summary>
		[Theory]
		[InlineData("IsGreaterThanWin7", 6, 1)]
		public void OsInfo_VersionCheck(string sCheck, int nMajor, int nMinor)
		{
			Version kernel = Kernel();
			bool bExpected = kernel.Major > nMajor || kernel.Major == nMajor && kernel.Minor > nMinor;
			Assert.Equal(bExpected, typeof(de.dordato.util.OsInfo).GetProperty(sCheck).GetValue(null));
		}

		/// <summary>
		/// The product code PageAdministration shows comes from the machine's ids: the same at every
		/// computation, another when the ids taking part are changed, the first again afterwards.
		/// </summary>
		[Fact]
		public void ProductCode_FromTheMachinesIds_IsStable()
		{
			p.Run(() =>
			{
				Control page = P.Navigate("System/Administration");
				string sCode = P.Ui(() => ((de.dordato.pm.winforms.PmEdit)P.Find(page, "pmEditProductCode")).GetValue(0));
				// off the page: it checks the licence id on each change of the System data
				P.Home();
				P.Ui(() =>
				{
					Assert.Matches("^[0-9A-F]{15}$", sCode);
					Assert.Equal(sCode, P.Setup.GetValue("System.ProductCode", 0));
					string[] saIds, saCaptions;
					MF.Services.GetHardwareConfig(out saIds, out saCaptions);
					Assert.NotEmpty(saIds);

					// the activation check computes the codes again
					Assert.False(MF.Services.IsLocalMessageAppearance);
					Assert.Equal(sCode, P.Setup.GetValue("System.ProductCode", 0));

					P.Setup.SetValue("System.MacAddrForProductCode", 0, "no such id");
					Assert.False(MF.Services.IsLocalMessageAppearance);
					Assert.NotEqual(sCode, P.Setup.GetValue("System.ProductCode", 0));
					P.Setup.SetValue("System.MacAddrForProductCode", 0, "");
					Assert.False(MF.Services.IsLocalMessageAppearance);
					Assert.Equal(sCode, P.Setup.GetValue("System.ProductCode", 0));
				});
				P.AssertNoError();
			});
		}
	}

	/// <summary>PageUpdate with a manifest in a folder of the test's own.</summary>
	[Collection("Program")]
	public class ProgramUpdateTests
	{
		readonly ProgramFixture p;

		public ProgramUpdateTests(ProgramFixture p)
		{
			this.p = p;
		}

		/// <summary>
		/// An offer of an update for a program: the available and the last compatible version are the
		/// running one's plus an offset on the last part; the zip brings StartDelayed.exe and a new file.
		/// </summary>
		static string Offer(string sName, int nAvailable, int nCompatible)
		{
			Version current = new Version(P.Main.ApplicationVersion);
			string sDir = TestData.NewDir();
			File.WriteAllText(sDir + "Manifest.xml", "<ServerApplicationInfo><ApplicationName>" + sName + "</ApplicationName>"
				+ "<AvailableVersion>" + new Version(current.Major, current.Minor, current.Build, current.Revision + nAvailable) + "</AvailableVersion>"
				+ "<LastCompatibleVersion>" + new Version(current.Major, current.Minor, current.Build, current.Revision + nCompatible) + "</LastCompatibleVersion>"
				+ "<UpdateHints>Neue Funktionen</UpdateHints><UpdateLocation>sub</UpdateLocation><Files><File Name=\"Update.zip\"/></Files></ServerApplicationInfo>");
			string sContent = TestData.NewDir();
			File.Copy(MF.Services.ApplicationDir.FullName + "StartDelayed.exe", sContent + "StartDelayed.exe");
			File.WriteAllText(sContent + "Update.txt", "new version");
			Directory.CreateDirectory(sDir + "sub");
			new ICSharpCode.SharpZipLib.Zip.FastZip().CreateZip(sDir + Path.Combine("sub", "Update.zip"), sContent, true, null);
			return sDir;
		}

		/// <summary>The page's check: the folder typed into its field, saved when it asks (Yes), other boxes OK.</summary>
		static Control Check(string sDir, List<string> boxes)
		{
			Control page = P.Navigate("System/Update");
			boxes.AddRange(P.Answering(() =>
			{
				P.Type(page, "pmEditManifestFileLocation", sDir);
				P.Click(page, "flexButtonLookForNewUpdates");
			}, DialogResult.Yes, DialogResult.OK));
			Assert.Equal("Vor dem Updaten speichern?", boxes[0]);
			return page;
		}

		[Theory]
		[InlineData("MatrixMain", 1, 0, true, false)]
		[InlineData("MatrixMain", 0, 0, false, false)]
		[InlineData("MatrixMain", 2, 1, true, true)]
		[InlineData("OtherProgram", 1, 0, false, false)]
		public void Check_OffersTheInstallOfANewerVersionOfThisProgram(string sName, int nAvailable, int nCompatible, bool bInstall, bool bIncompatible)
		{
			p.Run(args =>
			{
				List<string> boxes = new List<string>();
				Control page = Check(Offer((string)args[0], (int)args[1], (int)args[2]), boxes);
				P.Ui(() =>
				{
					Assert.Equal((string)args[0] == "MatrixMain" ? 1 : 2, boxes.Count);
					if (boxes.Count == 2)
						Assert.Equal("Name der Anwendung ist nicht identisch!", boxes[1]);
					Assert.Equal((bool)args[3], P.Find(page, "flexButtonLoadAndInstall").Enabled);
					string sHints = P.Find(page, "textBoxUpdateHints").Text;
					Assert.Equal((bool)args[4], sHints.StartsWith("Die neue Version ist nicht kompatibel!"));
					Assert.EndsWith("Neue Funktionen", sHints);
				});
				P.AssertNoError();
			}, new object[] { sName, nAvailable, nCompatible, bInstall, bIncompatible });
		}

		/// <summary>
		/// The install as the page's button runs it after its OK, up to the hand-over to
		/// StartDelayed (the button's last step ends this process): the zip unpacked, the program
		/// folder backed up by xcopy. Then StartDelayed as the program starts it: the new files in
		/// the program folder, the data kept.
		/// </summary>
		[Fact]
		public void Install_BacksUpTheProgramAndHandsTheNewFilesToStartDelayed()
		{
			p.Run(() =>
			{
				Control page = Check(Offer("MatrixMain", 1, 0), new List<string>());
				DirectoryInfo program = MF.Services.ApplicationDir;
				string sBin = Path.Combine(program.Parent.FullName, "Temp", "bin");
				string sBackup = Path.Combine(program.Parent.FullName, program.Name + "_" + P.Main.ApplicationVersion);
				string sPath = Environment.GetEnvironmentVariable("PATH");
				Environment.SetEnvironmentVariable("PATH", Path.Combine((string)AppDomain.CurrentDomain.GetData("Out"), "OnPath") + Path.PathSeparator + sPath);
				try
				{
					P.Ui(() =>
					{
						Assert.True(P.Find(page, "flexButtonLoadAndInstall").Enabled);
						FormProgressMonitor monitor = new FormProgressMonitor();
						monitor.Text = "Update";
						monitor.CancelEnabled = false;
						typeof(PageUpdate).GetField("formProgressMonitor", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(page, monitor);
						System.Reflection.MethodInfo update = typeof(PageUpdate).GetMethod("UpdateSystem", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
						ThreadPool.QueueUserWorkItem(o => update.Invoke(page, new object[] { o }));
						Assert.Equal(DialogResult.OK, monitor.ShowDialog(page.TopLevelControl));
					});
				}
				finally
				{
					Environment.SetEnvironmentVariable("PATH", sPath);
				}
				Assert.True(File.Exists(Path.Combine(sBin, "StartDelayed.exe")) && File.Exists(Path.Combine(sBin, "Update.txt")));
				Assert.False(File.Exists(Path.Combine(program.Parent.FullName, "Temp", "Update.zip")));
				Assert.True(File.Exists(Path.Combine(sBackup, "MatrixMain.exe")));
				Assert.True(File.Exists(Path.Combine(sBackup, "resources", "MatrixMainStartMenuStructure.xml")));
				Assert.True(Directory.Exists(Path.Combine(sBackup, "FileDB.xml")));

				System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo(Path.Combine(sBin, "StartDelayed.exe"),
					"\"" + program.FullName + "StartDelayed.exe\" 0 -C=Update -US=\"" + sBin + "\" -UT=\"" + program.FullName.TrimEnd(Path.DirectorySeparatorChar) + "\"");
				start.UseShellExecute = false;
				using (System.Diagnostics.Process startDelayed = System.Diagnostics.Process.Start(start))
				{
					Assert.True(startDelayed.WaitForExit(60000));
					Assert.Equal(0, startDelayed.ExitCode);
				}
				Assert.Equal("new version", File.ReadAllText(program.FullName + "Update.txt"));
				Assert.False(File.Exists(Path.Combine(sBackup, "Update.txt")));
				Assert.True(Directory.Exists(program.FullName + "FileDB.xml"));
				P.AssertNoError();
			});
		}
	}

	/// <summary>The timing log, the log browser's filter and its headers.</summary>
	[Collection("Program")]
	public class ProgramLogTests
	{
		readonly ProgramFixture p;

		public ProgramLogTests(ProgramFixture p)
		{
			this.p = p;
		}

		/// <summary>
		/// A filter line added without a name is kept as "New Filter", its verbosity 30 hides the (Normal)
		/// entry; the clear button and "Filter löschen" leave no filter and show every entry again.
		/// </summary>
		[Fact]
		public void LogBrowser_ClearingAnUnnamedFilter_ShowsEveryEntry()
		{
			p.Run(() =>
			{
				Control page = P.Navigate("Diagnosis/LogBrowser");
				ListView list = P.Ui(() => (ListView)P.Find(page, "pmListViewLog"));
				Control panel = P.Ui(() => P.Find(page, "flowLayoutPanelFilter"));
				Func<MenuItem> lifeCycle = () =>
				{
					foreach (MenuItem function in panel.ContextMenu.MenuItems[0].MenuItems)
						foreach (MenuItem value in function.MenuItems)
							if (function.Text == "Event" && value.Text == "LifeCycle")
								return value;
					return null;
				};
				int nAll = 0;
				P.WaitFor(() => (nAll = list.Items.Count) > 0 && lifeCycle() != null, "the entries and their analysis");
				P.Ui(() =>
				{
					Assert.Equal(de.dordato.logging.LogVerbosity.Normal, MF.Services.LogService["Debug"].WriteVerbosity);
					lifeCycle().PerformClick();
					Assert.Equal("New Filter", ((de.dordato.pm.winforms.PmEdit)P.Find(page, "pmEditFilterName")).GetValue(0));
				});
				P.Ui(() => P.Type(page, "pmEditVerbosity", "30"));
				P.WaitFor(() => list.Items.Count == 0, "no entry above verbosity 30");
				P.Ui(() => P.Click(page, "flexButtonClearFilter"));
				P.WaitFor(() => list.Items.Count == nAll && panel.Controls.Count == 0, "every entry");

				P.Ui(() => lifeCycle().PerformClick());
				P.WaitFor(() => list.Items.Count == 0, "the filter again");
				P.Ui(() => P.Click(page, "flexButtonDeleteFilterName"));
				P.WaitFor(() => list.Items.Count == nAll && panel.Controls.Count == 0, "every entry");
				P.Ui(() => Assert.DoesNotContain("New Filter", P.Setup.GetSelectorValues("System.Logging[All].Filter")));
				P.AssertNoError();
			});
		}

		/// <summary>The log browser's column headers follow the language.</summary>
		[Fact]
		public void LogBrowser_HeadersFollowTheLanguage()
		{
			p.Run(() =>
			{
				Control page = P.Navigate("Diagnosis/LogBrowser");
				ListView list = P.Ui(() => (ListView)P.Find(page, "pmListViewLog"));
				P.Navigate("User/Language/en");
				P.WaitFor(() => list.Columns[0].Text == "Time" && list.Columns[1].Text == "Contents", "the English headers");
				P.Navigate("User/Language/de");
				P.WaitFor(() => list.Columns[0].Text == "Zeit" && list.Columns[1].Text == "Inhalt", "the German headers");
			});
		}
	}

	/// <summary>Diagnose > Leistungsmonitor with the shipped configuration.</summary>
	[Collection("Program")]
	public class ProgramPerformanceMonitorTests
	{
		readonly ProgramFixture p;

		public ProgramPerformanceMonitorTests(ProgramFixture p)
		{
			this.p = p;
		}

		/// <summary>The shipped instance is listed; Diagnose > Start measures, Stop writes its CSV.</summary>
		[Fact]
		public void ShippedInstance_MeasuresAndWritesItsCsv()
		{
			p.Run(() =>
			{
				Control page = P.Navigate("Diagnosis/PerformanceMonitor");
				P.Ui(() => Assert.Equal("MatrixMain", ((ListView)P.Find(page, "listView_Instances")).Items[0].Text));
				P.Ui(() => ((FlexTabControl)P.Find(page, "flexTabControlSubGuis")).SelectedTabPageId = "Diagnostic");
				ListView diag = P.Ui(() => (ListView)P.Find(page, "listView_Diag"));
				P.WaitFor(() => diag.Items.Count == 3, "the instance and its two counters");
				P.Ui(() => P.Click(page, "flexButton_Start"));
				P.WaitFor(() => diag.Items[0].SubItems[5].Text == "Running" && int.Parse(diag.Items[0].SubItems[7].Text) >= 3, "three records");
				P.Ui(() => P.Click(page, "flexButton_Stop"));
				string[] saCsv = Directory.GetFiles(Path.Combine(MF.Services.PerformanceMonitorDir.FullName, "MatrixMain"), "*_PerformanceData.csv");
				string[] saLines = File.ReadAllLines(Assert.Single(saCsv));
				int nHeader = Array.IndexOf(saLines, "Timespan;Cpu;MemoryMB;CodeMarker;Comment");
				Assert.True(nHeader > 0 && saLines.Length >= nHeader + 4, string.Join("\n", saLines));
				// a record: time, processor time, free memory in MB (more than 0), code marker, comment
				Assert.True(double.Parse(saLines[nHeader + 3].Split(';')[2]) > 0, saLines[nHeader + 3]);
				P.AssertNoError();
			});
		}

		/// <summary>The statistics page lists the ids its filter matches, also for a new filter with as many matches; an unfinished pattern matches none.</summary>
		[Fact]
		public void Statistics_ListTheIdsTheFilterMatches()
		{
			p.Run(() =>
			{
				MF.Services.StatisticalValues["StatsFilter.First"].AddValue(1);
				MF.Services.StatisticalValues["StatsFilter.Second"].AddValue(2);
				Control page = P.Navigate("Diagnosis/PerformanceStats");
				ListView list = P.Ui(() => (ListView)P.Find(page, "pmListView"));
				P.Ui(() => P.Type(page, "pmEditStatId", "StatsFilter.First"));
				P.WaitFor(() => list.Items.Count == 1 && list.Items[0].Text == "StatsFilter.First", "the first id");
				P.Ui(() => P.Type(page, "pmEditStatId", "StatsFilter.Second"));
				P.WaitFor(() => list.Items.Count == 1 && list.Items[0].Text == "StatsFilter.Second", "the second id");
				P.Ui(() => P.Type(page, "pmEditStatId", "StatsFilter.(First"));
				P.WaitFor(() => list.Items.Count == 0, "an empty list");
				P.AssertNoError();
			});
		}
	}

	/// <summary>Windows calls Mono answers with nothing (user32's messages, Windows' auto log-on key).</summary>
	[Collection("Program")]
	public class ProgramWindowsTests
	{
		readonly ProgramFixture p;

		public ProgramWindowsTests(ProgramFixture p)
		{
			this.p = p;
		}

		/// <summary>A double-click on a field sends it Return: editing starts, with touch input on the keyboard.</summary>
		[Fact]
		public void DoubleClickOnField_StartsEditing_WithTouchInputTheKeyboard()
		{
			p.Run(() =>
			{
				Control page = P.Navigate("Settings/GeneralSettings");
				de.dordato.pm.winforms.PmEdit edit = (de.dordato.pm.winforms.PmEdit)P.Find(page, "pmEditMachineType");
				// a double-click's first press gives the field the focus
				Action doubleClick = () =>
				{
					edit.NavEditField(0).Focus();
					typeof(Control).GetMethod("OnDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
						.Invoke(edit.NavEditField(0), new object[] { EventArgs.Empty });
				};
				Assert.True(P.Ui(() =>
				{
					doubleClick();
					bool bEditing = edit.NavIsEditing();
					edit.NavEscape();
					return bEditing;
				}));
				Assert.True(P.Ui(() =>
				{
					P.Setup.SetIntValue("System.UseTouchInput", 0, 1);
					doubleClick();
					bool bKeyboard = edit.NavIsEditing() && P.Nav.IsTouchInputActive();
					P.Nav.TouchInput.ProcessKeyPress(new KeyPressEventArgs((char)27));
					P.Setup.SetIntValue("System.UseTouchInput", 0, 0);
					return bKeyboard && !P.Nav.IsTouchInputActive();
				}));
				P.AssertNoError();
			});
		}

		/// <summary>Automatisch anmelden = Ja writes Windows' auto log-on values, Nein resets it.</summary>
		[Fact]
		public void AutoLogin_WritesTheWinlogonKey()
		{
			p.Run(() =>
			{
				Control page = P.Navigate("Settings/AutoLogin");
				P.Ui(() =>
				{
					P.Type(page, "pmEditUserName", "operator");
					P.Type(page, "pmEditPassword", "pw1");
					P.Type(page, "pmEditDomainName", "PLANT");
				});
				P.Answering(() => P.Type(page, "pmEditEnabled", "1"), DialogResult.OK);
				Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Winlogon");
				Assert.Equal("1", key.GetValue("AutoAdminLogon"));
				Assert.Equal("operator", key.GetValue("DefaultUserName"));
				Assert.Equal("pw1", key.GetValue("DefaultPassword"));
				Assert.Equal("PLANT", key.GetValue("DefaultDomainName"));
				// Nein resets AutoAdminLogon, so Ja asks again; Cancel leaves it off
				P.Ui(() => P.Type(page, "pmEditEnabled", "0"));
				Assert.Single(P.Answering(() => P.Type(page, "pmEditEnabled", "1"), DialogResult.Cancel));
				Assert.Equal("0", key.GetValue("AutoAdminLogon"));
				P.AssertNoError();
			});
		}
	}

	/// <summary>The program's further jobs.</summary>
	[Collection("Program")]
	public class ProgramJobTests
	{
		readonly ProgramFixture p;

		public ProgramJobTests(ProgramFixture p)
		{
			this.p = p;
		}

		/// <summary>
		/// Benutzerverwaltung: F9 opens the page for a new user, a name that exists is refused (the box's
		/// OK keeps that page), a new name is created and selected; its full name is edited and saved
		/// with F12; F10 deletes it, and F12 saves the deletion.
		/// </summary>
		[Fact]
		public void UserMgmt_CreatesEditsAndDeletesAUser_ANameThatExistsIsRefused()
		{
			p.Run(() =>
			{
				Control page = P.Navigate("User/UserMgmt");
				P.Ui(() => P.Nav.SendKey(Keys.F9));
				Control create = P.Ui(() => P.Nav.CurrentNode.Navigatable as Control);
				P.Ui(() =>
				{
					Assert.Equal("User/UserMgmt/CreateNewUser", P.Nav.CurrentNode.FullNavId);
					P.Type(create, "pmEditUser", "admin");
					P.Nav.SendKey(Keys.F12);
					Assert.Equal("Der Benutzer existiert bereits", P.Dialog().MessageBoxText);
					P.Click(P.Dialog(), "matrixButton3");
				});
				Thread.Sleep(500);
				// After a log-on with Return the box's OK made a close request (to System/ShutDown)
				P.Ui(() => Assert.Equal("User/UserMgmt/CreateNewUser", P.Nav.CurrentNode.FullNavId));
				P.Ui(() =>
				{
					P.Type(create, "pmEditUser", "op1");
					P.Nav.SendKey(Keys.F12);
					Assert.Equal("User/UserMgmt", P.Nav.CurrentNode.FullNavId);
					Assert.Contains("op1", MF.Services.UserManager.AllUser);
					Assert.Equal("op1", ((de.dordato.pm.winforms.PmEdit)P.Find(page, "pmEditSelectedUser")).GetValue(0));
					P.Type(page, "pmEditFullName", "Operator One");
					P.Nav.SendKey(Keys.F12);
					Assert.False(P.Setup.IsDirty("User"));
					Assert.Equal("Operator One", P.Setup.GetValue("User[op1].FullName", 0));
				});
				P.Navigate("User/UserMgmt");
				P.Ui(() =>
				{
					P.Type(page, "pmEditSelectedUser", "op1");
					P.Nav.SendKey(Keys.F10);
					Assert.Equal("User/UserMgmt/UserDeleteQuestion", P.Nav.CurrentNode.FullNavId);
					P.Nav.SendKey(Keys.F12);
					Assert.Equal("User/UserMgmt", P.Nav.CurrentNode.FullNavId);
					P.Nav.SendKey(Keys.F12);
					Assert.DoesNotContain("op1", MF.Services.UserManager.AllUser);
					Assert.False(P.Setup.IsDirty("User"));
				});
				P.AssertNoError();
			});
		}

		/// <summary>The start logs on the user of System.AutoUserLogOnName (admin in the FileDB it starts with).</summary>
		[Fact]
		public void AutoLogOn_AtTheStart()
		{
			p.Run(() => P.Ui(() =>
			{
				Assert.Equal("admin", P.Setup.GetValue("System.AutoUserLogOnName", 0));
				Assert.Equal("admin", P.UserAtStart);
			}));
		}

		/// <summary>A user whose log-off time has passed since the log-on is logged off by the second timer.</summary>
		[Fact]
		public void AutoLogOff_AfterTheUsersTime()
		{
			p.Run(() =>
			{
				P.Ui(() =>
				{
					P.Setup.SetIntValue("User[admin].AutoLogOffTime", 0, 1);
					typeof(UserManager).GetField("dateTimeLogOn", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
						.SetValue(MF.Services.UserManager, DateTime.Now.AddMinutes(-1));
				});
				P.WaitFor(() => MF.Services.UserManager.CurrentUser == "", "the auto log-off");
				P.Ui(() => P.Setup.SetIntValue("User[admin].AutoLogOffTime", 0, 0));
				P.AssertNoError();
			});
		}

		/// <summary>
		/// Diagnose > Zeitmessung logs the program's start and each log-on, and the entries the program
		/// adds below the page's verbosity, in its list and in the day's Timing_Log.txt, written from the
		/// first start on (the fixture's new folder has no LogFiles/).
		/// </summary>
		[Fact]
		public void TimingLog_LogsTheStartLogOnsAndEntriesBelowItsVerbosity()
		{
			p.Run(() =>
			{
				Control page = P.Navigate("Diagnosis/Timing");
				string sLog = Path.Combine(MF.Services.LogDir.FullName, DateTime.Now.ToString("yyyy-MM-dd") + "_Timing_Log.txt");
				P.Ui(() =>
				{
					MF.Services.UserManager.UserLogOff();
					MF.Services.UserManager.UserLogOn("admin", "");
					Assert.True(MF.Services.TimingLogAddEntry(2, "Test", "kept"));
					P.Type(page, "pmEditVerbosity", "2");
					Assert.False(MF.Services.TimingLogAddEntry(2, "Test", "dropped"));
					P.Type(page, "pmEditVerbosity", "3");
				});
				P.WaitFor(() => File.Exists(sLog) && File.ReadAllText(sLog).Contains("Test - kept"), "the timing log's entry");
				string sText = File.ReadAllText(sLog);
				Assert.Contains("System - MatrixMain V" + P.Main.ApplicationVersion + " gestartet", sText);
				Assert.Contains("CurrentUser - admin logged on", sText);
				Assert.DoesNotContain("dropped", sText);
				ListView list = P.Ui(() => (ListView)P.Find(page, "pmListViewLog"));
				P.Ui(() => Assert.Equal("kept", list.Items[list.Items.Count - 1].SubItems[2].Text));
				P.AssertNoError();
			});
		}

		/// <summary>System > Hilfe takes the help file of the user's language, else the second one, else German.</summary>
		[Fact]
		public void Help_TakesTheHelpFileInTheUsersLanguageOrder()
		{
			p.Run(() =>
			{
				string sHelp = Path.Combine(MF.Services.ResourceDir.FullName, "MatrixMainHelp");
				File.WriteAllText(sHelp + "_de.chm", "");
				File.WriteAllText(sHelp + "_en.chm", "");
				try
				{
					foreach (string[] locales in new[] { new[] { "en", "de" }, new[] { "fr", "en" }, new[] { "fr", "it" } })
					{
						P.Ui(() => P.Setup.SetValues("User[admin].PreferredLocale", locales));
						P.Navigate("System/Help/TOC");
						string sExpected = sHelp + (locales[0] == "en" || locales[1] == "en" ? "_en" : "_de") + ".chm";
						P.Ui(() => Assert.Equal(sExpected, P.Main.HelpProvider.HelpNamespace));
					}
				}
				finally
				{
					File.Delete(sHelp + "_de.chm");
					File.Delete(sHelp + "_en.chm");
				}
				P.AssertNoError();
			});
		}

		/// <summary>A double click on a PVI setting's field opens the mini touch keyboard; its keys type, Enter takes the value.</summary>
		[Fact]
		public void MiniTouchKeyboard_TypesIntoThePviSettingsField()
		{
			p.Run(() =>
			{
				Control page = P.Navigate("Settings/PviSettings");
				P.Ui(() =>
				{
					de.dordato.pm.winforms.PmEdit edit = (de.dordato.pm.winforms.PmEdit)P.Find(page, "pmEditPviTargetStationNumber");
					// the user's double click: a click selects the field, the second one asks for the keyboard
					foreach (string sClick in new[] { "OnClick", "OnDoubleClick" })
						typeof(Control).GetMethod(sClick, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
							.Invoke(edit.EditFields[0], new object[] { EventArgs.Empty });
					de.dordato.pm.winforms.PmMiniTouchKeyboard keypad = de.dordato.pm.winforms.PmMiniTouchKeyboardController.PmMiniTouchKeyboard;
					Assert.True(keypad.Active && keypad.Parent == P.Main && edit.PmMiniTouchKeyboardActive);
					P.Click(keypad, "buttonD4");
					P.Click(keypad, "buttonD2");
					P.Click(keypad, "buttonEnter");
					Assert.Null(keypad.Parent);
					Assert.Equal("42", P.Setup.GetValue("System.PviTargetStationNumber", 0));
					// F11 and the question's OK discard the change (leaving with it asks for a restart)
					P.Nav.SendKey(Keys.F11);
					P.Click(P.Dialog(), "matrixButton3");
					Assert.Equal("2", P.Setup.GetValue("System.PviTargetStationNumber", 0));
				});
				P.AssertNoError();
			});
		}

		/// <summary>
		/// Meldungsversand: with the protocol email and the server setting on this machine, a system
		/// message raised is mailed once its delay has passed (to port 25: a listener of the test), and
		/// again when it is reset.
		/// </summary>
		[Fact]
		public void AlarmMail_ASystemMessageIsMailedToTheServer()
		{
			p.Run(() =>
			{
				System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 25);
				listener.Start();
				try
				{
					Control page = P.Navigate("Settings/ArmSettings");
					P.Ui(() =>
					{
						P.Type(page, "pmEditSmtpServer", "127.0.0.1");
						P.Type(page, "pmEditSendAddr", "hmi@example.com");
						P.Type(page, "pmEditDefaultRecvAddr", "service@example.com");
						P.Type(page, "pmEditDefaultDelay", "0");
						P.Type(page, "pmEditProtocol", "email");
						P.Type(page, "pmEditBody", "{0}");
						MF.Services.SystemMessagingService.CreateActiveMessage("S0002", 5, "{0}=\"Test error\";");
					});
					string sMail = ServeOneMail(listener);
					Assert.Contains("RCPT TO:<service@example.com>", sMail);
					Assert.Contains("S0002 Activated", sMail);
					Assert.Contains("Test error", sMail);
					P.Ui(() => MF.Services.SystemMessagingService.ResetMessage("S0002"));
					Assert.Contains("S0002 Deactivated", ServeOneMail(listener));
				}
				finally
				{
					listener.Stop();
				}
				P.AssertNoError();
			});
		}

		/// <summary>Answers one SMTP session as a mail server does; gives what the client sent.</summary>
		static string ServeOneMail(System.Net.Sockets.TcpListener listener)
		{
			System.Threading.Tasks.Task<System.Net.Sockets.TcpClient> accept = listener.AcceptTcpClientAsync();
			Assert.True(accept.Wait(30000), "no mail came");
			using (System.Net.Sockets.TcpClient client = accept.Result)
			{
				client.ReceiveTimeout = 20000;
				StreamReader reader = new StreamReader(client.GetStream());
				StreamWriter writer = new StreamWriter(client.GetStream());
				writer.AutoFlush = true;
				writer.NewLine = "\r\n";
				writer.WriteLine("220 localhost");
				System.Text.StringBuilder session = new System.Text.StringBuilder();
				bool bData = false;
				for (string sLine = reader.ReadLine(); sLine != null; sLine = reader.ReadLine())
				{
					session.AppendLine(sLine);
					if (bData)
					{
						bData = sLine != ".";
						if (!bData)
							writer.WriteLine("250 queued");
					}
					else if (sLine == "DATA")
					{
						bData = true;
						writer.WriteLine("354 go on");
					}
					else
					{
						writer.WriteLine(sLine == "QUIT" ? "221 bye" : "250 ok");
						if (sLine == "QUIT")
							break;
					}
				}
				return session.ToString();
			}
		}

		/// <summary>
		/// Herunterfahren: Beenden (F10), Beenden und Neustart (F9) and Herunterfahren (F12) each close the
		/// program as it means to (the main form's close, which the test turns down, and MF's timer that
		/// ends the process, which it stops). The restart hands the program to StartDelayed (which the
		/// test ends before its delay is up), the shut-down goes to ShutDown.exe, which records it.
		/// </summary>
		[Fact]
		public void ShutDownPage_FinishRestartAndShutDownCloseTheProgram()
		{
			p.Run(() =>
			{
				string sDir = MF.Services.ApplicationDir.FullName;
				Close(Keys.F10);

				Close(Keys.F9);
				string sStartDelayed = null;
				// its arguments: the program to start again (in this test domain the test host) and the delay in ms
				P.WaitFor(() => (sStartDelayed = StartedFrom(sDir + "StartDelayed.exe")) != null, "StartDelayed");
				Assert.EndsWith("\0" + Application.ExecutablePath + "\010000", sStartDelayed);

				Close(Keys.F12);
				P.WaitFor(() => File.Exists(sDir + "ShutDown.log") && File.ReadAllText(sDir + "ShutDown.log").Contains(" ShutDown /L /Y /T:5"), "ShutDown.exe's record");
				P.AssertNoError();
			});
		}

		/// <summary>Presses a key of the shut-down page; the close it asks for is turned down, MF's end timer stopped.</summary>
		static void Close(Keys key)
		{
			P.Navigate("System/ShutDown");
			P.Ui(() =>
			{
				bool bClosing = false;
				System.ComponentModel.CancelEventHandler refuse = (s, e) =>
				{
					bClosing = MF.Services.IsClosingRegularly;
					e.Cancel = true;
				};
				P.Main.Closing += refuse;
				try
				{
					P.Nav.SendKey(key);
				}
				finally
				{
					P.Main.Closing -= refuse;
				}
				System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
				System.Timers.Timer timerClosing = (System.Timers.Timer)typeof(MF).GetField("timerClosing", flags).GetValue(MF.Services);
				Assert.True(bClosing && timerClosing.Enabled, key + " closes the program");
				timerClosing.Enabled = false;
				typeof(MF).GetField("_IsClosingRegularly", flags).SetValue(MF.Services, false);
			});
		}

		/// <summary>The command line (arguments split by \0) of a process started from the file; the process is ended.</summary>
		static string StartedFrom(string sFile)
		{
			foreach (string sProc in Directory.GetDirectories("/proc"))
			{
				int nPid = 0;
				string sCmdLine = null;
				try
				{
					if (int.TryParse(Path.GetFileName(sProc), out nPid))
						sCmdLine = File.ReadAllText(sProc + "/cmdline").TrimEnd('\0');
				}
				catch (IOException)
				{
				}
				if (sCmdLine != null && sCmdLine.Contains(sFile + "\0"))
				{
					System.Diagnostics.Process.GetProcessById(nPid).Kill();
					return sCmdLine;
				}
			}
			return null;
		}

		/// <summary>Lokalisierung: OK saves the category of the page's fields (it saved "System" for each).</summary>
		[Fact]
		public void Localization_OkSavesThePagesCategory()
		{
			p.Run(() =>
			{
				Control page = P.Navigate("Settings/Localization");
				P.Ui(() =>
				{
					P.Type(page, "pmEdit_SystemLocalizationImeMode_def", "Off");
					P.Nav.SendKey(Keys.F12);
					Assert.False(P.Setup.IsDirty("System"));
				});
				Assert.Contains("PmId=\"System.Localization.ImeMode_def\" Values=\"Off\"",
					File.ReadAllText(Path.Combine(MF.Services.FileDbSystemDir.FullName, "PmSystem", "T.dat")));
				P.AssertNoError();
			});
		}

		/// <summary>
		/// Einheitensystem: at its first showing a format of the model not yet listed takes the first
		/// free row; the rows after a gap stay (it wrote the row after the count of filled rows).
		/// </summary>
		[Fact]
		public void CustomUnitSystem_ANewFormatTakesTheFirstFreeRow()
		{
			p.Run(() =>
			{
				PmNode node = P.Ui(() => P.Setup.GetPmNode("Machine.SerialNr"));
				P.Ui(() =>
				{
					node.PutProperty("Format", "inch.2");
					P.Setup.SetValue("Machine.CustomUnitSystem.SIUnitID", 0, "mm");
					P.Setup.SetValue("Machine.CustomUnitSystem.SIUnitID", 2, "bar");
					typeof(PageCustomUnitSystem).GetField("bFirstTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
						.SetValue(P.Nav.GetNavNodeByFullNavId("Settings/CustomUnitSystem").Navigatable, true);
				});
				try
				{
					P.Navigate("Settings/CustomUnitSystem");
					P.Ui(() =>
					{
						Assert.Equal(new[] { "mm", "inch", "bar", "" }, new[] { P.Setup.GetValue("Machine.CustomUnitSystem.SIUnitID", 0), P.Setup.GetValue("Machine.CustomUnitSystem.SIUnitID", 1),
							P.Setup.GetValue("Machine.CustomUnitSystem.SIUnitID", 2), P.Setup.GetValue("Machine.CustomUnitSystem.SIUnitID", 3) });
						Assert.Equal("inch", P.Setup.GetValue("Machine.CustomUnitSystem.UnitID", 1));
					});
				}
				finally
				{
					P.Ui(() => node.PutProperty("Format", ""));
				}
				P.AssertNoError();
			});
		}
	}
}
