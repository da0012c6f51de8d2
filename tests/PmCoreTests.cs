/*
 * Builds a file-backed PM data view through one fixed sequence of calls and checks what it holds
 * after reading, writing, saving, reopening and restoring from a zip, along with value
 * conversions, selector values and the 2D editor's toolbox. Open wires the view without reading
 * anything, and OpenLoaded adds LoadAll. All views share one name, so a test that reopens a view
 * over the same directory first removes the old one by that name, and Dispose removes whatever is
 * left after each test. Tests that touch files work in a new directory from TestData.NewDir.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using de.dordato.pm.core;
using de.dordato.pm.editors;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The PM data layer joined as FormMain.Init joins it: FileDB manager, model and presets,
    /// factory, viewport and view, standard units, LoadAll.
    /// </summary>
    public class PmCoreDataTests : IDisposable
    {
        /// <summary>
        /// The lookup (GetPmDataViewByName) and the removal (RemoveDataView) both go by this name,
        /// which is why tests remove it before opening the same FileDB again.
        /// </summary>
        const string ViewName = "PmCoreTestView";

        /// <summary>
        /// Nothing is read here. Units are set on the view first and the model is loaded before the
        /// preset files are added. The manager and viewport are registered in the factory under the
        /// strings InitDistributed then looks them up by, so those names must match across the
        /// three calls.
        /// </summary>
        static PmDataView Open(string sFileDbDir)
        {
            PmDataView view = new PmDataView();
            view.PmDataViewName = ViewName;
            Unit.SetStdUnitsAtPmDataView(view);
            PmDataManager pmDataManager = new PmDataManager();
            pmDataManager.InitForFileDb(sFileDbDir, sFileDbDir);
            pmDataManager.AddModelXmlFile(TestData.Path("pmcore/TestPmDataModel.xml"));
            pmDataManager.LoadDataModel();
            pmDataManager.AddPresetXmlFile(TestData.Path("pmcore/TestPresets.xml"));
            pmDataManager.AddPresetXmlFile(TestData.Path("pmcore/TestPresets.txt"));
            PmFactory pmFactory = new PmFactory();
            pmFactory.AddPmDataManager("MatrixPmDataManager", pmDataManager);
            pmFactory.CreatePmDataViewport("SetupViewport", "MatrixPmDataManager", "");
            view.InitDistributed(pmFactory, "SetupViewport", "MatrixPmDataManager");
            return view;
        }

        /// <summary>
        /// Used wherever values are checked at once; PresetsPerType calls Open instead because it
        /// chooses the type before reading.
        /// </summary>
        static PmDataView OpenLoaded(string sFileDbDir)
        {
            PmDataView view = Open(sFileDbDir);
            view.LoadAll();
            return view;
        }

        /// <summary>
        /// xUnit makes a new instance per test and disposes it afterwards, so the shared name is
        /// free for the next test even when an assertion failed.
        /// </summary>
        public void Dispose()
        {
            PmDataView.RemoveDataView(ViewName);
        }

        [Fact]
        public void SetSaveAndReloadFromFileDb()
        {
            string sDb = TestData.NewDir() + "FileDb";
            PmDataView view = OpenLoaded(sDb);
            Assert.Equal("250", view.GetValue("Machine.Speed", 0));
            Assert.Equal("2.5", view.GetValue("Machine.Pos", 1));
            Assert.Equal("Administrator", view.GetValue("User[admin].FullName", 0));

            view.SetValue("Machine.Speed", 0, "320");
            view.SetValue("Machine.Pos", 2, "9.5");
            view.SetValue("User[admin].AccessLevel", 0, "7");
            // 900 is rejected with FormatException, and the item keeps 320, the value set just
            // before.
            Assert.Throws<FormatException>(() => view.SetValue("Machine.Speed", 0, "900"));
            Assert.Equal("320", view.GetValue("Machine.Speed", 0));
            view.SaveAll();
            // IsAnyDirty is false after SaveAll, so saving clears the dirty state.
            Assert.False(view.IsAnyDirty());

            // a second save over the existing files
            view.SetValue("Machine.Speed", 0, "330");
            // Only the Machine node is saved this time; its files already exist from SaveAll, so
            // this covers writing over them.
            view.Save("Machine");
            // Removing the view by name lets the reload below build a new view that reads the
            // saved files.
            PmDataView.RemoveDataView(ViewName);

            PmDataView reloaded = OpenLoaded(sDb);
            Assert.Equal("330", reloaded.GetValue("Machine.Speed", 0));
            Assert.Equal(new[] { "1.5", "2.5", "9.5" }, reloaded.GetValues("Machine.Pos"));
            Assert.Equal("7", reloaded.GetValue("User[admin].AccessLevel", 0));
            // No file of that name may remain in the PmMachine folder once saving over existing
            // files is done.
            Assert.False(File.Exists(Path.Combine(Path.Combine(sDb, "PmMachine"), "T.$$$")));
        }

        [Theory]
        [InlineData("", "250", "1.5")]
        [InlineData("Small", "50", "7.25")]
        public void PresetsPerType(string sType, string sSpeed, string sPos0)
        {
            // This test opens without LoadAll, so the type is chosen first and only Machine is
            // then read.
            PmDataView view = Open(TestData.NewDir() + "FileDb");
            Assert.Equal(new[] { "Big", "Small" }, view.GetTypes("Machine"));
            // An empty type gives the same values OpenLoaded shows; Small gives its own Speed and
            // first Pos.
            view.SetCurrentType("Machine", sType);
            view.Load("Machine");
            Assert.Equal(sSpeed, view.GetValue("Machine.Speed", 0));
            Assert.Equal(sPos0, view.GetValue("Machine.Pos", 0));
        }

        [Fact]
        public void StringItemWithoutDataTypeIsSetAndChecked()
        {
            PmDataView view = OpenLoaded(TestData.NewDir() + "FileDb");
            view.SetValue("Machine.Name", 0, "Press7");
            Assert.Equal("Press7", view.GetValue("Machine.Name", 0));
            view.SetDisplayValue("Machine.Name", 0, "Lathe");
            Assert.Equal("Lathe", view.GetDisplayValue("Machine.Name", 0));
            // Eleven characters fail where Press7 and Lathe pass, so a length check applies to
            // Name even though it has no data type.
            Assert.Throws<FormatException>(() => view.SetValue("Machine.Name", 0, "TooLongName"));
        }

        /// <summary>
        /// FormMain: backup zip after a good LoadAll; when LoadAll fails at the next start, the
        /// backup is unpacked into the FileDB's parent and LoadAll runs again.
        /// </summary>
        [Fact]
        public void FileDbBackupRestoredAfterFailedRead()
        {
            string sBase = TestData.NewDir();
            DirectoryInfo diFileDb = new DirectoryInfo(sBase + "FileDb");
            PmDataView view = OpenLoaded(diFileDb.FullName);
            view.SetValue("Machine.Speed", 0, "321");
            view.SaveAll();
            // The zip is placed in the parent of FileDb, outside the directory it backs up.
            string sZip = Path.Combine(sBase, "20240101T000000_FileDb.zip");
            ZipUtils.WriteDir2ZipFile(new string[] { diFileDb.FullName }, sZip);
            PmDataView.RemoveDataView(ViewName);

            // Overwriting one saved file with text that does not parse makes the next LoadAll
            // throw.
            File.WriteAllText(Path.Combine(Path.Combine(diFileDb.FullName, "PmMachine"), "T.dat"), "<broken");
            PmDataView view2 = Open(diFileDb.FullName);
            Assert.ThrowsAny<Exception>(() => view2.LoadAll());

            // Unpacking into the parent puts the archived FileDb folder back over the broken one;
            // the same view2 then loads again without being rebuilt.
            ZipUtils.WriteZipFile2Dir(sZip, diFileDb.Parent.FullName);
            view2.LoadAll();
            Assert.Equal("321", view2.GetValue("Machine.Speed", 0));
        }

        [Theory]
        [InlineData("Machine.Temp", "20.0°C", "68.0°F")]
        [InlineData("Machine.Coolant", "100.0°C", "212.0°F")]
        public void UnitSystemSwitchesDisplayValue(string sPmId, string sSI, string sUs)
        {
            PmDataView view = OpenLoaded(TestData.NewDir() + "FileDb");
            Assert.Equal(sSI, view.GetDisplayValue(sPmId, 0));
            // Switching the unit system changes only the displayed text; switching back must give
            // the SI text again.
            view.CurrentUnitSystem = "us";
            Assert.Equal(sUs, view.GetDisplayValue(sPmId, 0));
            view.CurrentUnitSystem = "SI";
            Assert.Equal(sSI, view.GetDisplayValue(sPmId, 0));
        }

        [Fact]
        public void HexDisplayValueReadsBack()
        {
            PmDataView view = OpenLoaded(TestData.NewDir() + "FileDb");
            // The display text 00FF is read as hex, stored as decimal 255, and shown again with
            // its four digits.
            view.SetDisplayValue("Machine.Mask", 0, "00FF");
            Assert.Equal("255", view.GetValue("Machine.Mask", 0));
            Assert.Equal("00FF", view.GetDisplayValue("Machine.Mask", 0));
        }

        [Fact]
        public void BinaryDisplayShowsTheSetBitsOnly()
        {
            de.dordato.util.NameValueList properties = new de.dordato.util.NameValueList(new string[][] {
                new string[] { "DataType", "int" }, new string[] { "Format", "%32B" } });
            // %32B gives 32 binary digits: 5 is 101, so 29 zeros lead.
            Assert.Equal(new string('0', 29) + "101", PmConversion.ToFormattedStringStatic("5", 0, properties));
        }

        [Fact]
        public void StringArrayMaxLengthIsCheckedPerIndex()
        {
            // MaxLength holds one limit per array index, separated by a semicolon.
            de.dordato.util.NameValueList properties = new de.dordato.util.NameValueList(new string[][] {
                new string[] { "MaxLength", "2;5" } });
            // abc has 3 characters, which is within 5 at index 1 but over 2 at index 0.
            Assert.Equal("abc", PmConversion.FromFormattedStringStatic("abc", 1, properties));
            Assert.Throws<FormatException>(() => PmConversion.FromFormattedStringStatic("abc", 0, properties));
        }

        [Fact]
        public void SelectorCreatedRenamedDeleted()
        {
            string sDb = TestData.NewDir() + "FileDb";
            PmDataView view = OpenLoaded(sDb);
            view.CreateSelectorValue("User", "bob");
            view.SetValue("User[bob].FullName", 0, "Bob");
            // SelHlp and GetSelectorValues both list admin and then the new bob.
            Assert.Equal(new[] { "admin", "bob" }, view.SelHlp["User"].SelectorValues);

            view.RenameSelectorValue("User", "bob", "rob");
            Assert.Equal(new[] { "admin", "rob" }, view.GetSelectorValues("User"));
            // The rename carries the value set under bob over to rob.
            Assert.Equal("Bob", view.GetValue("User[rob].FullName", 0));
            view.Save("User");
            PmDataView.RemoveDataView(ViewName);

            view = OpenLoaded(sDb);
            Assert.Equal("Bob", view.GetValue("User[rob].FullName", 0));
            view.DeleteSelectorValue("User", "rob");
            Assert.Equal(new[] { "admin" }, view.GetSelectorValues("User"));
            view.Save("User");
            PmDataView.RemoveDataView(ViewName);

            Assert.Equal(new[] { "admin" }, OpenLoaded(sDb).GetSelectorValues("User"));
        }

        /// <summary>A copy of a node (PmNode.CloneBySerializing) holds no items until one is read.</summary>
        [Fact]
        public void ClonedNodeDeletesASelectorValueBeforeAnyRead()
        {
            PmDataView view = OpenLoaded(TestData.NewDir() + "FileDb");
            // The clone is taken and changed before anything has been read through it; the test
            // passes if the delete does not throw.
            PmNodeDataItem clone = (PmNodeDataItem)view.GetPmNode("User.FullName").CloneBySerializing();
            clone.DeleteSelectorValue("User", "admin");
        }

        [Fact]
        public void SetValuesWithBadValueKeepsLaterWrites()
        {
            string sDb = TestData.NewDir() + "FileDb";
            PmDataView view = OpenLoaded(sDb);
            // The middle value x fails. The test then writes index 2 by itself, so the saved
            // result does not depend on how far SetValues got.
            Assert.Throws<FormatException>(() => view.SetValues("Machine.Pos", new[] { "4.5", "x", "6.5" }));
            view.SetValue("Machine.Pos", 2, "9.5");
            view.SaveAll();
            PmDataView.RemoveDataView(ViewName);

            // The reloaded view must hold 9.5, which shows that the failed SetValues left later
            // writes and saving working.
            Assert.Equal("9.5", OpenLoaded(sDb).GetValue("Machine.Pos", 2));
        }

        [Fact]
        public void DisposedViewLeavesTheRegistry()
        {
            PmDataView view = Open(TestData.NewDir() + "FileDb");
            view.Dispose();
            // Dispose alone, without RemoveDataView, takes the name out of the registry.
            Assert.Null(PmDataView.GetPmDataViewByName(ViewName));
        }
    }

    public class PmCoreEditor2DTests
    {
        /// <summary>A stored text reads back; figures drawn after it with the toolbox's buttons are kept after its OK.</summary>
        [Fact]
        public void OkInToolBoxKeepsTheDrawing()
        {
            WinFormsTest.Run(form =>
            {
                Panel panel = new Panel();
                panel.Bounds = new Rectangle(0, 0, 400, 200);
                form.ClientSize = new Size(900, 600);
                form.Controls.Add(panel);
                Editor2D editor = new Editor2D();
                editor.BeginInit();
                editor.AssociatedControl = panel;
                editor.EndInit();
                editor.Active = true;
                string sPath = "Polygon(10,20,30,40,50,20);Close();Ellipse(5,6,70,80);";
                editor.GraphicsPathString = sPath;
                Assert.Equal(sPath, editor.GraphicsPathString);
                // Searches the form's whole control tree, so buttons anywhere below the form, the
                // toolbox's included, are found by name.
                Func<string, Button> button = name => (Button)form.Controls.Find(name, true)[0];
                button("btnCircleFigure").PerformClick();
                button("btnLineFigure").PerformClick();
                button("btnOK").PerformClick();
                Assert.False(editor.Active);
                // Each click appends one figure after the stored text, in click order: first the
                // circle, then the lines.
                Assert.Equal(sPath + "Circle(100,50,40,40);Lines(100,50,233.3333,116.6667);", editor.GraphicsPathString);
                editor.Dispose();
            });
        }
    }
}
