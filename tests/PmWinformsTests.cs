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
		public const string Name = "PmWinformsView";

		/// <summary>
		/// A file of data/pmwinforms beside the original Tests.dll (TestData.Path points into the
		/// runner's shadow copy under Mono, which has no data folder).
		/// </summary>
		static string Data(string sName)
		{
			return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(new Uri(typeof(TestData).Assembly.CodeBase).LocalPath), "data", "pmwinforms", sName);
		}

		public static PmDataView Create()
		{
			string sDir = TestData.NewDir();
			PmDataManager pmDataManager = new PmDataManager();
			pmDataManager.InitForFileDb(sDir + "FileDB.xml", sDir + "FileDB.System");
			pmDataManager.AddModelXmlFile(Data("PmWinformsPmDataModel.xml"));
			pmDataManager.LoadDataModel();
			pmDataManager.AddPresetXmlFile(Data("PmWinformsPresets.xml"));

			PmFactory pmFactory = new PmFactory();
			pmFactory.AddPmDataManager("MatrixPmDataManager", pmDataManager);
			pmFactory.CreatePmDataViewport("SetupViewport", "MatrixPmDataManager", "");

			PmDataView pmDataView = new PmDataView();
			pmDataView.PmDataViewName = Name;
			Unit.SetStdUnitsAtPmDataView(pmDataView);
			pmDataView.InitDistributed(pmFactory, "SetupViewport", "MatrixPmDataManager");
			pmDataView.LoadAll();
			return pmDataView;
		}

		public static void Remove()
		{
			PmDataView.RemoveDataView(Name);
		}

		/// <summary>A control bound the way the pages' designer code binds it.</summary>
		public static T Bind<T>(Form form, T control, string sPmId) where T : PmControlBase
		{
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

		/// <summary>Starts an edit of field 0, types the text and commits it (Enter twice).</summary>
		static void Edit(PmEdit pmEdit, string sText)
		{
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
				Assert.Equal("250", pmEdit.EditFields[0].Text);

				Edit(pmEdit, "300");
				Assert.Equal("300", view.GetValue("Machine.Speed", 0));
				Assert.Equal("300", pmEdit.EditFields[0].Text);

				// A change in the view reaches the field.
				view.SetValue("Machine.Speed", 0, "42");
				Assert.True(WinFormsTest.WaitFor(() => pmEdit.EditFields[0].Text == "42", 5000));
			});
		}
	}
}
