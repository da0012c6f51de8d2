/*
 * Tests for a WinForms control library, with small helper types at the top standing in for a
 * program's pages, edit fields, animations, menu actions, wizard pages and image controls. Most
 * tests hand their body to WinFormsTest.Run with a form, build the controls on it, and check
 * results through events, properties or pixels read from WinformsUtil.Render bitmaps. Some tests
 * change shared static state for their duration: WinFormUtils.DefaultSynchronizeInvoke,
 * NavNode.ApplicationRootPath, a TranslateServiceRegistry entry and WinformsMenuAction.LastAction.
 * The first three are put back in finally blocks or right after use so that other tests do not see
 * them.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using de.dordato.animation;
using de.dordato.framework.matrix;
using de.dordato.tl;
using de.dordato.tl.winforms;
using de.dordato.winforms;
using Xunit;

namespace Tests
{
	/// <summary>A page as the menu creates it by type name: a NavigationHelper that can refuse to be left.</summary>
	public class WinformsPage : UserControl, Navigatable
	{
		/// <summary>
		/// Each page owns its NavigationHelper; the constructor wires its Activating and
		/// DeActivating events to the two refusal flags below.
		/// </summary>
		private readonly NavigationHelper helper = new NavigationHelper();
		/// <summary>
		/// The flags are read when the events fire, not when they are wired, so a test can set them
		/// on a page that already exists.
		/// </summary>
		public bool RefuseLeave, RefuseEnter;
		public WinformsPage()
		{
			// Cancelling DeActivating keeps this page shown while RefuseLeave is true; the
			// navigation and tree view tests then check that the old page stays.
			helper.DeActivating += (s, e) => e.Cancel = RefuseLeave;
			helper.Activating += (s, e) => e.Cancel = RefuseEnter;
		}
		public NavigationHelper NavigationHelper { get { return helper; } }
	}

	/// <summary>A page with four edit fields in a square: top left, top right, bottom left, bottom right.</summary>
	public class WinformsFieldPage : WinformsPage
	{
		/// <summary>
		/// Index 0 is top left, 1 top right, 2 bottom left and 3 bottom right; the arrow key test
		/// uses these indexes in its expected moves.
		/// </summary>
		public readonly WinformsField[] Fields = new WinformsField[4];
		public WinformsFieldPage()
		{
			for (int i = 0; i < 4; i++)
			{
				// i % 2 picks the column and i / 2 the row. For example, i = 3 gives x = 10 + 140
				// = 150 and y = 10 + 90 = 100, and i = 2 gives (10, 100).
				Fields[i] = new WinformsField(10 + (i % 2) * 140, 10 + (i / 2) * 90);
				Controls.Add(Fields[i]);
			}
		}
	}

	/// <summary>An edit control with one field, the way PmControlBase offers its fields to the controller.</summary>
	public class WinformsField : UserControl, NavOperatable
	{
		/// <summary>
		/// The single edit field, returned by NavEditField for index 0 and docked to fill the 80x30
		/// field.
		/// </summary>
		private readonly TextBox box = new TextBox();
		/// <summary>
		/// Tests set ReadOnly to have the field passed over; the Nav* methods below set Editing and
		/// Selected, and the tests read them back.
		/// </summary>
		public bool ReadOnly, Editing, Selected;
		public WinformsField(int x, int y)
		{
			Bounds = new Rectangle(x, y, 80, 30);
			box.Dock = DockStyle.Fill;
			Controls.Add(box);
			// All four fields start in the same empty group; the arrow key test later gives them
			// different group ids.
			NavGroupId = "";
		}
		public string NavGroupId { get; set; }
		public NavOperator NavOperator { get; set; }
		/// <summary>
		/// The index is ignored because there is only one field; selecting anything marks the whole
		/// control.
		/// </summary>
		public void NavSelect(int nIdx) { Selected = true; }
		public void NavDeSelect() { Selected = false; }
		public void NavEnter() { Editing = true; }
		/// <summary>
		/// Always reports the escape as handled once Editing has been cleared.
		/// </summary>
		public bool NavEscape() { Editing = false; return true; }
		public Control NavEditField(int nIdx) { return nIdx == 0 ? box : null; }
		public bool NavIsReadOnly() { return ReadOnly; }
		public bool NavIsWritable(int nIdx) { return !ReadOnly; }
		public bool NavIsEditing() { return Editing; }
		/// <summary>
		/// Returns 0 while selected and -1 otherwise, the only two states of a one-field control.
		/// </summary>
		public int NavGetSelectedIndex() { return Selected ? 0 : -1; }
		public void NavInvalidate() { }
		public int NavGetFieldIndexOffset() { return 0; }
	}

	/// <summary>An animation that fills a square around a point of the view.</summary>
	public class WinformsDot : Animation
	{
		/// <summary>
		/// Position in view coordinates; Draw maps it to the client area.
		/// </summary>
		public PointF At;
		public Color Color;
		protected override void SerializeData(TextWriter writer)
		{
			// Writes one line "X;Y;ARGB" that DeserializeData reads back. The floats are formatted
			// and parsed with the current culture on both sides.
			writer.WriteLine(At.X + ";" + At.Y + ";" + Color.ToArgb());
		}
		protected override void DeserializeData(TextReader reader)
		{
			// Splits the line written by SerializeData: parts 0 and 1 are the coordinates and part
			// 2 is the ARGB integer.
			string[] parts = reader.ReadLine().Split(';');
			At = new PointF(float.Parse(parts[0]), float.Parse(parts[1]));
			Color = Color.FromArgb(int.Parse(parts[2]));
		}
		public override void Draw(Image baseImage, System.Drawing.Drawing2D.Matrix matrixViewToClient, System.Drawing.Drawing2D.Matrix matrixClientToView, Graphics graphics, Bitmap bitmap)
		{
			// TransformPoints changes the array in place, so the single point is wrapped in an
			// array.
			PointF[] p = { At };
			matrixViewToClient.TransformPoints(p);
			using (Brush brush = new SolidBrush(Color))
			{
				// Fills a 6x6 square from three pixels before the mapped point to three pixels
				// after it; the test reads the centre pixel (50, 50) as red.
				graphics.FillRectangle(brush, p[0].X - 3, p[0].Y - 3, 6, 6);
			}
		}
	}

	/// <summary>A menu action: the static NavNodeEventHandler a menu item names.</summary>
	public static class WinformsMenuAction
	{
		/// <summary>
		/// Static so that the test can read it after navigation; the test clears it before the menu
		/// item is called.
		/// </summary>
		public static NavNode LastAction;
		/// <summary>
		/// Its signature matches NavNodeEventHandler. The menu XML names it as
		/// 'Tests.WinformsMenuAction.OnAction' in 'Tests.dll'.
		/// </summary>
		public static void OnAction(object sender, NavNodeEventArgs e)
		{
			LastAction = e.NavNode;
		}
	}

	/// <summary>
	/// A wizard page whose skipping and completion the wizard test controls directly, and which
	/// counts how often it is reset.
	/// </summary>
	public class WinformsWizardPage : FlexWizardPage
	{
		public bool Skip;
		public int Resets;
		/// <summary>
		/// Counts each reset and marks the input incomplete, so Next stays disabled until Complete
		/// is called.
		/// </summary>
		public override void ResetUserInput() { Resets++; SetUserInputIsComplete(false); }
		public void Complete() { SetUserInputIsComplete(true); }
		/// <summary>
		/// With Skip set on the middle page, Next from the first page and Back from the last page
		/// both pass over it.
		/// </summary>
		protected override bool SkipThisPage { get { return Skip; } }
	}

	/// <summary>
	/// Makes the protected mouse handlers of FlexImage reachable, so that a test can click at a
	/// chosen point.
	/// </summary>
	public class WinformsFlexImage : FlexImage
	{
		public void ClickAt(int x, int y)
		{
			// The move comes before the click because EventArgs carries no position; only the move
			// tells the control where (x, y) is.
			OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
			OnClick(EventArgs.Empty);
		}
	}

	static class WinformsUtil
	{
		/// <summary>
		/// Returns a new bitmap of the control's size with the control drawn into it; tests read
		/// single pixels from it.
		/// </summary>
		public static Bitmap Render(Control control)
		{
			Bitmap bitmap = new Bitmap(control.Width, control.Height);
			control.DrawToBitmap(bitmap, new Rectangle(0, 0, control.Width, control.Height));
			return bitmap;
		}

		/// <summary>A control of the form's thread (as the main form in the programs; Mono's Form reports
		/// InvokeRequired only after its Load, where WinFormsTest runs the body).</summary>
		public static Control UiControl(Form form)
		{
			// The panel has zero size so it covers nothing. It is added to the form so that it
			// shares the form's thread.
			Control control = new Panel { Size = Size.Empty };
			form.Controls.Add(control);
			return control;
		}
	}

	public class WinformsFlexButtonTests
	{
		[Fact]
		public void GroupSelectsThePressedButtonAndPaintsItInTheSelectedColours()
		{
			WinFormsTest.Run(form =>
			{
				// FlexButtonGroup tracks one selected button among the buttons connected to it.
				FlexButtonGroup group = new FlexButtonGroup();
				FlexButton[] buttons = new FlexButton[3];
				for (int i = 0; i < 3; i++)
				{
					// All three buttons share the same bounds. Overlap does not matter because
					// each button is rendered on its own.
					buttons[i] = new FlexButton { Bounds = new Rectangle(0, 0, 80, 40), BackColor = Color.Yellow, SelectedBackColor = Color.Blue };
					form.Controls.Add(buttons[i]);
					group.SetConnected(buttons[i], true);
				}
				// The disabled third button is used below to show that pressing it leaves the
				// selection alone.
				buttons[2].Enabled = false;
				int changed = 0, pressed = 0, released = 0, clicked = 0;
				group.SelectedFlexButtonChanged += (s, e) => changed++;
				buttons[1].Pressed += (s, e) => pressed++;
				buttons[1].Released += (s, e) => released++;
				buttons[1].Click += (s, e) => clicked++;

				// A press selects the button and raises Pressed only. Changed and Pressed are
				// counted once, and Released and Click stay at 0.
				buttons[1].PerformMouseDown();
				Assert.Same(buttons[1], group.SelectedFlexButton);
				Assert.True(buttons[1].ButtonPressed);
				Assert.Equal(new[] { 1, 1, 0, 0 }, new[] { changed, pressed, released, clicked });
				buttons[1].PerformMouseUp();
				// The second release without a press changes no counter; all four counters stay at
				// 1.
				buttons[1].PerformMouseUp();
				Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { changed, pressed, released, clicked });
				// Pressing the disabled button does not move the selection away from buttons[1].
				buttons[2].PerformMouseDown();
				Assert.Same(buttons[1], group.SelectedFlexButton);

				// Pixel (40, 20) is the centre of an 80x40 button: the selected button shows
				// SelectedBackColor and the other one its BackColor.
				Assert.Equal(Color.Blue.ToArgb(), WinformsUtil.Render(buttons[1]).GetPixel(40, 20).ToArgb());
				Assert.Equal(Color.Yellow.ToArgb(), WinformsUtil.Render(buttons[0]).GetPixel(40, 20).ToArgb());

				// Toggling: the selected button deselects on a second press; a cancelled change is undone.
				group.TogglingAllowed = true;
				// With toggling on, a second press on the selected button clears the selection and
				// the button no longer counts as pressed.
				buttons[1].PerformMouseDown();
				Assert.Null(group.SelectedFlexButton);
				Assert.False(buttons[1].ButtonPressed);
				// This handler cancels every later change, so pressing buttons[0] leaves the
				// selection null.
				group.SelectedFlexButtonChanging += (s, e) => e.Cancel = true;
				buttons[0].PerformMouseDown();
				Assert.Null(group.SelectedFlexButton);
			});
		}

		[Fact]
		public void CancelledToggleOffKeepsTheSelectedButton()
		{
			WinFormsTest.Run(form =>
			{
				FlexButtonGroup group = new FlexButtonGroup { TogglingAllowed = true };
				FlexButton[] buttons = new FlexButton[2];
				for (int i = 0; i < 2; i++)
				{
					buttons[i] = new FlexButton { Bounds = new Rectangle(0, 0, 80, 40) };
					form.Controls.Add(buttons[i]);
					group.SetConnected(buttons[i], true);
				}
				// The selection is set before the cancelling handler is attached, so this
				// assignment goes through.
				group.SelectedFlexButton = buttons[0];
				int changed = 0;
				group.SelectedFlexButtonChanging += (s, e) => e.Cancel = true;
				group.SelectedFlexButtonChanged += (s, e) => changed++;

				// Pressing the selected button would toggle it off with TogglingAllowed, but the
				// change is cancelled. Pressing the other button is cancelled too, and a cancelled
				// change raises no SelectedFlexButtonChanged.
				buttons[0].PerformMouseDown();
				Assert.Same(buttons[0], group.SelectedFlexButton);
				buttons[1].PerformMouseDown();
				Assert.Same(buttons[0], group.SelectedFlexButton);
				Assert.Equal(0, changed);
			});
		}
	}

	public class WinformsDelayedCallbackTests
	{
		[Fact]
		public void TriggerRestartsTheDelayAndElapsedComesOnceOnTheUiThread()
		{
			WinFormsTest.Run(form =>
			{
				// DefaultSynchronizeInvoke is static. It points at a control on the form's thread
				// here so that Elapsed is marshalled there, and the finally block restores it.
				var oldSync = WinFormUtils.DefaultSynchronizeInvoke;
				WinFormUtils.DefaultSynchronizeInvoke = WinformsUtil.UiControl(form);
				try
				{
					// Delay is in milliseconds; 800 leaves a clear gap between the two triggers
					// and the expected Elapsed.
					DelayedCallback callback = new DelayedCallback(800);
					Stopwatch watch = Stopwatch.StartNew();
					int count = 0;
					long msElapsed = 0;
					Thread thread = null;
					// The handler records the count, the time and the thread of each Elapsed so
					// the asserts below can check all three.
					callback.Elapsed += (s, e) => { count++; msElapsed = watch.ElapsedMilliseconds; thread = Thread.CurrentThread; };

					callback.Trigger();
					// A condition that never holds turns WaitFor into a plain pause of the given
					// milliseconds.
					WinFormsTest.WaitFor(() => false, 250);
					// The delay must be counted from this second trigger, about 250 ms after the
					// first one, not from the first.
					long msLastTrigger = watch.ElapsedMilliseconds;
					// The restart comes from a worker thread, yet Elapsed must still arrive on the
					// UI thread.
					Thread worker = new Thread(callback.Trigger);
					worker.Start();
					worker.Join();
					Assert.True(WinFormsTest.WaitFor(() => count > 0, 5000));
					// The extra 400 ms give a second Elapsed time to show up; the count must stay
					// at 1.
					WinFormsTest.WaitFor(() => false, 400);
					Assert.Equal(1, count);
					// Checked against 795 rather than 800 to allow a few milliseconds of timer
					// slack. Elapsed must come at least that long after the last Trigger.
					Assert.True(msElapsed - msLastTrigger >= 795, "Elapsed " + (msElapsed - msLastTrigger) + " ms after the last Trigger");
					Assert.Same(Thread.CurrentThread, thread);
					Assert.False(callback.Triggered);

					// Disabling drops a pending Elapsed.
					callback.Delay = 100;
					// A 100 ms trigger that is disabled right away must not fire, even after 400
					// ms of waiting.
					callback.Trigger();
					callback.Enabled = false;
					WinFormsTest.WaitFor(() => false, 400);
					Assert.Equal(1, count);
				}
				finally
				{
					WinFormUtils.DefaultSynchronizeInvoke = oldSync;
				}
			});
		}
	}

	public class WinformsNavigationTests
	{
		/// <summary>
		/// AutoStart points at Main/A. A has the child page A1 and B is a plain page. ToB only
		/// redirects to Main/B, and Act names a static handler in Tests.dll instead of a page.
		/// </summary>
		private const string Menu =
			"<MatrixTaskBar AutoStart='Main/A'><Group NavId='Main'>" +
			"<MenuItem NavId='A' Navigatable='Tests.WinformsFieldPage, Tests'><MenuItem NavId='A1' Navigatable='Tests.WinformsPage, Tests'/></MenuItem>" +
			"<MenuItem NavId='B' Navigatable='Tests.WinformsPage, Tests'/><MenuItem NavId='ToB' NavigationTarget='Main/B'/>" +
			"<MenuItem NavId='Act' AssemblyFile='Tests.dll' NavNodeEventHandler='Tests.WinformsMenuAction.OnAction'/>" +
			"</Group></MatrixTaskBar>";

		/// <summary>The controller as MatrixTaskBar sets it up: the menu's nodes from XML, pages shown in a panel
		/// that also becomes the target of the field navigation.</summary>
		private static NavigationController CreateController(Form form)
		{
			// The panel fills the form and holds whichever page the controller shows.
			Panel panel = new Panel { Dock = DockStyle.Fill };
			form.Controls.Add(panel);
			// ControlNavigationTarget makes the arrow keys move between the fields of the page
			// shown in the panel.
			NavigationController controller = new NavigationController { NavigatableContainer = panel, ControlNavigationTarget = true };
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(Menu);
			// The static root path is pointed at the test assembly's folder so that AssemblyFile
			// 'Tests.dll' can be found while the nodes are built.
			string oldRootPath = NavNode.ApplicationRootPath;
			NavNode.ApplicationRootPath = Path.GetDirectoryName(typeof(WinformsPage).Assembly.Location);
			// AutoStart is copied from the root element to the root node; NavigateTo("") in the
			// arrow key test then lands on Main/A.
			controller.RootNode.PutProperty("AutoStart", doc.DocumentElement.GetAttribute("AutoStart"));
			foreach (XmlElement element in doc.DocumentElement.ChildNodes)
			{
				// Each child element, here the one Group, becomes a child node together with its
				// menu items.
				controller.RootNode.BuildChildNodeFromXml(element, null);
			}
			controller.RootNode.InitRecursively(false);
			// Restored right after the build and init, the steps that use the path, so the static
			// value does not leak into other tests.
			NavNode.ApplicationRootPath = oldRootPath;
			// Fired once the node tree is complete.
			controller.FireConnectedEvent();
			return controller;
		}

		private static Navigatable Page(NavigationController controller, string sFullNavId)
		{
			// Returns the page instance that the controller created for the node with this full
			// id.
			return controller.GetNavNodeByFullNavId(sFullNavId).Navigatable;
		}

		[Fact]
		public void ArrowKeysMoveTheFieldSelectionByDirection()
		{
			WinFormsTest.Run(form =>
			{
				NavigationController controller = CreateController(form);
				// The empty id falls back to AutoStart Main/A, whose first field starts selected.
				controller.NavigateTo("");
				WinformsField[] f = ((WinformsFieldPage) Page(controller, "Main/A")).Fields;
				Assert.Same(f[0], controller.SelectedControl);
				Assert.True(f[0].Selected);

				// expected[i] is the field selected after keys[i]. Right moves 0 to 1, Shift+F10
				// moves 1 to 3, F19 moves 3 to 2, Down on the bottom row stays on 2, and Up moves
				// 2 to 0.
				Keys[] keys = { Keys.Right, Keys.F10 | Keys.Shift, Keys.F19, Keys.Down, Keys.Up };
				int[] expected = { 1, 3, 2, 2, 0 };
				for (int i = 0; i < keys.Length; i++)
				{
					Assert.True(controller.NavKeyDown(null, keys[i]));
					Assert.Same(f[expected[i]], controller.SelectedControl);
					// After each move exactly one field reports itself as selected.
					Assert.Single(Array.FindAll(f, x => x.Selected));
				}

				// Read-only fields are passed over, other groups are left out, an editing field keeps the selection.
				f[1].ReadOnly = true;
				// With f[1] read-only, Right from f[0] finds no other field and the selection
				// stays on f[0].
				Assert.True(controller.NavKeyDown(null, Keys.Right));
				Assert.Same(f[0], controller.SelectedControl);
				// f[0] and f[3] share the group "mine", while f[2] sits in "other". Down from f[0]
				// therefore skips f[2], which lies directly below, and lands on f[3].
				f[2].NavGroupId = "other";
				f[0].NavGroupId = "mine";
				f[3].NavGroupId = "mine";
				controller.NavKeyDown(null, Keys.Down);
				Assert.Same(f[3], controller.SelectedControl);
				// Return puts the selected field into edit mode through NavEnter.
				controller.NavKeyDown(null, Keys.Return);
				Assert.True(f[3].Editing);
				// While f[3] is editing, Up does not move the selection.
				controller.NavKeyDown(null, Keys.Up);
				Assert.Same(f[3], controller.SelectedControl);
				// The first Escape ends editing and counts as handled; the second finds nothing to
				// escape and returns false.
				Assert.True(controller.NavKeyDown(null, Keys.Escape));
				Assert.False(f[3].Editing);
				Assert.False(controller.NavKeyDown(null, Keys.Escape));
				// A BeforeMoveIsDone handler that cancels every move keeps the selection on f[3].
				controller.BeforeMoveIsDone += (s, e) => e.NavInfluence = NavigationEventArgs.NavToDo.Cancel;
				controller.NavKeyDown(null, Keys.Up);
				Assert.Same(f[3], controller.SelectedControl);
			});
		}

		[Fact]
		public void NavigatesBetweenPagesBackForwardAndToTheParent()
		{
			WinFormsTest.Run(form =>
			{
				NavigationController controller = CreateController(form);
				Navigatable a = Page(controller, "Main/A"), a1 = Page(controller, "Main/A/A1"), b = Page(controller, "Main/B");
				// Checks three things: the current node's id, that the container holds only that
				// page, and that the page is active.
				Action<string, Navigatable> shows = (sFullNavId, page) =>
				{
					Assert.Equal(sFullNavId, controller.CurrentNode.FullNavId);
					Assert.Same(page, Assert.Single(controller.NavigatableContainer.Controls.Cast<Control>()));
					Assert.True(page.NavigationHelper.Active);
				};
				// No history exists before the first navigation.
				Assert.False(controller.CanNavigateBack());
				controller.NavigateTo("Main/A");
				controller.NavigateTo("Main/B");
				shows("Main/B", b);
				Assert.False(a.NavigationHelper.Active);

				// Going back shows A again, deactivates B and makes forward possible.
				controller.NavigateBack();
				shows("Main/A", a);
				Assert.False(b.NavigationHelper.Active);
				Assert.True(controller.CanNavigateForward());
				controller.NavigateForward();
				shows("Main/B", b);
				// After the single forward step the forward history is used up.
				Assert.False(controller.CanNavigateForward());

				controller.NavigateTo("Main/A/A1");
				shows("Main/A/A1", a1);
				// From the child page A1, NavigateToParent shows its parent page A.
				controller.NavigateToParent();
				shows("Main/A", a);

				// A node with a NavigationTarget leads there; one with a handler calls it and leaves the page.
				controller.NavigateTo("Main/ToB");
				shows("Main/B", b);
				// Cleared so the assert below proves that the handler ran for this navigation.
				WinformsMenuAction.LastAction = null;
				controller.NavigateTo("Main/Act");
				// The handler receives the Act node while B stays the shown page.
				Assert.Equal("Main/Act", WinformsMenuAction.LastAction.FullNavId);
				shows("Main/B", b);
				// By this assert, one step back from B leads to A1. It passes over both the A
				// reached by NavigateToParent and the Act call.
				controller.NavigateBack();
				shows("Main/A/A1", a1);

				// A page that refuses to be left stays.
				((WinformsPage) a1).RefuseLeave = true;
				// A1 cancels its deactivation, so B is not shown and the controller reports the
				// refusal.
				controller.NavigateTo("Main/B");
				shows("Main/A/A1", a1);
				Assert.True(controller.DeActivatingCancelled);
			});
		}

		/// <summary>A task bar key as MatrixTaskBar wires it: the button with the hot key is pressed and released,
		/// and its Pressed/Released reach the current page as push button changes, on the UI thread.</summary>
		[Fact]
		public void HotKeyButtonSendsPushButtonChangesToTheCurrentPage()
		{
			WinFormsTest.Run(form =>
			{
				// DefaultSynchronizeInvoke points at a control on the form's thread so that push
				// button changes reach the page there; it is restored in finally.
				var oldSync = WinFormUtils.DefaultSynchronizeInvoke;
				WinFormUtils.DefaultSynchronizeInvoke = WinformsUtil.UiControl(form);
				try
				{
					NavigationController controller = CreateController(form);
					// Main/B must be the current page, because changes go to the current page.
					controller.NavigateTo("Main/B");
					var received = new System.Collections.Generic.List<string>();
					Thread uiThread = Thread.CurrentThread;
					// Each entry is recorded as "Key=Pushed" and marked when it arrives off the UI
					// thread, so a wrong thread makes the string comparison below fail.
					Page(controller, "Main/B").NavigationHelper.PushButtonChanged += (s, e) =>
						received.Add(e.Key + "=" + e.Pushed + (Thread.CurrentThread == uiThread ? "" : " (other thread)"));
					// White background and black text make the drawn hot key the only dark pixels
					// in the corner that is checked.
					FlexButton button = new FlexButton { HotKey = MatrixTaskBar.GetHotKeyFromKeyData(Keys.F5), Bounds = new Rectangle(0, 0, 80, 40), BackColor = Color.White, ForeColor = Color.Black };
					form.Controls.Add(button);
					// The hot key shows in the upper left corner unless DisplayHotKey is off.
					Func<int> darkInCorner = () =>
					{
						// Counts pixels with brightness below 0.3 in the 30x20 upper left corner
						// of a fresh rendering.
						Bitmap bitmap = WinformsUtil.Render(button);
						int n = 0;
						for (int x = 0; x < 30; x++) for (int y = 0; y < 20; y++) if (bitmap.GetPixel(x, y).GetBrightness() < 0.3f) n++;
						return n;
					};
					// More than five dark pixels counts as a drawn hot key; with DisplayHotKey off
					// the corner must have none at all.
					Assert.True(darkInCorner() > 5);
					button.DisplayHotKey = false;
					Assert.Equal(0, darkInCorner());
					button.Pressed += (s, e) => controller.NavPushButtonChanged(button, new PushButtonEventArgs(Keys.F5, true));
					button.Released += (s, e) => controller.NavPushButtonChanged(button, new PushButtonEventArgs(Keys.F5, false));

					// Each wait needs the previous change to arrive before the next button action.
					button.PerformMouseDown();
					Assert.True(WinFormsTest.WaitFor(() => received.Count == 1, 5000));
					button.PerformMouseUp();
					Assert.True(WinFormsTest.WaitFor(() => received.Count > 1, 5000));
					// A short pause lets late entries arrive. The first entry must be the press,
					// and every later one the release; more than one release entry passes.
					WinFormsTest.WaitFor(() => false, 200);
					Assert.Equal("F5=True", received[0]);
					Assert.True(received.TrueForAll(s => s == "F5=False" || s == received[0]), string.Join("; ", received));
				}
				finally
				{
					WinFormUtils.DefaultSynchronizeInvoke = oldSync;
				}
			});
		}
	}

	public class WinformsTranslatorTests
	{
		/// <summary>Writes a .tlx with German native texts and their English and French texts.</summary>
		private static string WriteTlx(params string[] saNativeEnFr)
		{
			// Builds the package in memory: one project with native German and en;fr translations,
			// then one text unit per triple of arguments. Each unit gets its English and French
			// texts and a link to the project, and the package is written to a new folder.
			TlxPackage package = new TlxPackage();
			TlxPackage.TlProjectRow project = package.TlProject.NewTlProjectRow();
			project.ProjectID = "Test";
			project.NativeLocale = "de";
			project.TranslatedLocales = "en;fr";
			package.TlProject.AddTlProjectRow(project);
			// The arguments come in triples (native, English, French), so i steps by 3 and i + 1,
			// i + 2 are the translations.
			for (int i = 0; i < saNativeEnFr.Length; i += 3)
			{
				TlxPackage.TlSemsRow sem = package.TlSems.NewTlSemsRow();
				// UIDs come out as S0, S3, S6 and so on; they are unique because i never repeats.
				sem.UID = "S" + i;
				sem.Native = saNativeEnFr[i];
				sem.NativeLocale = "de";
				package.TlSems.AddTlSemsRow(sem);
				for (int j = 1; j <= 2; j++)
				{
					TlxPackage.TlTextsRow text = package.TlTexts.NewTlTextsRow();
					text.TlSemsRow = sem;
					// j = 1 is the English text and j = 2 the French one, matching the order of
					// each triple and of TranslatedLocales.
					text.Locale = j == 1 ? "en" : "fr";
					text.Text = saNativeEnFr[i + j];
					text.Status = 0;
					package.TlTexts.AddTlTextsRow(text);
				}
				TlxPackage.ClassifiedTextsRow classified = package.ClassifiedTexts.NewClassifiedTextsRow();
				classified.TlSemsRow = sem;
				classified.TlProjectRow = project;
				package.ClassifiedTexts.AddClassifiedTextsRow(classified);
			}
			// Each call writes into a new folder, so earlier .tlx files are never reused.
			string path = TestData.NewDir() + "Texts.tlx";
			package.WriteXml(path);
			return path;
		}

		[Fact]
		public void TranslatesTextsMenusAndColumnHeadersAndFollowsLanguageChanges()
		{
			// As FormMain: a CombinedTranslateService with a TlxTranslator read from a .tlx, in the registry.
			TlxTranslator translator = new TlxTranslator();
			translator.TlxPackage.ReadXml(WriteTlx("Hallo", "Hello", "Bonjour", "Datei", "File", "Fichier",
				"Spalte", "Column", "Colonne", "Öffnen", "Open", "Ouvrir"));
			CombinedTranslateService service = new CombinedTranslateService();
			service.AddTranslator(translator);
			// English comes first; the language change below switches to French and then back to
			// English.
			service.CurrentLocales = new[] { "en" };
			// The registry is a shared instance, so the name is removed again in finally, after
			// the form has closed.
			TranslateServiceRegistry.Instance.Add("WinformsTest", service);
			try
			{
				WinFormsTest.Run(form =>
				{
					// As on a Page: the translator's ParentForm is the page, its controls are translated.
					UserControl page = new UserControl { Dock = DockStyle.Fill };
					Label label = new Label { Text = "Hallo" };
					// The separator "-" has no translation and stays as it is, as the first assert
					// shows.
					label.ContextMenu = new ContextMenu(new[] { new MenuItem("Öffnen"), new MenuItem("-") });
					ListView list = new ListView { View = View.Details };
					list.Columns.Add("Spalte");
					// Same native text as label, but excluded below; it shows that
					// SetTranslate(false) stops translation.
					Label untranslated = new Label { Text = "Hallo" };
					page.Controls.AddRange(new Control[] { label, list, untranslated });
					form.Controls.Add(page);

					WinFormTranslator tr = new WinFormTranslator();
					((ISupportInitialize) tr).BeginInit();
					tr.ParentForm = page;
					tr.TranslateServiceName = "WinformsTest";
					tr.SetTranslate(untranslated, false);
					((ISupportInitialize) tr).EndInit();
					// Order: label, menu item, separator, column header, excluded label.
					Func<string> texts = () => string.Join(",", label.Text, label.ContextMenu.MenuItems[0].Text,
						label.ContextMenu.MenuItems[1].Text, list.Columns[0].Text, untranslated.Text);
					Assert.Equal("Hello,Open,-,Column,Hallo", texts());

					// Controls added later are translated when they come.
					Button button = new Button { Text = "Datei" };
					// The button is added after EndInit and is translated when it joins the page.
					page.Controls.Add(button);
					Assert.Equal("File", button.Text);

					// A language change from another thread reaches the page on its own thread.
					int changes = 0;
					Thread textThread = null;
					tr.AfterLanguageChange += (s, e) => changes++;
					label.TextChanged += (s, e) => textThread = Thread.CurrentThread;
					// The locale changes first, and then the change is announced from a worker
					// thread.
					service.CurrentLocales = new[] { "fr" };
					Thread worker = new Thread(service.FireTranslateLanguageChanged);
					worker.Start();
					worker.Join();
					// AfterLanguageChange marks when the page has caught up; the wait allows for
					// the marshalling to the UI thread.
					Assert.True(WinFormsTest.WaitFor(() => changes == 1, 5000));
					Assert.Equal("Bonjour,Ouvrir,-,Colonne,Hallo", texts());
					Assert.Equal("Fichier", button.Text);
					// The label's text was changed on the test's own thread, that is the form's
					// thread.
					Assert.Same(Thread.CurrentThread, textThread);

					// Turned off, a control gets its native text back; a text set from outside is the new native text.
					tr.SetTranslate(label, false);
					Assert.Equal("Hallo", label.Text);
					// "Spalte" set from outside becomes the button's native text, so switching to
					// English gives "Column", not "File".
					button.Text = "Spalte";
					service.CurrentLocales = new[] { "en" };
					service.FireTranslateLanguageChanged();
					Assert.Equal("Column", button.Text);
					// The label was switched off and keeps its native text through the language
					// change.
					Assert.Equal("Hallo", label.Text);
					tr.Dispose();
				});
			}
			finally
			{
				TranslateServiceRegistry.Instance.Remove("WinformsTest");
			}
		}
	}

	public class WinformsFlexPanelTests
	{
		/// <summary>Width 200, border 4, spacing 5, 3 columns (from 6 controls in 2 rows), height 100.</summary>
		[Theory]
		[InlineData("50;;25%", 0, false, "4,59,151", "50,87,45")]
		[InlineData("0;;", 0, false, "4,4,103", "0,94,93")]
		[InlineData("", 1, true, "4,70,70", "61,0,60")]
		[InlineData("", 5, false, "4,4,4", "0,0,0")]
		public void LaysOutCellsByConstraints(string sHorizontal, int nHideColumns, bool bFixFirstColumn, string sX, string sWidths)
		{
			// Rows share the inner height 100 - 2 * 4 = 92 minus one 5-pixel gap, giving 87, split
			// as 44 and 43. In the first row, the inner width 192 minus two gaps leaves 182. Then
			// 25% of 182 is 45.5, giving 45, and the middle column takes the rest, 182 - 50 - 45 =
			// 87. The columns start at 4, 4 + 50 + 5 = 59 and 59 + 87 + 5 = 151.
			WinFormsTest.Run(form =>
			{
				FlexPanel panel = new FlexPanel();
				form.Controls.Add(panel);
				for (int i = 0; i < 6; i++)
				{
					panel.ControlsAdd(new Panel());
				}
				// BeginInit and EndInit bracket all settings, so the layout is made with the full
				// set of values.
				panel.BeginInit();
				panel.Bounds = new Rectangle(0, 0, 200, 100);
				panel.BorderWidth = 4;
				panel.Spacing = 5;
				panel.RowCount = 2;
				panel.ColumnCount = 0;
				panel.HorizontalConstraints = sHorizontal;
				panel.FixFirstColumn = bFixFirstColumn;
				panel.HideColumns = nHideColumns;
				panel.EndInit();
				// Controls fill the first row left to right, so controls 0 to 2 are its three
				// cells.
				Control[] row = { panel.Controls[0], panel.Controls[1], panel.Controls[2] };
				Assert.Equal(sX, string.Join(",", Array.ConvertAll(row, c => c.Left)));
				Assert.Equal(sWidths, string.Join(",", Array.ConvertAll(row, c => c.Width)));
				// Control 5 is the last cell of the second row. It shares column 2's x and width,
				// starts at 4 + 44 + 5 = 53 and is 100 - 4 - 53 = 43 high.
				Assert.Equal(new Rectangle(panel.Controls[2].Left, 53, panel.Controls[2].Width, 43), panel.Controls[5].Bounds);
				Assert.Equal(4, panel.Controls[0].Top);
				Assert.Equal(44, panel.Controls[0].Height);
			});
		}

		/// <summary>More controls than RowCount x ColumnCount go on in further rows.</summary>
		[Fact]
		public void PutsControlsBeyondRowsTimesColumnsInFurtherRows()
		{
			// One row of two columns holds only two of the three controls.
			WinFormsTest.Run(form =>
			{
				FlexPanel panel = new FlexPanel();
				form.Controls.Add(panel);
				for (int i = 0; i < 3; i++)
				{
					panel.ControlsAdd(new Panel());
				}
				panel.BeginInit();
				panel.Bounds = new Rectangle(0, 0, 200, 100);
				panel.BorderWidth = 4;
				panel.Spacing = 5;
				panel.RowCount = 1;
				panel.ColumnCount = 2;
				panel.EndInit();
				// Two columns share 192 - 5 = 187 pixels, so the first is 94 wide. The heights 44
				// and 43 are the same as in the two-row layout above.
				Assert.Equal(new Rectangle(4, 4, 94, 44), panel.Controls[0].Bounds);
				// The third control starts a second row in the first column.
				Assert.Equal(new Rectangle(4, 53, 94, 43), panel.Controls[2].Bounds);
			});
		}
	}

	public class WinformsControlTests
	{
		[Fact]
		public void AnimatedImageDrawsStoredAnimationsInTheZoomedView()
		{
			WinFormsTest.Run(form =>
			{
				WinformsDot dot = new WinformsDot { At = new PointF(25, 25), Color = Color.Red };
				StringWriter writer = new StringWriter();
				// The serialized text holds the type and the dot's data; CreateInstance rebuilds a
				// WinformsDot from it.
				dot.Serialize(writer);
				Animation stored = Animation.CreateInstance(new StringReader(writer.ToString()));
				Assert.IsType<WinformsDot>(stored);
				// A first line naming a type that is not an Animation is refused with
				// ApplicationException.
				Assert.Throws<ApplicationException>(() => Animation.CreateInstance(new StringReader("System.String\n")));

				// The control is 200 pixels wide and ViewWidth is 100, so one view unit is two
				// pixels. View point (25, 25) maps to client (50, 50), where the dot's square is
				// red; (150, 50), away from the dot, shows the black background.
				AnimatedImage image = new AnimatedImage { Bounds = new Rectangle(0, 0, 200, 100) };
				form.Controls.Add(image);
				image.ViewWidth = 100;
				image.ViewOffset = new PointF(50, 25);
				image.AddAnimation(stored);
				Assert.Equal(new Point(50, 50), image.GetClientPosFromViewPos(new PointF(25, 25)));
				Bitmap bitmap = WinformsUtil.Render(image);
				Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(50, 50).ToArgb());
				Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(150, 50).ToArgb());

				// After zooming in, the same view point lies further left, and the dot is still
				// drawn where GetClientPosFromViewPos says.
				image.ZoomIn();
				Point p = image.GetClientPosFromViewPos(new PointF(25, 25));
				Assert.True(p.X < 50);
				Assert.Equal(Color.Red.ToArgb(), WinformsUtil.Render(image).GetPixel(p.X, p.Y).ToArgb());
				// A width of 1 is not kept: the view width becomes twice MinViewWidth.
				image.ViewWidth = 1;
				Assert.Equal(2 * image.MinViewWidth, image.ViewWidth);
			});
		}

		[Fact]
		public void FlexImageZoomsOverlaysWithItsSizeAndReportsClicksOnThem()
		{
			WinFormsTest.Run(form =>
			{
				// A red 16x16 overlay image at (40, 20) on a white 200x100 base image.
				ImageList list = new ImageList { ImageSize = new Size(16, 16) };
				Bitmap red = new Bitmap(16, 16);
				using (Graphics g = Graphics.FromImage(red)) g.Clear(Color.Red);
				list.Images.Add(red);
				Bitmap white = new Bitmap(200, 100);
				using (Graphics g = Graphics.FromImage(white)) g.Clear(Color.White);

				WinformsFlexImage image = new WinformsFlexImage();
				form.Controls.Add(image);
				((ISupportInitialize) image).BeginInit();
				image.Bounds = new Rectangle(0, 0, 200, 100);
				image.BaseImage = white;
				image.AddOverlay(new FlexImageOverlay(list, "valve", new Point(40, 20), 0, ""));
				((ISupportInitialize) image).EndInit();
				// Going from 200x100 to 400x50 scales x by 2 and y by 0.5, so the overlay moves to
				// (80, 10) and becomes 32x8.
				image.Size = new Size(400, 50);
				Assert.Equal(new Rectangle(80, 10, 32, 8), image.GetOverlay("valve").CurrentBounds);
				Bitmap bitmap = WinformsUtil.Render(image);
				// (95, 13) lies inside 80..112 by 10..18 and is red; (60, 13) lies left of the
				// overlay and is white.
				Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(95, 13).ToArgb());
				Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(60, 13).ToArgb());

				string clicked = null;
				int plainClicks = 0;
				image.OverlayClicked += (s, e) => clicked = e.Data;
				image.Click += (s, e) => plainClicks++;
				// A click beside the overlay raises only Click. A click on it raises
				// OverlayClicked with its id and no further plain Click, so plainClicks stays at
				// 1.
				image.ClickAt(60, 13);
				Assert.Equal(new object[] { null, 1 }, new object[] { clicked, plainClicks });
				image.ClickAt(95, 13);
				Assert.Equal(new object[] { "valve", 1 }, new object[] { clicked, plainClicks });

				// No image (ImageIndex none) draws no overlay.
				image.GetOverlay("valve").ImageIndex = -1;
				Assert.Equal(Color.White.ToArgb(), WinformsUtil.Render(image).GetPixel(95, 13).ToArgb());

				// The designer saves an overlay as its constructor call, also one whose list is not set yet.
				System.ComponentModel.Design.Serialization.InstanceDescriptor saved = (System.ComponentModel.Design.Serialization.InstanceDescriptor)
					TypeDescriptor.GetConverter(typeof(FlexImageOverlay)).ConvertTo(new FlexImageOverlay { OverlayId = "new" }, typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor));
				Assert.Equal("new", ((FlexImageOverlay)saved.Invoke()).OverlayId);
			});
		}

		[Fact]
		public void FlexTagIsRoundAndCentresItsText()
		{
			WinFormsTest.Run(form =>
			{
				FlexTag tag = new FlexTag { Bounds = new Rectangle(0, 0, 100, 136), Text = "A", ForeColor = Color.Black, BackColor = Color.White };
				form.Controls.Add(tag);
				// The region keeps the centre and cuts off the corner at (3, 3), which shows the
				// rounded outline.
				Assert.True(tag.Region.IsVisible(50, 68));
				Assert.False(tag.Region.IsVisible(3, 3));
				Bitmap bitmap = WinformsUtil.Render(tag);
				int top = -1, bottom = -1;
				// Records the first and last rows that hold dark (text) pixels.
				for (int y = 0; y < bitmap.Height; y++)
					for (int x = 0; x < bitmap.Width; x++)
						if (bitmap.GetPixel(x, y).GetBrightness() < 0.3f)
						{
							if (top < 0) top = y;
							bottom = y;
						}
				// The text lies between rows 40 and 96 of the 136-pixel height, around the middle.
				Assert.True(top > 40 && bottom < 96, "text rows " + top + ".." + bottom);
			});
		}

		/// <summary>Width 200, range Minimum..Minimum+200 (1 pixel per unit), blue bar on white; past level 1 (in %)
		/// the bar is red.</summary>
		[Theory]
		[InlineData(false, 0, 50, 25, 100, 100)]
		[InlineData(true, 0, 50, 25, 100, 100)]
		[InlineData(true, 0, 300, 195, -1, 100)]
		[InlineData(false, 0, -50, -1, 5, 100)]
		[InlineData(true, 0, -50, -1, 5, 100)]
		[InlineData(false, 20, 180, 150, 170, 70)]
		[InlineData(true, 20, 180, 150, 170, 70)]
		public void ProgressBarFillsUpToItsValueWithinTheRange(bool bHP, int nMinimum, int nValue, int xBar, int xBack, int nLevel1)
		{
			// The range always spans 200 units on 200 pixels. For minimum 20 and value 180, the
			// bar is 160 pixels long, so x = 150 is bar and x = 170 is background. 160 of 200 is
			// 80%, past level 1 at 70%, so the bar is red. Values outside the range either fill
			// the whole bar (300) or leave it empty (-50), and -1 skips a check.
			WinFormsTest.Run(form =>
			{
				Control bar;
				if (bHP)
				{
					bar = new FlexProgressBarHP { Maximum = nMinimum + 200, Minimum = nMinimum, Value = nValue, BackColorAutomatic = false, BarColorLevel1 = Color.Red, ColorChangeLevel1 = nLevel1 };
				}
				else
				{
					bar = new FlexProgressBar { Maximum = nMinimum + 200, Minimum = nMinimum, Value = nValue, BackColorAutomatic = false, BarColorLevel1 = Color.Red, ColorChangeLevel1 = nLevel1 };
				}
				bar.BackColor = Color.White;
				bar.Bounds = new Rectangle(0, 0, 200, 20);
				form.Controls.Add(bar);
				Bitmap bitmap = WinformsUtil.Render(bar);
				// Only the rows with level 1 at 70 expect red; at 100 the level is never passed
				// and the bar stays blue.
				if (xBar >= 0) Assert.Equal((nLevel1 < 100 ? Color.Red : Color.Blue).ToArgb(), bitmap.GetPixel(xBar, 10).ToArgb());
				if (xBack >= 0) Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(xBack, 10).ToArgb());
			});
		}

		[Fact]
		public void SimpleCurveDrawsItsPathScaledToItsSize()
		{
			WinFormsTest.Run(form =>
			{
				// Relative path coordinates run from 0 to 1, so y = 0.5 lands on pixel 20 of a
				// 40-pixel height and on pixel 40 after the resize to 80.
				SimpleCurve curve = new SimpleCurve { Bounds = new Rectangle(0, 0, 100, 40), ForeColor = Color.Red, BackColor = Color.White, GraphicsPath = "Lines(0,0.5,1,0.5)" };
				form.Controls.Add(curve);
				Assert.Equal(Color.Red.ToArgb(), WinformsUtil.Render(curve).GetPixel(50, 20).ToArgb());
				curve.Height = 80;
				Bitmap bitmap = WinformsUtil.Render(curve);
				Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(50, 40).ToArgb());
				Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(50, 20).ToArgb());
				// With absolute coordinates, y = 10 is pixel 10 whatever the size.
				curve.AbsoluteCoordinates = true;
				curve.GraphicsPath = "Lines(0,10,100,10)";
				Assert.Equal(Color.Red.ToArgb(), WinformsUtil.Render(curve).GetPixel(50, 10).ToArgb());
			});
		}

		[Fact]
		public void MaskedUserControlClipsToItsPathOrImage()
		{
			WinFormsTest.Run(form =>
			{
				MaskedUserControl masked = new MaskedUserControl { Bounds = new Rectangle(0, 0, 100, 100) };
				form.Controls.Add(masked);
				// The full rectangle minus its middle half leaves a frame. At 100x100 the hole
				// covers 25..75, so (10, 10) is visible and (50, 50) is not.
				masked.GraphicsPath = "Rectangle(0,0,1,1)";
				masked.GraphicsPathToExclude = "Rectangle(0.25,0.25,0.5,0.5)";
				Assert.True(masked.Region.IsVisible(10, 10));
				Assert.False(masked.Region.IsVisible(50, 50));
				// The paths scale with the size: at 200x200 the hole covers 50..150, so (30, 30)
				// is visible and (60, 60) is not.
				masked.Size = new Size(200, 200);
				Assert.True(masked.Region.IsVisible(30, 30));
				Assert.False(masked.Region.IsVisible(60, 60));

				Bitmap mask = new Bitmap(10, 10);
				// The right half of the 10x10 mask is black. Scaled to 200x200, the right half
				// (150, 100) is visible and the left half (50, 100) is not.
				using (Graphics g = Graphics.FromImage(mask)) g.FillRectangle(Brushes.Black, 5, 0, 5, 10);
				masked.MaskedImage = mask;
				Assert.False(masked.Region.IsVisible(50, 100));
				Assert.True(masked.Region.IsVisible(150, 100));
				masked.MaskedImage = null;
				// With neither image nor path the control has no region at all.
				masked.GraphicsPath = "";
				Assert.Null(masked.Region);
			});
		}

		[Fact]
		public void FlexWizardStepsThroughPagesSkippingAndFinishes()
		{
			WinFormsTest.Run(form =>
			{
				FlexWizard wizard = new FlexWizard();
				form.Controls.Add(wizard);
				WinformsWizardPage[] pages = { new WinformsWizardPage(), new WinformsWizardPage { Skip = true }, new WinformsWizardPage() };
				foreach (WinformsWizardPage page in pages) wizard.AddPage(page);
				// The wizard's own helper is activated before Start so that its pages can become
				// active.
				wizard.NavigationHelper.Activate();
				// Finds a wizard button by name anywhere below the wizard; press sends a full down
				// and up.
				Func<string, FlexButton> button = name => (FlexButton) wizard.Controls.Find(name, true)[0];
				Action<string> press = name => { button(name).PerformMouseDown(); button(name).PerformMouseUp(); };
				int finished = 0;
				wizard.Finished += (s, e) => finished++;

				wizard.Start();
				// Start resets each page once, so Next starts disabled until the first page
				// completes.
				Assert.Equal(new[] { 1, 1, 1 }, Array.ConvertAll(pages, p => p.Resets));
				Assert.True(pages[0].NavigationHelper.Active);
				Assert.False(button("flexButtonNext").Enabled);
				pages[0].Complete();
				Assert.True(button("flexButtonNext").Enabled);
				Assert.False(button("flexButtonBack").Enabled);
				// Page 1 is skipped, so Next goes from page 0 straight to page 2. Next is then
				// disabled on the last page, and Complete waits for page 2's input.
				press("flexButtonNext");
				Assert.True(pages[2].NavigationHelper.Active);
				Assert.False(pages[0].NavigationHelper.Active);
				Assert.False(button("flexButtonNext").Enabled);
				Assert.False(button("flexButtonComplete").Enabled);
				pages[2].Complete();
				Assert.True(button("flexButtonComplete").Enabled);
				// Back also skips page 1 and returns to page 0.
				press("flexButtonBack");
				Assert.True(pages[0].NavigationHelper.Active);
				press("flexButtonNext");
				// Finishing is cancelled only for a Cancel result. Cancel leaves DialogResult at
				// None, while Complete still succeeds without calling pages[2].Complete() again.
				wizard.Finishing += (s, e) => e.Cancel = wizard.DialogResult == DialogResult.Cancel;
				press("flexButtonCancel");
				Assert.Equal(DialogResult.None, wizard.DialogResult);
				press("flexButtonComplete");
				Assert.Equal(DialogResult.OK, wizard.DialogResult);
				Assert.Equal(DialogResult.OK, pages[2].DialogResult);
				// The finish is reported once, passed on to the last page, and that page is
				// deactivated.
				Assert.Equal(1, finished);
				Assert.False(pages[2].NavigationHelper.Active);
			});
		}

		[Fact]
		public void NavigationTreeViewShowsTheSelectedPageUnlessTheNewOneOrTheOldOneRefuses()
		{
			WinFormsTest.Run(form =>
			{
				Panel container = new Panel { Dock = DockStyle.Right };
				NavigationTreeView tree = new NavigationTreeView { Dock = DockStyle.Left, NavigatableContainer = container };
				form.Controls.AddRange(new Control[] { container, tree });
				WinformsPage a = new WinformsPage(), b = new WinformsPage();
				NavigationTreeNode nodeA = tree.AddNavigatable(a, null);
				// nodeB is a child of nodeA; Navigatables lists the pages in tree order.
				NavigationTreeNode nodeB = tree.AddNavigatable(b, nodeA);
				Assert.Equal(new Navigatable[] { a, b }, tree.Navigatables());

				tree.SelectedNode = nodeA;
				Assert.Same(a, container.Controls[0]);
				Assert.True(a.NavigationHelper.Active);
				tree.SelectedNode = nodeB;
				Assert.Same(b, container.Controls[0]);
				Assert.True(b.NavigationHelper.Active);
				Assert.False(a.NavigationHelper.Active);
				// Page a cancels its activation, so the tree selection stays on nodeB.
				a.RefuseEnter = true;
				tree.SelectedNode = nodeA;
				Assert.Same(nodeB, tree.SelectedNode);
				a.RefuseEnter = false;
				// Now b refuses to be left; the selection stays, and b remains the page in the
				// container.
				b.RefuseLeave = true;
				tree.SelectedNode = nodeA;
				Assert.Same(nodeB, tree.SelectedNode);
				Assert.Same(b, container.Controls[0]);
			});
		}

		[Fact]
		public void FlexSubNavContainerSwitchesBetweenNamedSubPages()
		{
			WinFormsTest.Run(form =>
			{
				FlexSubNavContainer container = new FlexSubNavContainer { Dock = DockStyle.Fill };
				form.Controls.Add(container);
				WinformsPage a = new WinformsPage(), b = new WinformsPage();
				container.AddSubPage(a, "a");
				container.AddSubPage(b, "b");
				// A second sub-page with an id that already exists is refused with
				// ApplicationException.
				Assert.Throws<ApplicationException>(() => container.AddSubPage(new WinformsPage(), "a"));
				int changes = 0;
				container.SubPageChanged += (s, e) => changes++;
				// The container's helper is activated first so that the selected sub-page becomes
				// active.
				container.NavigationHelper.Activate();

				container.SelectedSubPageId = "b";
				Assert.Same(b, container.GetSubPage("b"));
				// The selected page sits inside a control that belongs to the container, and the
				// page that is not selected has no parent.
				Assert.True(b.Parent != null && b.Parent.Parent == container);
				Assert.Null(a.Parent);
				Assert.True(b.NavigationHelper.Active);
				container.SelectedSubPageId = "a";
				// Selecting the page that is already selected raises no change, so two selections
				// make a count of 2.
				container.SelectedSubPageId = "a";
				Assert.Equal(2, changes);
				Assert.True(a.NavigationHelper.Active);
				Assert.False(b.NavigationHelper.Active);
			});
		}

		/// <summary>The generic "" state takes queued commands; a chain of state changes runs within one tick
		/// (at most ten cycles).</summary>
		[Fact]
		public void StateMachineRunsQueuedCommandsThroughItsStates()
		{
			WinFormsTest.Run(form =>
			{
				// Each cycle in state "" takes the next command as the new state. Other states
				// first gain "!" and then return to "", until "done" stays. InsertCommand puts
				// "first" ahead of "x" and "done", giving the recorded order first, first!, "", x,
				// x!, "", done.
				StateMachine machine = new StateMachine { Interval = 50 };
				var states = new System.Collections.Generic.List<string>();
				machine.StateChanged += (s, e) => states.Add(machine.State);
				machine.StateMachineCycle += m =>
				{
					if (m.State == "")
					{
						StateMachineCommandArgs command = m.RemoveCommand();
						if (command != null) m.State = command.Command;
					}
					else if (m.State != "done")
					{
						m.State = m.State.EndsWith("!") ? "" : m.State + "!";
					}
				};
				machine.AddCommand(new StateMachineCommandArgs("x", new object[0]));
				machine.AddCommand(new StateMachineCommandArgs("done", new object[0]));
				machine.InsertCommand(new StateMachineCommandArgs("first", new object[0]));
				machine.Start();
				Assert.True(WinFormsTest.WaitFor(() => machine.State == "done", 5000));
				machine.Stop();
				Assert.Equal("first,first!,,x,x!,,done", string.Join(",", states));
				// All three commands were used up.
				Assert.Null(machine.PeekCommand());

				// A machine that never settles gets ten cycles per tick.
				StateMachine busy = new StateMachine { Interval = 1000 };
				int cycles = 0;
				busy.StateMachineCycle += m => { cycles++; m.State = m.State == "a" ? "b" : "a"; };
				busy.Start();
				Assert.True(WinFormsTest.WaitFor(() => cycles > 0, 5000));
				busy.Stop();
				Assert.Equal(10, cycles);
				machine.Dispose();
				busy.Dispose();
			});
		}

		/// <summary>Lowering the request to a level above every initialised job de-initialises none of
		/// them and reaches that level.</summary>
		[Fact]
		public void StateMgrLowersTheStateWithoutTearingDownJobsAtOrBelowTheRequest()
		{
			// Jobs and events run on the pool threads, not on a program's form left from other tests.
			var oldSync = WinFormUtils.DefaultSynchronizeInvoke;
			// Null so that jobs and events run on pool threads; restored in finally.
			WinFormUtils.DefaultSynchronizeInvoke = null;
			try
			{
				StateMgr stateMgr = new StateMgr();
				int nDeInits = 0;
				// Jobs at levels 1, 2 and 10 whose inits succeed; only the first two count their
				// de-inits, which Interlocked counts safely across threads.
				stateMgr.AddJob(new StateMgr.Job(1, () => true, () => { Interlocked.Increment(ref nDeInits); return true; }, ""));
				stateMgr.AddJob(new StateMgr.Job(2, () => true, () => { Interlocked.Increment(ref nDeInits); return true; }, ""));
				stateMgr.AddJob(new StateMgr.Job(10, () => true, () => true, ""));
				// Request 5 initialises jobs 1 and 2 but not job 10.
				stateMgr.RequestState(5);
				Assert.True(SpinWait.SpinUntil(() => stateMgr.CurrentState == 5, 5000));
				// Request 3 is above both jobs that are initialised, so the state drops to 3 and
				// neither job is torn down.
				stateMgr.RequestState(3);
				Assert.True(SpinWait.SpinUntil(() => stateMgr.CurrentState == 3, 5000));
				Assert.Equal(0, nDeInits);
			}
			finally
			{
				WinFormUtils.DefaultSynchronizeInvoke = oldSync;
			}
		}

		/// <summary>
		/// A static init that always fails; the test below checks how that failure is reported.
		/// </summary>
		private static bool StaticInitFails() { return false; }

		/// <summary>A failing init of a static method is reported with "null" for its target.</summary>
		[Fact]
		public void StateMgrReportsAFailingStaticInit()
		{
			string sMessage = null;
			de.dordato.util.StringEventHandler handler = (s, e) => sMessage = e.Data;
			var oldSync = WinFormUtils.DefaultSynchronizeInvoke;
			WinFormUtils.DefaultSynchronizeInvoke = null;
			// ErrorOccurred is static, so the handler is removed again in finally.
			StateMgr.ErrorOccurred += handler;
			try
			{
				StateMgr.Job job = new StateMgr.Job(1, StaticInitFails, null, "");
				// CallInit is not public and is reached through reflection; its bool result comes
				// back boxed.
				object bSuccess = typeof(StateMgr.Job).GetMethod("CallInit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(job, null);
				Assert.Equal(false, bSuccess);
				// The message names job '1', 'null' as the target of the static method and the
				// method's signature; any text after that is not checked.
				Assert.StartsWith("StateMgr Job '1' calling 'null'.'Boolean StaticInitFails()' unsuccessful.", sMessage);
			}
			finally
			{
				StateMgr.ErrorOccurred -= handler;
				WinFormUtils.DefaultSynchronizeInvoke = oldSync;
			}
		}
	}
}
