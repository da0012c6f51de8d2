using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using BR.AN.PviServices;
using de.dordato.pm.core;
using de.dordato.pm.winforms;
using de.dordato.winforms;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The two PLC links started the way FormMain.Init starts them, on the stand-ins of the PVI driver
	/// (stubs/PviCom) and of the PVI services (stubs/BR.AN.PviServices), both on stubs/SimPlc.txt.
	/// The simulated PLCs live as long as the process: a test checks only values it wrote itself.
	/// </summary>
	static class PviSetup
	{
		public const string CpuName = "MatrixPviCpu";
		const string ViewName = "PviView";

		public static void Wait(Func<bool> condition)
		{
			Assert.True(WinFormsTest.WaitFor(condition, 10000));
		}

		/// <summary>
		/// Runs the body in a message loop; like FormMain, the form is the default target of the
		/// events raised through WinFormUtils.FireEventSynchronized. The loop's synchronization
		/// context posts to the form: Mono's WindowsFormsSynchronizationContext posts to the first
		/// UI thread of the process only, and every test has a thread of its own.
		/// </summary>
		static void Run(Action body)
		{
			WinFormsTest.Run(form =>
			{
				ISynchronizeInvoke previous = WinFormUtils.DefaultSynchronizeInvoke;
				WinFormUtils.DefaultSynchronizeInvoke = form;
				SynchronizationContext.SetSynchronizationContext(new FormContext(form));
				Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
				try
				{
					body();
				}
				finally
				{
					WinFormUtils.DefaultSynchronizeInvoke = previous;
					PmDataView.RemoveDataView(ViewName);
				}
			});
		}

		sealed class FormContext : SynchronizationContext
		{
			readonly Form form;

			public FormContext(Form form)
			{
				this.form = form;
			}

			public override void Post(SendOrPostCallback d, object state)
			{
				form.BeginInvoke(d, state);
			}

			public override void Send(SendOrPostCallback d, object state)
			{
				form.Invoke(d, state);
			}

			public override SynchronizationContext CreateCopy()
			{
				return new FormContext(form);
			}
		}

		/// <summary>A data view of data/pvi/PviPmDataModel.xml, built as FormMain builds its views.</summary>
		static PmDataView CreateView()
		{
			string sDir = TestData.NewDir();
			PmDataManager pmDataManager = new PmDataManager();
			pmDataManager.InitForFileDb(sDir + "FileDB.xml", sDir + "FileDB.System");
			pmDataManager.AddModelXmlFile(TestData.Path("pvi/PviPmDataModel.xml"));
			pmDataManager.LoadDataModel();
			PmFactory pmFactory = new PmFactory();
			pmFactory.AddPmDataManager("MatrixPmDataManager", pmDataManager);
			pmFactory.CreatePmDataViewport("OperationViewport", "MatrixPmDataManager", "");
			PmDataView pmDataView = new PmDataView();
			pmDataView.PmDataViewName = ViewName;
			pmDataView.InitDistributed(pmFactory, "OperationViewport", "MatrixPmDataManager");
			pmDataView.LoadAll();
			return pmDataView;
		}

		/// <summary>
		/// PviCom as FormMain.Init creates it with BuRPvi/PviCom on (the same properties in the same
		/// order, the System.Pvi* values of the program's model, the PLC at this machine), with
		/// PviPmXfer on a view of the test model when asked. The body runs once the CPU (station) is
		/// connected; errors collects PviError.
		/// </summary>
		public static void WithPviCom(PviCom.PviLine line, bool bPmXfer, Action<PviCom, PviPmXfer, PmDataView, List<string>> body)
		{
			Run(() =>
			{
				List<string> errors = new List<string>();
				PmDataView pmDataView = bPmXfer ? CreateView() : null;
				PviCom pviCom = new PviCom();
				pviCom.BeginInit();
				pviCom.Interface = "";
				pviCom.PviCacheDir = @"C:\Temp\BuRCache";
				pviCom.ResponseTimeout = 1000;
				pviCom.PviWatchDog = false;
				pviCom.PviWatchDogCycle = 1000;
				pviCom.PviWatchDogTimeOutStartUp = 20000;
				pviCom.PviWatchDogTimeOutApplicationRunning = 5000;
				pviCom.PviError += (s, e) => errors.Add(e.Data);
				pviCom.EndInit();
				pviCom.PviLineType = line;
				pviCom.Interface = line == PviCom.PviLine.MININET ? "COM1" : "TCPIP";
				pviCom.SourceStationNumber = "1";
				pviCom.TargetStationNumber = "2";
				pviCom.AutomaticIpAdress = false;
				pviCom.PviPlcIpAdress = "127.0.0.1";
				pviCom.PviPlcTcpUdpPort = "11159";
				pviCom.PviCacheDir = Directory.CreateDirectory(TestData.NewDir() + "PviCache").FullName;
				pviCom.PviWatchDog = false;
				pviCom.Init();
				PviPmXfer pviPmXfer = null;
				try
				{
					if (bPmXfer)
					{
						pviPmXfer = new PviPmXfer();
						pviPmXfer.PviCom = pviCom;
						if (pviCom.Interface != "none") pviPmXfer.TransactionStart("FirstSystemStartPviTransaction");
						pviPmXfer.initialize(pmDataView);
						// InitializeFinished ends the first transaction.
						Wait(() => pviPmXfer.TransactionState == PviPmXfer.TransactionStates.Idle);
					}
					else
					{
						bool bFinished = false;
						pviCom.InitializeFinished += (s, e) => bFinished = true;
						Wait(() => bFinished);
					}
					body(pviCom, pviPmXfer, pmDataView, errors);
				}
				finally
				{
					if (pviPmXfer != null) pviPmXfer.Dispose();
					// The helper form is closed first, so that its thread has ended when DeInit
					// aborts it: an abort inside Mono's message loop can leave WinForms locked.
					pviCom.PviHelperForm.Invoke(new MethodInvoker(pviCom.PviHelperForm.Close));
					pviCom.Dispose();
				}
			});
		}

		/// <summary>The CPU parameters FormMain builds for System.PviInterface "TCPIP".</summary>
		public static PviCpuObjectParam CpuParam()
		{
			return new PviCpuObjectParam(CpuName, DeviceType.ETHERNET, 2, 1, "127.0.0.1", 11159, 1000);
		}

		/// <summary>
		/// PviServiceCom as FormMain.CreatePviServiceCom creates it (BuRPvi/PviServiceCom on; messages
		/// collects NewMessage), with PviServicePmXfer on a view of the test model when asked
		/// (BuRPvi/PviServicePmXfer on), then running once the CPU and the model's tasks are connected.
		/// </summary>
		public static void WithPviService(bool bPmXfer, Action<PviServiceCom, PviServicePmXfer, PmDataView, List<string>> body)
		{
			Run(() =>
			{
				List<string> messages = new List<string>();
				PmDataView pmDataView = bPmXfer ? CreateView() : null;
				PviServiceCom pviServiceCom = new PviServiceCom();
				pviServiceCom.NewMessage += (s, e) => messages.Add(e.Data);
				pviServiceCom.BeginInit();
				pviServiceCom.EndInit();
				PviServicePmXfer pviServicePmXfer = null;
				try
				{
					if (bPmXfer)
					{
						pviServicePmXfer = new PviServicePmXfer();
						pviServicePmXfer.PviServiceCom = pviServiceCom;
						pviServicePmXfer.Initialize(pmDataView, CpuParam());
						Wait(() => TaskConnected(pviServiceCom, "mainlogic") && TaskConnected(pviServiceCom, "visu"));
					}
					body(pviServiceCom, pviServicePmXfer, pmDataView, messages);
				}
				finally
				{
					if (pviServicePmXfer != null) pviServicePmXfer.Dispose();
					pviServiceCom.Dispose();
				}
			});
		}

		static bool TaskConnected(PviServiceCom pviServiceCom, string sTask)
		{
			BR.AN.PviServices.Task task = pviServiceCom.GetTaskByName(CpuName, sTask);
			return task != null && task.IsConnected;
		}

		/// <summary>The PLC's value of a variable, read through a variable of its own.</summary>
		public static string ReadPlc(PviServiceCom pviServiceCom, string sTask, string sVar)
		{
			Variable variable = pviServiceCom.AddVariable(CpuName, sTask, "Check" + sVar, sVar, 100, Access.Read, true, false);
			Wait(() => variable.DataValid);
			string sValue = variable.Value.ToString();
			pviServiceCom.RemoveVariable(variable);
			return sValue;
		}
	}

	public class PviComTests
	{
		/// <summary>PageWatchSelect's way: the tasks, a task's variables, a struct's members.</summary>
		[Fact]
		public void PviComConnectsAndListsTasksVariablesAndStructMembers()
		{
			PviSetup.WithPviCom(PviCom.PviLine.INA2000, false, (pviCom, pviPmXfer, pmDataView, errors) =>
			{
				Assert.True(pviCom.IsPresent);
				Assert.Equal(new[] { "", "mainlogic", "visu" }, pviCom.GetTaskNamesFromPlc());
				Assert.Contains(pviCom.GetVarNamesFromTask(""), v => v.StartsWith("gGlobalTemp VT=f32"));

				List<string> variables = new List<string>();
				List<string> members = new List<string>();
				bool bStructCreated = false;
				pviCom.CreateTaskObjects("mainlogic", (s, e) =>
				{
					foreach (string sVarName in pviCom.GetVarNamesFromTask(e.PviObject.TaskName))
					{
						PlcVarProperties plcVarProperties = new PlcVarProperties(pviCom, e.PviObject.ObjectName, sVarName);
						variables.Add(plcVarProperties.TaskVarName + " " + plcVarProperties.VarType + " " + plcVarProperties.VarScope);
						if (plcVarProperties.VarType == "struct")
						{
							bStructCreated = pviCom.CreateVarObjects(plcVarProperties, true,
								(s2, e2) => members.AddRange(pviCom.GetPviObjectNamesFromStruct((PviStruct)e2.PviObject)));
						}
					}
				});
				PviSetup.Wait(() => members.Count > 0);
				Assert.True(bStructCreated);
				Assert.Contains("mainlogic/gSpeed f32 l", variables);
				Assert.Contains("mainlogic/gAxis struct l", variables);
				Assert.Contains(members, m => m.StartsWith("gAxis.Pos VT=f32"));
				Assert.Empty(errors);
			});
		}

		/// <summary>
		/// PageWatch's way (stored properties, CreateVarObjects, PageWatchForce's typed setVal), then
		/// a read request; two values each, so the check does not rest on the PLC's earlier value.
		/// </summary>
		[Theory]
		[InlineData(PviCom.PviLine.INA2000, "mainlogic", "gSpeed", "f32", "12.5", "-3.25")]
		[InlineData(PviCom.PviLine.INA2000, "mainlogic", "gDelta", "i32", "-123456", "7654321")]
		[InlineData(PviCom.PviLine.INA2000, "mainlogic", "gMode", "i16", "-1234", "4321")]
		[InlineData(PviCom.PviLine.INA2000, "mainlogic", "gSetPoint", "u16", "65000", "17")]
		[InlineData(PviCom.PviLine.INA2000, "mainlogic", "gTemp", "i8", "-100", "99")]
		[InlineData(PviCom.PviLine.INA2000, "mainlogic", "gLevel", "u8", "250", "3")]
		[InlineData(PviCom.PviLine.INA2000, "mainlogic", "gRunning", "boolean", "0", "1")]
		[InlineData(PviCom.PviLine.INA2000, "mainlogic", "gName", "string", "Press7", "Line2")]
		// MININET has a station and no CPU object (PviFloat32 wrote through pviCom.pviCpu).
		[InlineData(PviCom.PviLine.MININET, "", "gGlobalTemp", "f32", "1.5", "-2.25")]
		public void PviComWritesAndReadsBackEachType(PviCom.PviLine line, string sTask, string sVar, string sVarType, string sValue1, string sValue2)
		{
			PviSetup.WithPviCom(line, false, (pviCom, pviPmXfer, pmDataView, errors) =>
			{
				PviObject pviObject = null;
				PlcVarProperties plcVarProperties = new PlcVarProperties(pviCom, sTask, sVar, sVarType,
					sTask == "" ? "g" : "l", sVarType == "string" ? "81" : "", "1");
				Assert.True(pviCom.CreateVarObjects(plcVarProperties, true, (s, e) => pviObject = e.PviObject));
				PviSetup.Wait(() => pviObject != null);
				foreach (string sValue in new[] { sValue1, sValue2 })
				{
					if (pviObject is PviFloat32) ((PviFloat32)pviObject).setVal(float.Parse(sValue, CultureInfo.InvariantCulture));
					else if (pviObject is PviInt32) ((PviInt32)pviObject).setVal(int.Parse(sValue));
					else if (pviObject is PviInt16) ((PviInt16)pviObject).setVal(int.Parse(sValue));
					else if (pviObject is PviUInt16) ((PviUInt16)pviObject).setVal(int.Parse(sValue));
					else if (pviObject is PviInt8) ((PviInt8)pviObject).setVal(int.Parse(sValue));
					else if (pviObject is PviUInt8) ((PviUInt8)pviObject).setVal(int.Parse(sValue));
					else if (pviObject is PviBool) ((PviBool)pviObject).setVal(sValue == "1");
					else ((PviString)pviObject).setVal(sValue);
					PviSetup.Wait(() => pviObject.IsTransmitted);
					pviObject.ReadNewValue();
					PviSetup.Wait(() => pviObject.IsReceived);
					Assert.Equal(sValue, pviObject.GetValString());
				}
				Assert.Empty(errors);
			});
		}

		[Fact]
		public void PviComReportsAnUnknownVariableThroughPviError()
		{
			PviSetup.WithPviCom(PviCom.PviLine.INA2000, false, (pviCom, pviPmXfer, pmDataView, errors) =>
			{
				PviObject pviObject = null;
				PlcVarProperties plcVarProperties = new PlcVarProperties(pviCom, "mainlogic", "gNoSuchVar", "i16", "l", "", "1");
				Assert.True(pviCom.CreateVarObjects(plcVarProperties, true, (s, e) => pviObject = e.PviObject));
				PviSetup.Wait(() => pviObject != null);
				Assert.Equal(11020, pviObject.ErrorCode);
				Assert.Contains("PVI Create Error #11020 " + pviObject.ObjectName, errors);
			});
		}

		/// <summary>
		/// With no CPU object (MININET has a station only): a task's variable gets its name, and one read
		/// from its description takes a new length the way PviPmXfer sets a string member's.
		/// </summary>
		[Fact]
		public void PlcVarPropertiesWithoutCpuObject()
		{
			using (PviCom pviCom = new PviCom())
			{
				PlcVarProperties plcVarProperties = new PlcVarProperties(pviCom, "mainlogic", "gSpeed", "f32", "l", "", "1");
				Assert.Equal("mainlogic/gSpeed", plcVarProperties.ObjectName);

				plcVarProperties = new PlcVarProperties(pviCom, "mainlogic", "gName VT=string SC=l VL=81 EV=ed");
				plcVarProperties.VarLengthInt = 40;
				Assert.Equal("VT=string SC=l VL=40 EV=ed ", plcVarProperties.ObjectDescription);
			}
		}
	}

	public class PviPmXferTests
	{
		/// <summary>A PM value reaches the PLC; the PLC's counter reaches the PM (ReceivedNewValue).</summary>
		[Fact]
		public void PviPmXferTransfersPmValuesBothWays()
		{
			PviSetup.WithPviCom(PviCom.PviLine.INA2000, true, (pviCom, pviPmXfer, pmDataView, errors) =>
			{
				pmDataView.SetFloatValue("Pvi.AxisSpeed", 0, 42.5f);
				PviFloat32 pviFloat32 = null;
				PviSetup.Wait(() => (pviFloat32 = pviCom.GetPviFloat32("mainlogic", "gAxis.Speed")) != null && pviFloat32.IsTransmitted);
				pviFloat32.ReadNewValue();
				PviSetup.Wait(() => pviFloat32.IsReceived);
				Assert.Equal(42.5f, pviFloat32.getVal());

				pmDataView.SetValue("Pvi.Cycle", 0, "-1");
				PviSetup.Wait(() => pmDataView.GetIntValue("Pvi.Cycle", 0) >= 0);
				int nFirst = pmDataView.GetIntValue("Pvi.Cycle", 0);
				PviSetup.Wait(() => pmDataView.GetIntValue("Pvi.Cycle", 0) > nFirst);
				Assert.Empty(errors);

				// Stopping the link releases its variables.
				pviPmXfer.deinitialize();
				Assert.Null(pviCom.GetPviObject("mainlogic", "gAxis.Speed"));
			});
		}

		/// <summary>A value set in a transaction is held until TransactionEnd, then sent and acknowledged.</summary>
		[Fact]
		public void PviPmXferCompletesATransaction()
		{
			PviSetup.WithPviCom(PviCom.PviLine.INA2000, true, (pviCom, pviPmXfer, pmDataView, errors) =>
			{
				string sReady = null;
				pviPmXfer.TransmitTransactionReady += (s, e) => sReady = e.Data;
				pviPmXfer.TransactionStart("PviTest");
				pmDataView.SetFloatValue("Pvi.AxisPos", 0, 8.75f);
				PviObject[] transactionObjects = pviPmXfer.GetTransactionPviObjects();
				Assert.Single(transactionObjects);
				Assert.False(transactionObjects[0].IsTransmitted);

				pviPmXfer.TransactionEnd();
				PviSetup.Wait(() => sReady == "PviTest");
				Assert.Equal(PviPmXfer.TransactionStates.Idle, pviPmXfer.TransactionState);
				PviFloat32 pviFloat32 = (PviFloat32)transactionObjects[0];
				Assert.True(pviFloat32.IsTransmitted);
				pviFloat32.ReadNewValue();
				PviSetup.Wait(() => pviFloat32.IsReceived);
				Assert.Equal(8.75f, pviFloat32.getVal());
				Assert.Empty(errors);
			});
		}
	}

	public class PviServiceComTests
	{
		/// <summary>After its check for the PVI manager service: service, CPU, task and variables.</summary>
		[Fact]
		public void PviServiceComFindsItsServiceAndCreatesCpuTaskAndVariables()
		{
			PviSetup.WithPviService(false, (pviServiceCom, pviServicePmXfer, pmDataView, messages) =>
			{
				Assert.Contains("InitService: Checking if service is running!", messages);
				PviSetup.Wait(() => pviServiceCom.IsInitialized);
				Cpu cpu = pviServiceCom.AddCpu(PviSetup.CpuParam());
				PviSetup.Wait(() => cpu.IsConnected);
				BR.AN.PviServices.Task task = pviServiceCom.AddTask(cpu, "visu");
				PviSetup.Wait(() => task.IsConnected);
				Variable local = pviServiceCom.AddVariable(PviSetup.CpuName, "visu", "Page", "vPage", 100, Access.Read, true, false);
				Variable global = pviServiceCom.AddVariable(PviSetup.CpuName, "", "Temp", "gGlobalTemp", 100, Access.Read, true, false);
				PviSetup.Wait(() => local.DataValid && global.DataValid);
				Assert.Same(local, pviServiceCom.GetVariableByName(PviSetup.CpuName, "visu", "Page"));
				Assert.Same(global, pviServiceCom.GetVariableByName(PviSetup.CpuName, "", "Temp"));
			});
		}
	}

	public class PviServicePmXferTests
	{
		/// <summary>
		/// The first change creates the variable, which writes the PM value when it connects; the
		/// second is written at once.
		/// </summary>
		[Theory]
		[InlineData("Pvi.Speed", "gSpeed", "12.5", "-3.25", "-3.25")]
		[InlineData("Pvi.Delta", "gDelta", "-123456", "7654321", "7654321")]
		[InlineData("Pvi.Mode", "gMode", "-1234", "4321", "4321")]
		[InlineData("Pvi.SetPoint", "gSetPoint", "65000", "17", "17")]
		[InlineData("Pvi.Temp", "gTemp", "-100", "99", "99")]
		[InlineData("Pvi.Level", "gLevel", "250", "3", "3")]
		[InlineData("Pvi.Running", "gRunning", "0", "1", "True")]
		[InlineData("Pvi.Name", "gName", "Press7", "Line2", "Line2")]
		public void PviServicePmXferWritesPmValuesOfEachType(string sPmId, string sVar, string sValue1, string sValue2, string sPlcValue)
		{
			PviSetup.WithPviService(true, (pviServiceCom, pviServicePmXfer, pmDataView, messages) =>
			{
				int nWritten = 0;
				pviServicePmXfer.PviValueWritten += (s, e) => { if (((Variable)s).Address == sVar) nWritten++; };
				pmDataView.SetValue(sPmId, 0, sValue1);
				PviSetup.Wait(() => nWritten == 1);
				pmDataView.SetValue(sPmId, 0, sValue2);
				PviSetup.Wait(() => nWritten == 2);
				Assert.Equal(sPlcValue, PviSetup.ReadPlc(pviServiceCom, "mainlogic", sVar));
			});
		}

		/// <summary>The PLC's counter follows in the view, for an int item and one of the default type.</summary>
		[Theory]
		[InlineData("Pvi.Cycle", "-1")]
		[InlineData("Pvi.CycleText", "x")]
		public void PviServicePmXferTakesPlcChangesIntoTheView(string sPmId, string sTrigger)
		{
			PviSetup.WithPviService(true, (pviServiceCom, pviServicePmXfer, pmDataView, messages) =>
			{
				uint nFirst = 0;
				uint nNext = 0;
				pmDataView.SetValue(sPmId, 0, sTrigger);
				PviSetup.Wait(() => uint.TryParse(pmDataView.GetValue(sPmId, 0), out nFirst));
				PviSetup.Wait(() => uint.TryParse(pmDataView.GetValue(sPmId, 0), out nNext) && nNext > nFirst);
			});
		}

		/// <summary>
		/// WriteExplicit puts the PM value into the explicit UDINT variable (here one changed in a PM
		/// transaction, so not yet distributed), WriteVariablesExplicite sends it.
		/// </summary>
		[Fact]
		public void PviServicePmXferWritesExplicitItemsOnDemand()
		{
			PviSetup.WithPviService(true, (pviServiceCom, pviServicePmXfer, pmDataView, messages) =>
			{
				pmDataView.SetValue("Pvi.Counter", 0, "5");
				Variable variable = null;
				PviSetup.Wait(() => (variable = pviServicePmXfer.GetVariableByPmIdAndIndex("Pvi.Counter", 0)) != null && variable.IsConnected);
				bool bWritten = false;
				pviServicePmXfer.PviValueWritten += (s, e) => bWritten = true;

				pmDataView.BeginTransaction("Pvi.Counter");
				pmDataView.SetIntValue("Pvi.Counter", 0, 3000000);
				pviServicePmXfer.WriteExplicit("Pvi");
				pviServicePmXfer.WriteVariablesExplicite(new[] { variable });
				PviSetup.Wait(() => bWritten);
				pmDataView.CancelTransaction("Pvi.Counter");
				// the PLC counts on from the value written
				Assert.InRange(uint.Parse(PviSetup.ReadPlc(pviServiceCom, "mainlogic", "gCounter")), 3000000u, 3100000u);
			});
		}

		[Fact]
		public void PviServicePmXferCompletesATransaction()
		{
			PviSetup.WithPviService(true, (pviServiceCom, pviServicePmXfer, pmDataView, messages) =>
			{
				string sReady = null;
				pviServicePmXfer.TransmitTransactionReady += (s, e) => sReady = e.Data;
				pviServicePmXfer.TransactionStart("PviTest");
				pviServicePmXfer.TransactionEnd();
				PviSetup.Wait(() => sReady == "PviTest");
				Assert.Equal(PviServicePmXfer.TransactionStates.Idle, pviServicePmXfer.TransactionState);
			});
		}
	}
}
