/*
 * Tests of the pm winforms controls, each run against a fresh data view that PmWinformsView builds
 * from the test data files and registers under one fixed name. Every test class calls
 * PmWinformsView.Remove in Dispose, so the next test's Create can register the view under that
 * name again. Most tests run inside WinFormsTest.Run, which hands them a form: they bind a control
 * to a PmId with Bind, drive it through its navigation methods or a NavigationController, and
 * check both the value stored in the view and the text the control shows. Updates that may arrive
 * later are polled for with WinFormsTest.WaitFor or the local Wait, each with a timeout.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using de.dordato.pm.core;
using de.dordato.pm.winforms;
using Xunit;

namespace Tests
{
	/// <summary>
	/// A data view of the tests' own model (data/pmwinforms), built the way FormMain.Init builds
	/// the program's views: manager on a FileDb, PmFactory viewport, view registered by name,
	/// standard units, LoadAll (presets fill the Tool rows).
	/// </summary>
	static class PmWinformsView
	{
		/// <summary>
		/// Key under which Create registers the view; Bind and the selectors find the view through
		/// it, and Remove unregisters it.
		/// </summary>
		public const string Name = "PmWinformsView";

		/// <summary>
		/// Resolves a file in the pmwinforms folder of the test data.
		/// </summary>
		static string Data(string sName)
		{
			return TestData.Path("pmwinforms/" + sName);
		}

		public static PmDataView Create()
		{
			// sDir is joined to the file names without a separator, so it must end with one.
			string sDir = TestData.NewDir();
			PmDataManager pmDataManager = new PmDataManager();
			pmDataManager.InitForFileDb(sDir + "FileDB.xml", sDir + "FileDB.System");
			pmDataManager.AddModelXmlFile(Data("PmWinformsPmDataModel.xml"));
			pmDataManager.LoadDataModel();
			pmDataManager.AddPresetXmlFile(Data("PmWinformsPresets.xml"));

			PmFactory pmFactory = new PmFactory();
			pmFactory.AddPmDataManager("MatrixPmDataManager", pmDataManager);
			// The manager name must match the one given to AddPmDataManager, and the viewport and
			// manager names must match those passed to InitDistributed below.
			pmFactory.CreatePmDataViewport("SetupViewport", "MatrixPmDataManager", "");

			PmDataView pmDataView = new PmDataView();
			pmDataView.PmDataViewName = Name;
			Unit.SetStdUnitsAtPmDataView(pmDataView);
			pmDataView.InitDistributed(pmFactory, "SetupViewport", "MatrixPmDataManager");
			// Per the class summary, LoadAll is where the presets fill the Tool rows, so the data
			// exists only after this call.
			pmDataView.LoadAll();
			return pmDataView;
		}

		public static void Remove()
		{
			// Called from the Dispose of every test class, so the registered view does not outlive
			// its test.
			PmDataView.RemoveDataView(Name);
		}

		/// <summary>A control bound the way the pages' designer code binds it.</summary>
		public static T Bind<T>(Form form, T control, string sPmId) where T : PmControlBase
		{
			// The view name and PmId are set between BeginInit and EndInit, and the control joins
			// the form before EndInit, as the designer code of the pages does it.
			control.BeginInit();
			control.PmDataViewName = Name;
			control.PmId = sPmId;
			control.Size = new Size(300, 30);
			form.Controls.Add(control);
			control.EndInit();
			return control;
		}
	}

	public class PmWinformsEditTests : IDisposable
	{
		public void Dispose()
		{
			PmWinformsView.Remove();
		}

		/// <summary>Selects field 0, starts an edit, types the text and commits it (Enter twice).</summary>
		static void Edit(PmEdit pmEdit, string sText)
		{
			// The asserts after each NavEnter make a failed start or commit show up here rather
			// than as a wrong value later.
			pmEdit.NavSelect(0);
			pmEdit.NavEnter();
			Assert.True(pmEdit.NavIsEditing());
			pmEdit.EditFields[0].Text = sText;
			pmEdit.NavEnter();
			Assert.False(pmEdit.NavIsEditing());
		}

		[Fact]
		public void PmEditShowsTheValueAndWritesAnAcceptedEditBack()
		{
			WinFormsTest.Run(form =>
			{
				PmDataView view = PmWinformsView.Create();
				PmEdit pmEdit = PmWinformsView.Bind(form, new PmEdit(), "Machine.Speed");
				// 250 is the value the test data give Machine.Speed.
				Assert.Equal("250", pmEdit.EditFields[0].Text);

				Edit(pmEdit, "300");
				Assert.Equal("300", view.GetValue("Machine.Speed", 0));
				Assert.Equal("300", pmEdit.EditFields[0].Text);

				// A change made elsewhere in the view reaches the field.
				view.SetValue("Machine.Speed", 0, "42");
				// Polled for up to 5000 ms instead of asserted at once, so a notification that
				// reaches the field later still passes.
				Assert.True(WinFormsTest.WaitFor(() => pmEdit.EditFields[0].Text == "42", 5000));
			});
		}

		/// <summary>
		/// The Format of the model converts both ways: tenths of a millimetre are shown in mm and
		/// the typed mm are stored as tenths.
		/// </summary>
		[Fact]
		public void PmEditFormatsTheShownValueAndConvertsTheTypedOne()
		{
			WinFormsTest.Run(form =>
			{
				PmDataView view = PmWinformsView.Create();
				PmEdit pmEdit = PmWinformsView.Bind(form, new PmEdit(), "Machine.Stroke");
				// The stored value is 125 tenths, shown as 12.5 with the unit mm; typing 30.4
				// stores 304 and shows 30.4mm again.
				Assert.Equal("12.5mm", pmEdit.EditFields[0].Text);

				Edit(pmEdit, "30.4");
				Assert.Equal("304", view.GetValue("Machine.Stroke", 0));
				Assert.Equal("30.4mm", pmEdit.EditFields[0].Text);
			});
		}

		[Theory]
		[InlineData("Machine.Speed", "250", "501")]          // above MaxValue
		[InlineData("Machine.Speed", "250", "fast")]         // not an int
		[InlineData("Machine.Stroke", "12.5mm", "90.1")]     // above MaxValue after the unit conversion
		[InlineData("Machine.Name", "Press", "Press-Brake")] // longer than MaxLength
		public void PmEditRefusesAnEditTheModelRejects(string sPmId, string sShown, string sTyped)
		{
			// In every case the stored value and the shown text must stay as they were; for
			// Stroke, 90.1 mm becomes 901 tenths, which is over the limit.
			WinFormsTest.Run(form =>
			{
				PmDataView view = PmWinformsView.Create();
				PmEdit pmEdit = PmWinformsView.Bind(form, new PmEdit(), sPmId);
				// Read before the edit because the stored text can differ from the shown one (125
				// against 12.5mm).
				string sStored = view.GetValue(sPmId, 0);

				Edit(pmEdit, sTyped);
				Assert.Equal(sStored, view.GetValue(sPmId, 0));
				Assert.Equal(sShown, pmEdit.EditFields[0].Text);
			});
		}
	}

	public class PmWinformsSelectorTests : IDisposable
	{
		public void Dispose()
		{
			PmWinformsView.Remove();
		}

		[Fact]
		public void PmListViewShowsOneRowPerSelectorValue()
		{
			WinFormsTest.Run(form =>
			{
				PmWinformsView.Create();
				PmDataSelector pmDataSelector = new PmDataSelector();
				pmDataSelector.PmDataViewName = PmWinformsView.Name;
				pmDataSelector.Selector = "Tool";
				// Each row is one Tool value, and each PmId gives a column.
				pmDataSelector.PmIds = new string[] { "Tool.Length", "Tool.Active" };

				PmListView pmListView = new PmListView();
				pmListView.Size = new Size(300, 200);
				pmListView.AutoColumns = true;
				pmListView.PmDataSelector = pmDataSelector;
				form.Controls.Add(pmListView);
				pmListView.UpdateData();

				// With AutoColumns the first header is the selector and the others are the PmIds
				// without the category, so "Tool.Length" gives "Length".
				Assert.Equal(new[] { "Tool", "Length", "Active" }, HeaderTexts(pmListView));
				Assert.Equal(2, pmListView.Items.Count);
				// The last row's second column is waited for, so values filled in after UpdateData
				// are in place before the rows are compared.
				Assert.True(WinFormsTest.WaitFor(() => pmListView.Items[1].SubItems[1].Text != "", 5000));
				Assert.Equal(new[] { "T1", "120", "1" }, RowTexts(pmListView.Items[0]));
				Assert.Equal(new[] { "T2", "80", "0" }, RowTexts(pmListView.Items[1]));

				// The rows a list defines replace the selector values.
				pmDataSelector.UserDefinedSelectorValues = new string[] { "T2" };
				pmListView.UpdateData();
				// After the user list is set, UpdateData rebuilds the rows, and only T2 is left.
				Assert.Equal("T2", ((ListViewItem)Assert.Single(pmListView.Items)).Text);
			});
		}

		/// <summary>
		/// Header texts of all the columns, left to right.
		/// </summary>
		static string[] HeaderTexts(ListView listView)
		{
			string[] sa = new string[listView.Columns.Count];
			for (int i = 0; i < sa.Length; i++)
			{
				sa[i] = listView.Columns[i].Text;
			}
			return sa;
		}

		/// <summary>
		/// Item text followed by the subitems; the first subitem holds the item's own text, so the
		/// selector value comes first.
		/// </summary>
		static string[] RowTexts(ListViewItem item)
		{
			string[] sa = new string[item.SubItems.Count];
			for (int i = 0; i < sa.Length; i++)
			{
				sa[i] = item.SubItems[i].Text;
			}
			return sa;
		}

		[Fact]
		public void PmCheckBoxShowsAndWritesTheSelectedRow()
		{
			WinFormsTest.Run(form =>
			{
				PmDataView view = PmWinformsView.Create();
				PmCheckBox pmCheckBox = PmWinformsView.Bind(form, new PmCheckBox(), "Tool.Active");
				CheckBox checkBox = (CheckBox)pmCheckBox.NavEditField(0);

				// SetSelector chooses which Tool row the box shows: T1's Active is 1 (Checked) and
				// T2's is 0 (Unchecked).
				pmCheckBox.SetSelector("Tool", "T1");
				Assert.Equal(CheckState.Checked, checkBox.CheckState);
				pmCheckBox.SetSelector("Tool", "T2");
				Assert.Equal(CheckState.Unchecked, checkBox.CheckState);

				// Selected by focus (a click) and toggled by Enter through a page's NavigationController.
				de.dordato.winforms.NavigationController navigationController = new de.dordato.winforms.NavigationController();
				navigationController.addConnectedControl(pmCheckBox);
				checkBox.Focus();
				// Enter toggles the row that is selected at this point, T2, so T2 becomes 1 and T1
				// keeps its 1.
				Assert.True(navigationController.NavKeyDown(pmCheckBox, Keys.Return));
				Assert.Equal(CheckState.Checked, checkBox.CheckState);
				Assert.Equal("1", view.GetValue("Tool[T2].Active", 0));
				Assert.Equal("1", view.GetValue("Tool[T1].Active", 0));
			});
		}
	}

	public class PmWinformsTouchTests : IDisposable
	{
		public void Dispose()
		{
			PmWinformsView.Remove();
		}

		/// <summary>
		/// Enter on a PmEdit opens the touch keyboard the way FormMain wires it (PmTouchInputMgr as
		/// the navigation controller's TouchInput): numeric data get the numeric pad, text the
		/// full keyboard. The typed text and Enter write the value; Escape leaves it unchanged.
		/// </summary>
		[Theory]
		[InlineData("Machine.Speed", true, "321\r", "321")]
		[InlineData("Machine.Speed", true, "321\x1b", "250")]
		[InlineData("Machine.Name", false, "Drill\r", "Drill")]
		[InlineData("Machine.Name", false, "Drill\x1b", "Press")]
		public void TouchKeyboardWritesItsResultIntoTheEditField(string sPmId, bool bNumeric, string sKeys, string sExpected)
		{
			WinFormsTest.Run(form =>
			{
				PmDataView view = PmWinformsView.Create();
				PmTouchInputMgr pmTouchInputMgr = new PmTouchInputMgr();
				form.Controls.Add(pmTouchInputMgr);
				pmTouchInputMgr.SendToBack();
				de.dordato.winforms.NavigationController navigationController = new de.dordato.winforms.NavigationController();
				// The navigation controller opens the keyboard on Enter only with a TouchInput set
				// and UseTouchInput on, as the test summary describes.
				navigationController.TouchInput = pmTouchInputMgr;
				navigationController.UseTouchInput = true;
				PmEdit pmEdit = PmWinformsView.Bind(form, new PmEdit(), sPmId);
				navigationController.addConnectedControl(pmEdit);

				Assert.True(navigationController.NavKeyDown(pmEdit, Keys.Return));
				Assert.True(pmTouchInputMgr.Active);
				Assert.Equal(bNumeric, Keyboard<PmNumericTouchKeyboard>(pmTouchInputMgr).Active);
				Assert.Equal(!bNumeric, Keyboard<PmTouchKeyboard>(pmTouchInputMgr).Active);

				// Each char goes in as a key press: '\r' accepts the typed text and '\x1b'
				// (Escape) discards it, which leaves 250 or Press; either one closes the keyboard
				// and ends the edit.
				foreach (char c in sKeys)
				{
					pmTouchInputMgr.ProcessKeyPress(new KeyPressEventArgs(c));
				}
				Assert.False(pmTouchInputMgr.Active);
				Assert.False(pmEdit.NavIsEditing());
				Assert.Equal(sExpected, view.GetValue(sPmId, 0));
				Assert.Equal(sExpected, pmEdit.EditFields[0].Text);
			});
		}

		/// <summary>
		/// First direct child of type T; an InvalidOperationException naming the type makes a
		/// missing keyboard fail the test.
		/// </summary>
		static T Keyboard<T>(Control parent) where T : Control
		{
			foreach (Control control in parent.Controls)
			{
				if (control is T)
				{
					return (T)control;
				}
			}
			throw new InvalidOperationException(typeof(T).Name);
		}
	}

	public class PmWinformsDataGroupTests : IDisposable
	{
		public void Dispose()
		{
			PmWinformsView.Remove();
		}

		[Fact]
		public void PmDataGroupNotifiesOfChangesBelowItsPmIdOnly()
		{
			PmDataView view = PmWinformsView.Create();
			System.Collections.Generic.List<string> changed = new System.Collections.Generic.List<string>();
			PmDataGroup pmDataGroup = new PmDataGroup();
			pmDataGroup.PmData += (sender, e) =>
			{
				foreach (PmDataItem pmDataItem in e.PmDataItems)
				{
					changed.Add(pmDataItem.QualifiedPmId.ToString());
				}
			};
			pmDataGroup.BeginInit();
			pmDataGroup.PmDataViewName = PmWinformsView.Name;
			pmDataGroup.PmId = "Tool";
			// Enabled is set before EndInit, so the group is already connected when EndInit runs.
			pmDataGroup.Enabled = true;
			pmDataGroup.EndInit();
			// Connecting sends the current items of the subtree once.
			Assert.Contains("Tool[T2].Length", changed);
			Assert.DoesNotContain(changed, s => s.StartsWith("Machine"));

			changed.Clear();
			view.SetValue("Machine.Speed", 0, "300");
			view.SetValue("Tool[T1].Length", 0, "130");
			// Asserted right after SetValue with no wait, so the test needs the group's
			// notification to arrive before SetValue returns; the Machine.Speed change lies
			// outside the PmId Tool and is not reported.
			Assert.Equal(new[] { "Tool[T1].Length" }, changed);

			changed.Clear();
			// Once disabled, the group passes on no further changes until it is enabled again.
			pmDataGroup.Enabled = false;
			view.SetValue("Tool[T1].Length", 0, "140");
			Assert.Empty(changed);
			pmDataGroup.Dispose();
		}
	}

	/// <summary>The pieces no page uses but the library offers.</summary>
	public class PmWinformsLibraryTests : IDisposable
	{
		public void Dispose()
		{
			PmWinformsView.Remove();
		}

		[Fact]
		public void PmEditListViewEditsTheRowOfASelectorValue()
		{
			WinFormsTest.Run(form =>
			{
				PmDataView view = PmWinformsView.Create();
				PmDataSelector pmDataSelector = new PmDataSelector();
				pmDataSelector.PmDataViewName = PmWinformsView.Name;
				pmDataSelector.Selector = "Tool";
				pmDataSelector.PmIds = new string[] { "Tool.Length" };
				PmEditListView pmEditListView = new PmEditListView();
				pmEditListView.Size = new Size(400, 300);
				form.Controls.Add(pmEditListView);
				pmEditListView.PmDataSelector = pmDataSelector;
				pmEditListView.InitListView();
				// Two rows, one for each Tool value, T1 and T2.
				Assert.Equal(2, pmEditListView.Arraysize);

				// A page's NavigationController operates every PmEdit on it, the list's columns too.
				de.dordato.winforms.NavigationController navigationController = new de.dordato.winforms.NavigationController();
				// SelectCell gives the column's PmEdit, so connecting T1's cell connects the whole
				// Length column, T2 included.
				navigationController.addConnectedControl(pmEditListView.SelectCell("Tool.Length", "T1"));

				// The column is one PmEdit with a field per row; the cell is its selected field.
				PmEdit pmEdit = (PmEdit)pmEditListView.SelectCell("Tool.Length", "T2");
				// The selected index minus NavGetFieldIndexOffset is the field index within this
				// PmEdit that NavEditField takes; after SelectCell for T2 that field shows T2's
				// Length, 80.
				Control cell = pmEdit.NavEditField(pmEdit.NavGetSelectedIndex() - pmEdit.NavGetFieldIndexOffset());
				Assert.Equal("80", cell.Text);
				pmEdit.NavEnter();
				cell.Text = "90";
				pmEdit.NavEnter();
				Assert.Equal("90", view.GetValue("Tool[T2].Length", 0));
				// T1 keeps its 120, so the edit reached only the row of the selected cell.
				Assert.Equal("120", view.GetValue("Tool[T1].Length", 0));
			});
		}

		[Fact]
		public void PmLedButtonShowsTheItemStateAndTogglesOnClick()
		{
			WinFormsTest.Run(form =>
			{
				PmDataView view = PmWinformsView.Create();
				PmLedButton pmLedButton = PmWinformsView.Bind(form, new PmLedButton(), "Machine.Lamp");
				// The field of a PmLedButton is the FlexLedButton itself.
				de.dordato.winforms.FlexLedButton button = (de.dordato.winforms.FlexLedButton)pmLedButton.NavEditField(0);
				// Value 1 is "On", ItemLedStates maps it to LED state 2.
				Assert.Equal(2, button.LedState);
				Assert.Equal("On", button.Text);

				// Selected by focus (a click) and pressed by Enter through a page's NavigationController.
				pmLedButton.ChangeValueOnClick = true;
				de.dordato.winforms.NavigationController navigationController = new de.dordato.winforms.NavigationController();
				navigationController.addConnectedControl(pmLedButton);
				button.Focus();
				// With ChangeValueOnClick set, Enter acts as a click and toggles the value from 1
				// to 0, which gives LED state 0 and the text Off.
				Assert.True(navigationController.NavKeyDown(pmLedButton, Keys.Return));
				Assert.Equal("0", view.GetValue("Machine.Lamp", 0));
				Assert.Equal(0, button.LedState);
				Assert.Equal("Off", button.Text);
			});
		}

		[Fact]
		public void PmAdoDataSourceListsOneRecordPerArrayElementOfItsCategory()
		{
			PmWinformsView.Create();
			PmAdoDataSource pmAdoDataSource = new PmAdoDataSource();
			pmAdoDataSource.BeginInit();
			pmAdoDataSource.PmDataViewName = PmWinformsView.Name;
			// An empty PmId with Category Machine lists every item of that category.
			pmAdoDataSource.PmId = "";
			pmAdoDataSource.Category = "Machine";
			pmAdoDataSource.Enabled = true;
			pmAdoDataSource.EndInit();

			System.Collections.Generic.List<string> records = new System.Collections.Generic.List<string>();
			foreach (PmDataRecord pmDataRecord in pmAdoDataSource)
			{
				Assert.Equal("Machine", pmDataRecord.Category);
				records.Add(pmDataRecord.ToString());
			}
			// Records are written as Category.Name[index]=value, one per array element, so Limits
			// gives two records; values are stored raw, so Stroke shows 125, not 12.5mm.
			Assert.Equal(new[] { "Machine.Speed[0]=250", "Machine.Stroke[0]=125", "Machine.Name[0]=Press", "Machine.Limits[0]=1",
				"Machine.Limits[1]=9", "Machine.Lamp[0]=1", "Machine.Cmd[0]=0", "Machine.Rdy[0]=0" }, records);
		}

		/// <summary>
		/// Commands go out one at a time: the command PmId gets the command, the controller's
		/// ready PmId acknowledges, the channel clears the command, and only after ready drops
		/// again comes the next command.
		/// </summary>
		[Fact]
		public void PviCmdChannelHandsCommandsOverWithTheReadyHandshake()
		{
			PmDataView view = PmWinformsView.Create();
			PviCmdChannel pviCmdChannel = new PviCmdChannel();
			pviCmdChannel.Init(view, 20, new QualifiedPmId("Machine.Cmd"), new QualifiedPmId("Machine.Rdy"));
			try
			{
				pviCmdChannel.TransferCommand(5);
				// Both commands are queued at once: 5 goes out first, and 7 waits, which makes
				// PendingCommandCount 1.
				pviCmdChannel.TransferCommand(7);
				Assert.True(Wait(() => view.GetIntValue("Machine.Cmd", 0) == 5));
				Assert.True(Wait(() => pviCmdChannel.PviCmdChannelState == PviCmdChannelState.WaitForTargetStart));
				Assert.Equal(1, pviCmdChannel.PendingCommandCount);

				// The controller's acknowledgement: ready goes to 1, the channel clears the
				// command to 0 and then waits for ready to drop.
				view.SetIntValue("Machine.Rdy", 0, 1);
				Assert.True(Wait(() => view.GetIntValue("Machine.Cmd", 0) == 0));
				Assert.True(Wait(() => pviCmdChannel.PviCmdChannelState == PviCmdChannelState.WaitForTargetEnd));
				// The pause checks that 7 is not sent while ready is still 1.
				System.Threading.Thread.Sleep(200);
				Assert.Equal(0, view.GetIntValue("Machine.Cmd", 0));

				// Ready drops to 0, which lets the queued 7 go out and empties the queue.
				view.SetIntValue("Machine.Rdy", 0, 0);
				Assert.True(Wait(() => view.GetIntValue("Machine.Cmd", 0) == 7));
				Assert.Equal(7, pviCmdChannel.RecentCommand);
				Assert.Equal(0, pviCmdChannel.PendingCommandCount);
				// Command 0 is rejected with ArgumentException.
				Assert.Throws<ArgumentException>(() => pviCmdChannel.TransferCommand(0));
			}
			finally
			{
				// Runs even when an assertion fails, so the channel is always deinitialised.
				pviCmdChannel.DeInit();
			}
		}

		/// <summary>
		/// Polls every 10 ms for up to 10 seconds and returns false on timeout, so the Assert.True
		/// that calls it fails instead of hanging.
		/// </summary>
		static bool Wait(Func<bool> condition)
		{
			DateTime dtEnd = DateTime.Now.AddSeconds(10);
			while (!condition())
			{
				if (DateTime.Now > dtEnd)
				{
					return false;
				}
				System.Threading.Thread.Sleep(10);
			}
			return true;
		}
	}
}
