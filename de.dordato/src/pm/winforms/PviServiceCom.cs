/*
 * Wraps a PVI services connection as a WinForms component that manages a hierarchy of one service
 * object, its CPUs, their tasks and variables. Initialization waits for the PviManSvcx Windows
 * service to run, then creates and connects the service object. CPUs and tasks created before
 * their parent is connected are queued and connected from the Connected handler. Internal PVI
 * events and lifecycle steps are reported as text through NewMessage, and the service's own error
 * and connection events are forwarded. DeInit tears everything down child-first: task variables,
 * tasks, CPU variables, CPUs, then services.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using System.Collections.Generic;
using System.ServiceProcess;
using System.Diagnostics;

using de.dordato.util;
using de.dordato.winforms;

using BR.AN.PviServices;


namespace de.dordato.pm.winforms
{
  /// <summary>
  /// Component that owns the PVI object tree. The designer's BeginInit/EndInit pair, or an explicit
  /// Init call, triggers connection, and Dispose tears the tree down through DeInit.
  /// </summary>
  [ToolboxBitmap(typeof(PviServiceCom)), ToolboxItem(true)]
  public class PviServiceCom : System.ComponentModel.Component, ISupportInitialize
  {
    #region Private components

    /// <summary>
    /// Set to a 200 ms interval and wired to timerWrite_Tick in InitializeComponent. It is owned by
    /// the components container, so Dispose releases it.
    /// </summary>
    private System.Windows.Forms.Timer timerWrite;
    private System.ComponentModel.IContainer components;

    #endregion


    #region Private members

    // access flag marking a variable with priorized cyclic read
    private const Access AccessPriorizedCyclicRead = (Access)4;

    /// <summary>
    /// Nesting count for ISupportInitialize. PerformInit does work only while this is below 1, so
    /// the connection starts when the outermost EndInit returns the count to zero.
    /// </summary>
    private int initializeDepth = 0;

    // PVI objects. 
    private Service      pviService  = null;    // service object with service nodes
    /// <summary>
    /// Each newly created PVI object takes the current value for its PviUserData and then
    /// increments it. The service object created first gets 0, the next CPU gets 1, and so on.
    /// </summary>
    private uint         nPviObjectCnt = 0;     // will be incremented when a new pvi object will be created (no decrementing in destructor!!!)

    /// <summary>
    /// CPUs created while the service object was not yet connected. pvi_Connected connects them and
    /// clears the list once the service reports Connected.
    /// </summary>
    private List<Cpu> alCpusToBeConnected = new List<Cpu>();
    /// <summary>
    /// Tasks waiting for their CPU to connect, keyed by the CPU's Name. pvi_Connected connects them
    /// when an object with that name raises Connected, then drops the entry.
    /// </summary>
    private Dictionary<string, List<BR.AN.PviServices.Task>> htTasksToBeConnected = new Dictionary<string, List<BR.AN.PviServices.Task>>();

    public int MaxTimeForWndProc = 0;

    private ArrayList alPviObjectsReceived = new ArrayList();

    #endregion


    #region Constructors, Deconstructors, Init, Deinit, Installation, Registration

    public PviServiceCom()
    {
      InitializeComponent();
    }



    public PviServiceCom(IContainer container) : this()
    {
      ///
      /// Required for Windows.Forms Class Composition Designer support
      ///
      container.Add(this);
    }


    /// <summary>
    /// Releases the designer container first, then runs DeInit to disconnect and remove the PVI
    /// objects. An exception from DeInit propagates out of Dispose as an ApplicationException.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if( components != null )
          components.Dispose();

        DeInit();
      }
      base.Dispose( disposing );
    }



    /// <summary>
    /// Ensures the PviManSvcx Windows service is running before creating the PVI service object. It
    /// searches the installed services, then polls for up to 90 seconds in 500 ms steps, starting
    /// the service if it is neither running nor already starting. Any exception from this sequence
    /// goes to ErrorHandling.Raise instead of the caller.
    /// </summary>
    private void PerformInit()
    {
      // Skipped while inside a BeginInit/EndInit block, so calling Init between them does nothing.
      if (initializeDepth < 1)
      {
        SendMessage("InitService", "PVI is activated!");

        try
        {
          // check if pvi service is installed and running (perhaps it has been stopped because the system time has been changed...)
          bool bServiceInstalled = false;
          SendMessage("InitService", "Checking if service is installed!");
          // Finds the service by exact name. If it is not installed, the wait loop is skipped and
          // the service object is still created afterwards.
          foreach (ServiceController sc in ServiceController.GetServices())
          {
            if (sc.ServiceName == "PviManSvcx")
            {
              bServiceInstalled = true;
              break;
            }
          }

          if (bServiceInstalled)
          {
            SendMessage("InitService", "Checking if service is running!");
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            // The loop has three exits: the service reports Running, an InvalidOperationException
            // occurs, or 90000 ms pass. After any of these, execution falls through to
            // CreateAndConnectServiceObject whether or not the service actually started.
            while (stopWatch.ElapsedMilliseconds < 90 * 1000)  // give service 1.5 min to start...
            {
              // try to start service here....
              ServiceController sc = null;
              try
              {
                sc = new ServiceController("PviManSvcx");
                // A fresh ServiceController is built on every pass, so Status reflects the current
                // state rather than a cached one.
                if (sc.Status == ServiceControllerStatus.Running)
                {
                  break;
                }
                // Start is only requested when the service is not already moving toward running.
                // This avoids issuing a second start while one is pending.
                if (sc.Status != ServiceControllerStatus.StartPending && sc.Status != ServiceControllerStatus.ContinuePending)
                {
                  sc.Start();
                }
              }
              catch (Exception exc)
              {
                // Any InvalidOperationException ends the wait. Other exception types are swallowed
                // and the loop retries after the sleep.
                InvalidOperationException excIOP = exc as InvalidOperationException;
                if (excIOP != null)
                {
                  // service already running
                  break;
                }
              }

              // With a 500 ms pause and a 90 s limit, there are about 180 status checks at most.
              System.Threading.Thread.Sleep(500);
            }
          }

          // create service object and connect...
          CreateAndConnectServiceObject();
        }
        catch (Exception exception)
        {
          ErrorHandling.Raise(exception);
        }
      }
    }


    #endregion


    #region ISupportInitialize Members

    /// <summary>
    /// Counts nested initialization blocks. Each call must be matched by one EndInit for the
    /// connection to start.
    /// </summary>
    public void BeginInit()
    {
      initializeDepth++;
    }


    /// <summary>
    /// Decrements the nesting count. When the outermost block closes, the count reaches 0 and Init
    /// runs. Unmatched extra calls push the count negative, and each of them still runs Init.
    /// </summary>
    public void EndInit()
    {
      initializeDepth--;

      if (initializeDepth < 1)
      {
        Init();
      }
    }

    /// <summary>
    /// Public entry point for non-designer use. It delegates to PerformInit, which connects only
    /// when no initialization block is open.
    /// </summary>
    public void Init()
    {
      PerformInit();
    }
    #endregion


    #region Pvi manager

    /// <summary>
    /// Tears down every service in the global ServiceCollection, not only the one this component
    /// created. For each service, each CPU is removed with its tasks and variables, then the
    /// service is disconnected, removed and unhooked. Any exception is rethrown wrapped in an
    /// ApplicationException, and pviService is only cleared when no exception occurred.
    /// </summary>
    public void DeInit()
    {
      try
      {
        //check if shutdown is needed
        List<string> alServiceNamesToBeDeleted = new List<string>();
        // Keys are copied into a list first because the loop below removes entries. Removing from
        // a collection while enumerating it would invalidate the enumerator.
        foreach (string sName in ServiceCollection.Services.Keys)
        {
          alServiceNamesToBeDeleted.Add(sName);
        }

        // delete services
        foreach (string sName in alServiceNamesToBeDeleted)
        {
          // A null lookup result is skipped, so a name without a service object is ignored.
          Service serviceLoc = (Service)ServiceCollection.Services[sName];
          if (serviceLoc != null)
          {
            // delete cpus first
            List<string> alCpuNamesToBeDeleted = new List<string>();
            foreach (string sCpuName in serviceLoc.Cpus.Keys)
            {
              alCpuNamesToBeDeleted.Add(sCpuName);
            }
            // delete cpus now
            foreach (string sCpuName in alCpuNamesToBeDeleted)
            {
              Cpu cpuLoc = serviceLoc.Cpus[sCpuName];

              // RemoveCpu clears the CPU's tasks and variables before disconnecting and removing
              // it from serviceLoc.Cpus. That is why the names are snapshotted beforehand.
              RemoveCpu(cpuLoc);

              SendMessage("DeInit", "Cpu disconnected and removed! Cpu(" + cpuLoc.FullName + ")");
            }

            //remove service now
            serviceLoc.Disconnect();
            // The service is disconnected before it is removed from the global collection. Its
            // handlers are detached afterwards, so events raised during the disconnect still reach
            // pvi_Error and pvi_ConnectionChanged.
            ServiceCollection.Services.Remove(sName);
            RemoveServiceEvents(serviceLoc);

            SendMessage("DeInit", "Service disconnected and removed! Service(" + serviceLoc.FullName + ")");
          }
        }
      }
      catch (Exception e)
      {
        throw new System.ApplicationException("PviServiceCom.DeInit", e);
      }

      // Cleared so that IsInitialized reports false and the lookup methods return null or do
      // nothing until PerformInit runs again.
      this.pviService = null;
    }


    /// <summary>
    /// Builds the container and the write timer. Called from every constructor, so components is
    /// never null after construction.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.timerWrite = new System.Windows.Forms.Timer(this.components);
      // 
      // timerWrite
      // 
      this.timerWrite.Interval = 200;
      this.timerWrite.Tick += new System.EventHandler(this.timerWrite_Tick);
    }
    #endregion


    #region Communication

    // implementation to send messages to the application ( for eg. to display last error or connect / reconnect to media...)
    public event StringEventHandler NewMessage;
    protected void OnNewMessage(StringEventArgs e)
    {
      WinFormUtils.FireEventSynchronized(NewMessage, this, e);
    }


    /// <summary>
    /// Formats a status line as "event: message". For example, ("InitService", "PVI is activated!")
    /// becomes "InitService: PVI is activated!", and an empty event name leaves the message bare.
    /// </summary>
    private void SendMessage(string sEvent, string sMessage)
    {
      OnNewMessage(new StringEventArgs(sEvent == "" ? sMessage : sEvent + ": " + sMessage));
    }

    #endregion

    #region Public Methods

    #region Public Pvi implementation

    /// <summary>
    /// Shared Error handler for the service, CPUs and tasks. It reports the sender's name, address
    /// and error details. Only the object named MatrixPviService has its error forwarded through
    /// PviServiceError.
    /// </summary>
    private void pvi_Error(object sender, PviEventArgs e)
    {
      Base pviBase = sender as Base;
      if (pviBase != null)
      {
        SendMessage("PviError", "Name(" + pviBase.FullName + "), PlcName(" + pviBase.Address + "), ErrorCode(" + pviBase.ErrorCode + "), ErrorText(" + pviBase.ErrorText + "), Action(" + e.Action + ")");

        // The comparison uses Name, so any PVI object carrying this exact name is treated as the
        // service object.
        if (pviBase.Name == "MatrixPviService")
        {
          // communication error with service
          // raise pvi service error event
          OnPviServiceError(sender, e);
        }
      }
    }

    /// <summary>
    /// Shared Connected handler for the service, CPUs, tasks and their variable collections. It
    /// drains the waiting queues so that children connect only after their parent has.
    /// </summary>
    private void pvi_Connected(object sender, PviEventArgs e)
    {
      Base pviBase = sender as Base;
      if (pviBase != null)
      {
        SendMessage("PviConnect", "Name(" + pviBase.FullName + "), PlcName(" + pviBase.Address + "), Connected(" + pviBase.IsConnected + ")");

        if (pviBase.Name == "MatrixPviService")
        {
          // pvi object connected
          // raise pvi service connect event
          OnPviServiceConnected(sender, e);

          // Each CPU queued by AddCpu while the service was disconnected is connected now. The
          // list is then cleared, so a later reconnect of the service does not connect them again.
          foreach (Cpu cpu in alCpusToBeConnected)
          {
            if (cpu != null)
            {
              cpu.Connect();
            }
          }

          alCpusToBeConnected.Clear();
        }

        // Tasks are queued under their CPU's Name. When a CPU named, for example, "Cpu1" connects,
        // every task queued under "Cpu1" is connected and the entry is removed.
        if (htTasksToBeConnected.ContainsKey(pviBase.Name))
        {
          foreach (BR.AN.PviServices.Task tsk in htTasksToBeConnected[pviBase.Name])
          {
            tsk.Connect();
          }
          htTasksToBeConnected.Remove(pviBase.Name);
        }
      }
    }


    /// <summary>
    /// Reports connection state changes of any hooked object. Only the service object's change is
    /// forwarded through PviServiceConnectionChanged.
    /// </summary>
    private void pvi_ConnectionChanged(object sender, PviEventArgs e)
    {
      Base pviBase = sender as Base;
      if (pviBase != null)
      {
        SendMessage("PviConnectionChanged", "Name(" + pviBase.FullName + "), PlcName(" + pviBase.Address + "), Connected(" + pviBase.IsConnected + ")");

        if (pviBase.Name == "MatrixPviService")
        {
          // pvi object connection changed
          // raise pvi service connection changed event
          OnPviServiceConnectionChanged(sender, e);
        }
      }
    }


    /// <summary>
    /// Reports a variable read as text. It calls Value.ToString on the sender without a null check
    /// on Value.
    /// </summary>
    private void pvi_ValueRead(object sender, PviEventArgs e)
    {
      Variable pviVar = sender as Variable;
      if (pviVar != null)
      {
        SendMessage("ValueRead", "Name(" + pviVar.FullName + ") Value(" + pviVar.Value.ToString() + ")");
      }
    }


    private void pvi_ValueWritten(object sender, PviEventArgs e)
    {
      Variable pviVar = sender as Variable;
      if (pviVar != null)
      {
        SendMessage("ValueWritten", "Name(" + pviVar.FullName + ") Value(" + pviVar.Value.ToString() + ")");
      }
    }


    private void pvi_ValueChanged(object sender, VariableEventArgs e)
    {
      Variable pviVar = sender as Variable;
      if (pviVar != null)
      {
        SendMessage("ValueChanged", "Name(" + pviVar.FullName + ") Value(" + pviVar.Value.ToString() + ")");
      }
    }
    #endregion


    #region Pvi service handling

    /// <summary>
    /// service error event
    /// </summary>
    public event PviEventHandler PviServiceError;
    protected void OnPviServiceError(object sender, PviEventArgs e)
    {
      WinFormUtils.FireEventSynchronized(PviServiceError, sender, e);
    }


    /// <summary>
    /// The service object created by CreateAndConnectServiceObject. It is null before
    /// initialization, after DeInit, or when a service of that name already existed in
    /// ServiceCollection.
    /// </summary>
    public BR.AN.PviServices.Service PviService
    {
      get { return this.pviService; }
    }


    /// <summary>
    /// service connected event
    /// </summary>
    public event PviEventHandler PviServiceConnected;
    protected void OnPviServiceConnected(object sender, PviEventArgs e)
    {
      WinFormUtils.FireEventSynchronized(PviServiceConnected, sender, e);
    }


    /// <summary>
    /// service connection changed event
    /// </summary>
    public event PviEventHandler PviServiceConnectionChanged;
    protected void OnPviServiceConnectionChanged(object sender, PviEventArgs e)
    {
      WinFormUtils.FireEventSynchronized(PviServiceConnectionChanged, sender, e);
    }


    /// <summary>
    /// True only when the service object exists and reports connected. CPU and task state is not
    /// considered.
    /// </summary>
    public Boolean IsInitialized
    {
      get { return pviService != null && pviService.IsConnected; }
    }


    /// <summary>
    /// Creates the service object only if none named MatrixPviService is already registered in the
    /// global ServiceCollection. Handlers are attached before Connect, so the Connected
    /// notification reaches pvi_Connected and releases the queued CPUs.
    /// </summary>
    private void CreateAndConnectServiceObject()
    {
      if (!ServiceCollection.Services.ContainsKey("MatrixPviService"))
      {
        SendMessage("Service", "Create new service 'MatrixPviService'!");
        pviService = new Service("MatrixPviService");
        pviService.UserData = new PviUserData("", "", "PviService", nPviObjectCnt++, 0, false, false);
        AddServiceEvents(pviService);

        pviService.Connect();
      }
      else
      {
        // In this case pviService keeps its previous value, which is null on a first
        // initialization. AddCpu and the lookups then do nothing.
        SendMessage("Error", "Creating Service 'MatrixPviService'. Service already exists!");
      }
    }


    /// <summary>
    /// Hooks the three connection-state handlers. RemoveServiceEvents must detach the same three to
    /// avoid duplicate messages after a re-init.
    /// </summary>
    private void AddServiceEvents(BR.AN.PviServices.Service service)
    {
      if (service != null)
      {
        service.Error += new PviEventHandler(pvi_Error);
        service.Connected += new PviEventHandler(pvi_Connected);
        service.ConnectionChanged += new PviEventHandler(pvi_ConnectionChanged);
      }
    }


    private void RemoveServiceEvents(BR.AN.PviServices.Service service)
    {
      if (service != null)
      {
        // A new delegate instance still detaches the earlier one, because delegate equality
        // compares the target object and the method, not the instance.
        service.Error -= new PviEventHandler(pvi_Error);
        service.Connected -= new PviEventHandler(pvi_Connected);
        service.ConnectionChanged -= new PviEventHandler(pvi_ConnectionChanged);
      }
    }


    #endregion


    #region Functions

    /// <summary>
    /// Check if specified Cpu exists
    /// </summary>
    public Boolean CpuExists(String sCpuName)
    {
      // False when no service object exists, so the method is safe to call before initialization.
      if (pviService != null && pviService.Cpus.ContainsKey(sCpuName))
      {
        return true;
      }

      return false;
    }


    /// <summary>
    /// Returns null instead of throwing when the service is missing or the name is unknown.
    /// </summary>
    public Cpu GetCpuByName(String sCpuName)
    {
      Cpu cpu = null;

      if (pviService != null && pviService.Cpus.ContainsKey(sCpuName))
      {
        cpu = pviService.Cpus[sCpuName];
      }

      return cpu;
    }


    /// <summary>
    /// Create and connect new Cpu object
    /// </summary>
    public Cpu AddCpu(PviCpuObjectParam pviCpuObjectParam)
    {
      // Returns null when the service object is missing or the device type is neither TcpIp nor
      // Serial. In those cases nothing is created, hooked or queued.
      Cpu cpu = null;

      if (pviService != null)
      {
        // Duplicate names are rejected with an ArgumentException before any object is built, so an
        // existing CPU is never replaced.
        if (pviService.Cpus.ContainsKey(pviCpuObjectParam.CpuName))
        {
          throw new System.ArgumentException("PviServiceCom.CreateAndConnectCpuObject: the pvi cpu '" + pviCpuObjectParam.CpuName + "' name already exists", "PviCpuObjectParam.CpuName");
        }

        switch (pviCpuObjectParam.DeviceType)
        {
          case DeviceType.TcpIp:
            SendMessage("Cpu", "Cpu create and connect! Name(" + pviCpuObjectParam.CpuName + "), IpAddress(" + pviCpuObjectParam.IpAddress + "), PortNr(" + pviCpuObjectParam.PortNumber.ToString() + "), SourceAddress(" + pviCpuObjectParam.SA.ToString() + ")");
            cpu = new Cpu(pviService, pviCpuObjectParam.CpuName);
            cpu.UserData = new PviUserData("", "", cpu.Address, nPviObjectCnt++, 0, false, false);
            cpu.Connection.DeviceType = pviCpuObjectParam.DeviceType;
            cpu.Connection.ResponseTimeout = pviCpuObjectParam.ResponseTimeout;

            cpu.Connection.TcpIp.SourceStation = pviCpuObjectParam.SA;
            // With AutomaticDA set, DestinationStation is left at whatever the library assigns,
            // and only the source station is written.
            if (!pviCpuObjectParam.AutomaticDA)
            {
              cpu.Connection.TcpIp.DestinationStation = pviCpuObjectParam.DA;
            }
            // Destination IP and port are written together, and only when automatic address
            // resolution is off. RemotePort is ignored otherwise.
            if (!pviCpuObjectParam.AutomaticIpAddress)
            {
              cpu.Connection.TcpIp.DestinationIpAddress = pviCpuObjectParam.IpAddress;
              cpu.Connection.TcpIp.RemotePort = pviCpuObjectParam.PortNumber;
            }

            break;

          case DeviceType.Serial:
            SendMessage("Cpu", "Cpu create and connect! Name(" + pviCpuObjectParam.CpuName + "), BaudRate(" + pviCpuObjectParam.BaudRate.ToString() + "), Channel(" + pviCpuObjectParam.Channel.ToString() + ")");
            cpu = new Cpu(pviService, pviCpuObjectParam.CpuName);
            cpu.UserData = new PviUserData("", "", cpu.Address, nPviObjectCnt++, 0, false, false);
            cpu.Connection.DeviceType = pviCpuObjectParam.DeviceType;
            cpu.Connection.Serial.BaudRate = pviCpuObjectParam.BaudRate;
            cpu.Connection.Serial.Channel = pviCpuObjectParam.Channel;

            break;
        }

        // Handlers are attached before Connect so the CPU's own Connected event reaches
        // pvi_Connected. That handler flushes the tasks queued under this CPU's name.
        if (cpu != null)
        {
          AddCpuEvents(cpu);
          // If the service is not connected yet, the CPU is queued and connected from
          // pvi_Connected once the service reports Connected.
          if (pviService.IsConnected)
          {
            // the service object is connected, so connect the created cpu now...
            cpu.Connect();
          }
          else
          {
            // remind this cpu when the service is connected later.....
            alCpusToBeConnected.Add(cpu);
          }
        }
      }

      return cpu;
    }


    /// <summary>
    /// Removes child objects first: ClearCpu removes the tasks and CPU variables, then the handlers
    /// are detached, the CPU is disconnected and deleted from its service's Cpus collection. A null
    /// CPU is ignored.
    /// </summary>
    public void RemoveCpu(Cpu cpu)
    {
      if (cpu != null)
      {
        ClearCpu(cpu);
        RemoveCpuEvents(cpu);

        cpu.Disconnect();
        // Uses the CPU's own Service reference, so it also works for CPUs owned by services other
        // than pviService.
        cpu.Service.Cpus.Remove(cpu.Name);
      }
    }


    private void AddCpuEvents(Cpu cpu)
    {
      cpu.Error += new PviEventHandler(pvi_Error);
      cpu.Connected += new PviEventHandler(pvi_Connected);
      cpu.ConnectionChanged += new PviEventHandler(pvi_ConnectionChanged);

      // Variable-collection events are hooked for the CPU-level variables only. Task variables are
      // hooked separately in AddTaskEvents.
      cpu.Variables.Connected += new PviEventHandler(pvi_Connected);
      cpu.Variables.ValueChanged += new VariableEventHandler(pvi_ValueChanged);
    }


    private void RemoveCpuEvents(Cpu cpu)
    {
      cpu.Error -= new PviEventHandler(pvi_Error);
      cpu.Connected -= new PviEventHandler(pvi_Connected);
      cpu.ConnectionChanged -= new PviEventHandler(pvi_ConnectionChanged);

      cpu.Variables.Connected -= new PviEventHandler(pvi_Connected);
      cpu.Variables.ValueChanged -= new VariableEventHandler(pvi_ValueChanged);
    }


    /// <summary>
    /// Task names are snapshotted because RemoveTask deletes entries from cpu.Tasks while the list
    /// is walked. Afterwards, the CPU-level variables are counted, disconnected and cleared, and
    /// the count is reported.
    /// </summary>
    private void ClearCpu(Cpu cpu)
    {
      // delete tasks first
      List<string> alTaskNamesToBeDeleted = new List<string>();
      foreach (string sTaskName in cpu.Tasks.Keys)
      {
        alTaskNamesToBeDeleted.Add(sTaskName);
      }
      // delete tasks now
      foreach (string sTaskName in alTaskNamesToBeDeleted)
      {
        Task task = cpu.Tasks[sTaskName];

        RemoveTask(task);

        SendMessage("DeInit", "Task disconnected and removed! Task(" + task.FullName + ")");
      }

      // The count is taken before Clear so the message reports how many variables were removed
      // rather than 0.
      int  nNrOfVariables = 0;

      nNrOfVariables = cpu.Variables.Count;

      cpu.Variables.Disconnect();
      cpu.Variables.Clear();

      SendMessage("DeInit", "Cpu variables disconnected and removed! Cpu(" + cpu.FullName + ") NrOfVariables(" + nNrOfVariables + ")");
    }


    /// <summary>
    /// Attaches the handler to the variable collection of every task present now and to the CPU's
    /// own variables. Tasks added afterwards do not receive it, and calling this twice makes the
    /// handler fire twice.
    /// </summary>
    public void AddValueChangedEventHandler(Cpu cpu, VariableEventHandler variableEventHandler)
    {
      foreach (BR.AN.PviServices.Task task in cpu.Tasks.Values)
      {
        task.Variables.ValueChanged += variableEventHandler;
      }
      cpu.Variables.ValueChanged += variableEventHandler;
    }


    /// <summary>
    /// Must be given the same handler delegate used when attaching. Tasks added after the attach
    /// call simply have nothing to detach.
    /// </summary>
    public void RemoveValueChangedEventHandler(Cpu cpu, VariableEventHandler variableEventHandler)
    {
      foreach (BR.AN.PviServices.Task task in cpu.Tasks.Values)
      {
        task.Variables.ValueChanged -= variableEventHandler;
      }
      cpu.Variables.ValueChanged -= variableEventHandler;
    }


    /// <summary>
    /// Same pattern as the ValueChanged helper, applied to ValueRead. The handler covers only tasks
    /// that exist at the time of the call.
    /// </summary>
    public void AddValueReadEventHandler(Cpu cpu, PviEventHandler pviEventHandler)
    {
      foreach (BR.AN.PviServices.Task task in cpu.Tasks.Values)
      {
        task.Variables.ValueRead += pviEventHandler;
      }
      cpu.Variables.ValueRead += pviEventHandler;
    }


    public void RemoveValueReadEventHandler(Cpu cpu, PviEventHandler pviEventHandler)
    {
      foreach (BR.AN.PviServices.Task task in cpu.Tasks.Values)
      {
        task.Variables.ValueRead -= pviEventHandler;
      }
      cpu.Variables.ValueRead -= pviEventHandler;
    }


    public void AddValueWrittenEventHandler(Cpu cpu, PviEventHandler pviEventHandler)
    {
      foreach (BR.AN.PviServices.Task task in cpu.Tasks.Values)
      {
        task.Variables.ValueWritten += pviEventHandler;
      }
      cpu.Variables.ValueWritten += pviEventHandler;
    }


    public void RemoveValueWrittenEventHandler(Cpu cpu, PviEventHandler pviEventHandler)
    {
      foreach (BR.AN.PviServices.Task task in cpu.Tasks.Values)
      {
        task.Variables.ValueWritten -= pviEventHandler;
      }
      cpu.Variables.ValueWritten -= pviEventHandler;
    }


    /// <summary>
    /// Besides the variable collections, this attaches to the CPU's own Error and to the task
    /// collection's Error, so errors from tasks added later still arrive through cpu.Tasks.
    /// </summary>
    public void AddPviErrorEventHandler(Cpu cpu, PviEventHandler pviEventHandler)
    {
      cpu.Error += pviEventHandler;
      cpu.Tasks.Error += pviEventHandler;
      foreach (BR.AN.PviServices.Task task in cpu.Tasks.Values)
      {
        task.Variables.Error += pviEventHandler;
      }
      cpu.Variables.Error += pviEventHandler;
    }


    public void RemovePviErrorEventHandler(Cpu cpu, PviEventHandler pviEventHandler)
    {
      cpu.Error -= pviEventHandler;
      cpu.Tasks.Error -= pviEventHandler;
      foreach (BR.AN.PviServices.Task task in cpu.Tasks.Values)
      {
        task.Variables.Error -= pviEventHandler;
      }
      cpu.Variables.Error -= pviEventHandler;
    }


    /// <summary>
    /// Attaches to CPU, task collection and variable collection Connected events. As with the error
    /// helper, cpu.Tasks.Connected also covers tasks added later.
    /// </summary>
    public void AddPviConnectedEventHandler(Cpu cpu, PviEventHandler pviEventHandler)
    {
      cpu.Connected += pviEventHandler;
      cpu.Tasks.Connected += pviEventHandler;
      foreach (BR.AN.PviServices.Task task in cpu.Tasks.Values)
      {
        task.Variables.Connected += pviEventHandler;
      }
      cpu.Variables.Connected += pviEventHandler;
    }


    public void RemovePviConnectedEventHandler(Cpu cpu, PviEventHandler pviEventHandler)
    {
      cpu.Connected -= pviEventHandler;
      cpu.Tasks.Connected -= pviEventHandler;
      foreach (BR.AN.PviServices.Task task in cpu.Tasks.Values)
      {
        task.Variables.Connected -= pviEventHandler;
      }
      cpu.Variables.Connected -= pviEventHandler;
    }


    /// <summary>
    /// Attaches DataValidated to each current task's variables and to the CPU variables. The CPU
    /// object and task collection themselves are not hooked.
    /// </summary>
    public void AddPviDataValidatedEventHandler(Cpu cpu, PviEventHandler pviEventHandler)
    {
      foreach (BR.AN.PviServices.Task task in cpu.Tasks.Values)
      {
        task.Variables.DataValidated += pviEventHandler;
      }
      cpu.Variables.DataValidated += pviEventHandler;
    }


    public void RemovePviDataValidatedEventHandler(Cpu cpu, PviEventHandler pviEventHandler)
    {
      foreach (BR.AN.PviServices.Task task in cpu.Tasks.Values)
      {
        task.Variables.DataValidated -= pviEventHandler;
      }
      cpu.Variables.DataValidated -= pviEventHandler;
    }


    /// <summary>
    /// Short-circuit evaluation guards each step: the CPU indexer is only used after ContainsKey
    /// confirms the CPU exists.
    /// </summary>
    public Boolean TaskExists(String sCpuName, String sTaskName)
    {
      if (
        pviService != null
        && pviService.Cpus.ContainsKey(sCpuName)
        && pviService.Cpus[sCpuName].Tasks.ContainsKey(sTaskName))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Returns null when the service, CPU or task is missing, rather than throwing.
    /// </summary>
    public Task GetTaskByName(String sCpuName, String sTaskName)
    {
      Task task = null;

      if (pviService != null
        && pviService.Cpus.ContainsKey(sCpuName)
        && pviService.Cpus[sCpuName].Tasks.ContainsKey(sTaskName))
      {
        task = pviService.Cpus[sCpuName].Tasks[sTaskName];
      }

      return task;
    }


    /// <summary>
    /// Create and connect new Task
    /// </summary>
    public Task AddTask(Cpu cpu, String sTaskName)
    {
      // Returns null without queueing anything unless the service exists and is connected and a
      // CPU was given.
      Task task = null;

      if ((pviService != null) && pviService.IsConnected && (cpu != null))
      {
        if (cpu.Tasks.ContainsKey(sTaskName))
        {
          // Duplicate task names are rejected with an ArgumentException, so an existing task is
          // never replaced.
          throw new System.ArgumentException("PviServiceCom.CreateAndConnectTaskObject: CpuName '" + cpu.FullName + "', TaskName '" + sTaskName + "' lready exists", "PviCpuObjectParam.CpuName");
        }

        SendMessage("Task", "Task create and connect!  CpuName(" + cpu.FullName + "), TaskName(" + sTaskName + ")");
        task = new Task(cpu, sTaskName);
        task.UserData = new PviUserData("", sTaskName, "", nPviObjectCnt++, 0, false, false);
      }

      if (task != null)
      {
        AddTaskEvents(task);

        // A task on a connected CPU connects immediately. Otherwise it waits under the CPU's Name
        // until pvi_Connected sees that CPU connect.
        if (cpu.IsConnected)
        {
          // the service and the cpu objects are connected, so connect the created task now...
          task.Connect();
        }
        else
        {
          // remind this task when the cpu is connected later.....
          if (htTasksToBeConnected.ContainsKey(cpu.Name) == false)
            htTasksToBeConnected[cpu.Name] = new List<BR.AN.PviServices.Task>();
          // Several tasks can wait on one CPU. For example, two AddTask calls on a disconnected
          // "Cpu1" produce a two-entry list under "Cpu1".
          htTasksToBeConnected[cpu.Name].Add(task);
        }

      }

      return task;
    }

    /// <summary>
    /// Clears the task's variables, detaches its handlers, disconnects it, then deletes it from the
    /// parent CPU's Tasks by name. A null task is ignored.
    /// </summary>
    public void RemoveTask(BR.AN.PviServices.Task task)
    {
      if (task != null)
      {
        ClearTask(task);
        RemoveTaskEvents(task);

        task.Disconnect();
        Cpu cpu = task.Parent as Cpu;
        cpu.Tasks.Remove(task.Name);
      }
    }


    private void AddTaskEvents(BR.AN.PviServices.Task task)
    {
      task.Error += new PviEventHandler(pvi_Error);
      task.Connected += new PviEventHandler(pvi_Connected);
      task.ConnectionChanged += new PviEventHandler(pvi_ConnectionChanged);

      task.Variables.Connected += new PviEventHandler(pvi_Connected);
      task.Variables.ValueChanged += new VariableEventHandler(pvi_ValueChanged);
    }


    private void RemoveTaskEvents(BR.AN.PviServices.Task task)
    {
      task.Error -= new PviEventHandler(pvi_Error);
      task.Connected -= new PviEventHandler(pvi_Connected);
      task.ConnectionChanged -= new PviEventHandler(pvi_ConnectionChanged);

      task.Variables.Connected -= new PviEventHandler(pvi_Connected);
      task.Variables.ValueChanged -= new VariableEventHandler(pvi_ValueChanged);
    }


    /// <summary>
    /// Counts, disconnects and clears the task's variables and reports how many were removed. A
    /// null task is ignored.
    /// </summary>
    private void ClearTask(BR.AN.PviServices.Task task)
    {
      if (task == null)
        return;

      int nNrOfVariables = 0;

      nNrOfVariables = task.Variables.Count;

      task.Variables.Disconnect();
      task.Variables.Clear();

      SendMessage("DeInit", "Task variables disconnected and removed! Task(" + task.FullName + ") NrOfVariables(" + nNrOfVariables.ToString() + ")");
    }


    /// <summary>
    /// This and the accessors below resolve the variable through GetVariableByName and dereference
    /// it directly. An unknown CPU, variable or missing service yields null there, so these calls
    /// throw NullReferenceException.
    /// </summary>
    public Value Value(String sCpuName, String sTaskName, String sVarName)
    {
      return GetVariableByName(sCpuName, sTaskName, sVarName).Value;
    }


    public Boolean IsDataValid(String sCpuName, String sTaskName, String sVarName)
    {
      return GetVariableByName(sCpuName, sTaskName, sVarName).DataValid;
    }


    public Boolean IsConnected(String sCpuName, String sTaskName, String sVarName)
    {
      return GetVariableByName(sCpuName, sTaskName, sVarName).IsConnected;
    }


    public String GetFullName(String sCpuName, String sTaskName, String sVarName)
    {
      return GetVariableByName(sCpuName, sTaskName, sVarName).FullName;
    }


    public void SetActive(String sCpuName, String sTaskName, String sVarName, Boolean bActive)
    {
      GetVariableByName(sCpuName, sTaskName, sVarName).Active = bActive;
    }


    public Boolean GetActive(String sCpuName, String sTaskName, String sVarName)
    {
      return GetVariableByName(sCpuName, sTaskName, sVarName).Active;
    }


    public void SetWriteValueAutomatic(String sCpuName, String sTaskName, String sVarName, Boolean bWriteValueAutomatic)
    {
      GetVariableByName(sCpuName, sTaskName, sVarName).WriteValueAutomatic = bWriteValueAutomatic;
    }


    public Boolean GetWriteValueAutomatic(String sCpuName, String sTaskName, String sVarName)
    {
      return GetVariableByName(sCpuName, sTaskName, sVarName).WriteValueAutomatic;
    }


    public void SetPollingMode(String sCpuName, String sTaskName, String sVarName, Boolean bPolling)
    {
      GetVariableByName(sCpuName, sTaskName, sVarName).Polling = bPolling;
    }


    public Boolean GetPollingMode(String sCpuName, String sTaskName, String sVarName)
    {
      return GetVariableByName(sCpuName, sTaskName, sVarName).Polling;
    }


    public void SetRefreshTime(String sCpuName, String sTaskName, String sVarName, int nRefreshTime)
    {
      GetVariableByName(sCpuName, sTaskName, sVarName).RefreshTime = nRefreshTime;
    }


    public int GetRefreshTime(String sCpuName, String sTaskName, String sVarName)
    {
      return GetVariableByName(sCpuName, sTaskName, sVarName).RefreshTime;
    }


    /// <summary>
    /// Assigns Access only when it differs from the current value, so setting the same mode again
    /// writes nothing to the variable.
    /// </summary>
    public void SetAccessMode(String sCpuName, String sTaskName, String sVarName, Access access)
    {
      Variable pviVar = GetVariableByName(sCpuName, sTaskName, sVarName);

      if (pviVar.Access != access)
      {
        pviVar.Access = access;
      }
    }


    public Access GetAccessMode(String sCpuName, String sTaskName, String sVarName)
    {
      return GetVariableByName(sCpuName, sTaskName, sVarName).Access;
    }


    /// <summary>
    /// An empty task name selects the CPU-level variable collection. A named task that does not
    /// exist throws ArgumentException, while a missing service, CPU or variable returns null.
    /// </summary>
    public Variable GetVariableByName(String sCpuName, String sTaskName, String sVarName)
    {
      Variable pviVar = null;

      if (pviService != null)
      {
        Cpu cpu = pviService.Cpus[sCpuName];
        if (cpu != null)
        {
          Task task = null;
          if (sTaskName != "")
          {
            task = cpu.Tasks[sTaskName];
            if (task != null)
            {
              if (task.Variables.ContainsKey(sVarName))
              {
                pviVar = task.Variables[sVarName];
              }
            }
            else
            {
              throw new System.ArgumentException("Getting PviVar '" + sVarName + "' failed. Task '" + sTaskName + "' not found", "sTaskName");
            }
          }
          else
          {
            if (cpu.Variables.ContainsKey(sVarName))
            {
              pviVar = cpu.Variables[sVarName];
            }
          }
        }
      }
      return pviVar;
    }


    /// <summary>
    /// Matches on Address instead of Name by scanning every variable. If several share the address,
    /// the last one enumerated is returned.
    /// </summary>
    public Variable GetVariableByAddress(String sCpuName, String sTaskName, String sVarAddress)
    {
      Variable pviVar = null;

      if (pviService != null)
      {
        Cpu cpu = pviService.Cpus[sCpuName];
        if (cpu != null)
        {
          Task task = null;
          if (sTaskName != "")
          {
            task = cpu.Tasks[sTaskName];
            if (task != null)
            {
              foreach (Variable var in task.Variables.Values)
              {
                if (var.Address == sVarAddress)
                  pviVar = var;
              }
            }
            else
            {
              throw new System.ArgumentException("Getting PviVar '" + sVarAddress + "' failed. Task '" + sTaskName + "' not found", "sTaskName");
            }
          }
          else
          {
            foreach (Variable var in cpu.Variables.Values)
            {
              if (var.Address == sVarAddress)
                pviVar = var;
            }
          }
        }
      }
      return pviVar;
    }


    /// <summary>
    /// Picks the variable collection by the runtime type of pviBase (Service, Cpu or Task) and
    /// filters it by access compatibility. Any other type or null gives an empty array.
    /// </summary>
    public Variable[] GetVariables(Base pviBase, Access accessMode)
    {
      List<Variable> variables = new List<Variable>();

      Service service = pviBase as Service;
      if (service != null)
      {
        variables.AddRange(GetVariablesWithCompatibleAccessMode(service.Variables, accessMode));
        return variables.ToArray();
      }
      else
      {
        Cpu cpu = pviBase as Cpu;
        if (cpu != null)
        {
          variables.AddRange(GetVariablesWithCompatibleAccessMode(cpu.Variables, accessMode));
          return variables.ToArray();
        }
        else
        {
          Task task = pviBase as Task;
          if (task != null)
          {
            variables.AddRange(GetVariablesWithCompatibleAccessMode(task.Variables, accessMode));
            return variables.ToArray();
          }
          else
            return variables.ToArray();
        }
      }
    }


    /// <summary>
    /// Returns the variables whose Access is compatible with accessMode. For Read, a variable with
    /// Read or ReadWrite qualifies; for Write, one with Write or ReadWrite; for ReadWrite, any of
    /// Read, Write or ReadWrite. For example, accessMode ReadWrite with a Write variable fails the
    /// first three tests and is added by the fourth. A variable whose Access carries extra flag
    /// bits equals none of these values and is left out.
    /// </summary>
    private Variable[] GetVariablesWithCompatibleAccessMode(VariableCollection variableCollection, Access accessMode)
    {
      List<Variable> variables = new List<Variable>();

      foreach (Variable variable in variableCollection.Values)
      {
        if (accessMode == Access.Read && (variable.Access == Access.Read || variable.Access == Access.ReadWrite))
        {
          variables.Add(variable);
        }
        else if ((accessMode == Access.Read || accessMode == Access.ReadWrite) && (variable.Access == Access.Read || variable.Access == Access.ReadWrite))
        {
          variables.Add(variable);
        }
        else if (accessMode == Access.Write && (variable.Access == Access.Write || variable.Access == Access.ReadWrite))
        {
          variables.Add(variable);
        }
        else if ((accessMode == Access.Write || accessMode == Access.ReadWrite) && (variable.Access == Access.Write || variable.Access == Access.ReadWrite))
        {
          variables.Add(variable);
        }
        else if (accessMode == Access.ReadWrite && variable.Access == Access.ReadWrite)
        {
          variables.Add(variable);
        }
      }

      return variables.ToArray();
    }


    /// <summary>
    /// Convenience overload for variables without an external id. It passes an empty id and index 0
    /// into the user data.
    /// </summary>
    public Variable AddVariable(String sCpuName, String sTaskName, String sVarName, String sVarAddress, int nRefreshTime, Access access, Boolean bActive, Boolean bWriteValueAutomatic)
    {
      return AddVariable(sCpuName, sTaskName, sVarName, sVarAddress, nRefreshTime, access, bActive, bWriteValueAutomatic, "", 0);
    }
    /// <summary>
    /// Creates and connects a variable on a task, or on the CPU when sTaskName is empty. It returns
    /// null if the service or CPU is missing, and throws ArgumentException if the task is missing
    /// or the name is already taken. Before connecting, it sets access, automatic writing,
    /// activity, refresh time, address, polling and user data.
    /// </summary>
    public Variable AddVariable(String sCpuName, String sTaskName, String sVarName, String sVarAddress, int nRefreshTime, Access access, Boolean bActive, Boolean bWriteValueAutomatic, String sPmId, int nVarIndex)
    {
      Variable pviVar = null;

      if (pviService != null)
      {
        Cpu cpu = pviService.Cpus[sCpuName];
        if (cpu != null)
        {
          Task task = null;
          if (sTaskName != "")
          {
            task = cpu.Tasks[sTaskName];
            if (task != null)
            {
              // Check if variable object already exists
              pviVar = task.Variables[sVarName];
            }
            else
            {
              throw new System.ArgumentException("Adding PviVar '" + sVarName + "' failed. Task '" + sTaskName + "' not found", "sTaskName");
            }
          }
          else
          {
            // Check if variable object already exists
            pviVar = cpu.Variables[sVarName];
          }

          // Only a fresh name proceeds. An existing variable of the same name triggers the
          // ArgumentException below instead of being reused.
          if (pviVar == null)
          {
            // Variable object does not exist
            if (task != null)
            {
              pviVar = new Variable(task, sVarName);
            }
            else
            {
              pviVar = new Variable(cpu, sVarName);
            }

            // Detects the prioritized cyclic read bit (value 4) in the requested access. The
            // result is kept in the user data even when the bit is stripped below.
            Boolean bHasPriorizedCyclicRead = (access & AccessPriorizedCyclicRead) > 0;

            // An inactive variable loses the prioritized bit. For example, access Read|4 with
            // bActive false is stored as plain Read.
            if (bActive == false)
            {
              pviVar.Access = access & ~AccessPriorizedCyclicRead;
            }
            else
            {
              pviVar.Access = access;
            }

            // Automatic writing is only enabled on active variables. The requested flag is still
            // recorded unchanged in the user data.
            if (bActive == true)
            {
              pviVar.WriteValueAutomatic = bWriteValueAutomatic;
            }
            else
            {
              pviVar.WriteValueAutomatic = false;
            }
            pviVar.Active = bActive;

            pviVar.RefreshTime = nRefreshTime;
            pviVar.Address = sVarAddress;
            // With the prioritized bit present, the expression below evaluates to false because
            // the masked value is greater than 0. The variable therefore does not poll, while
            // every variable without the bit gets Polling true. The counter is then stored in the
            // user data and post-incremented, and Connect is called even for inactive variables.
            if (bHasPriorizedCyclicRead)
            {
              pviVar.Polling = ((access & AccessPriorizedCyclicRead) <= 0) && bActive;
            }
            else
            {
              pviVar.Polling = true;
            }

            // Data set userdata for later evaluation
            // store user specific attribute to pvi var 
            pviVar.UserData = new PviUserData(sPmId, sTaskName, pviVar.Address, nPviObjectCnt++, nVarIndex, bHasPriorizedCyclicRead, bWriteValueAutomatic);


            // Varaible immer aktive....
            pviVar.Connect();
          }
          else
          {
            // Variable object already exists
            throw new System.ArgumentException("PVI variable object could not be created, because it is already in the collection!", sVarName);
          }
        }
      }

      return pviVar;
    }


    /// <summary>
    /// Finds the variable by name the same way as GetVariableByName. It deactivates and disconnects
    /// it, then removes it from whichever collection owns it. An unknown variable is silently
    /// ignored, and a missing task throws.
    /// </summary>
    public void RemoveVariable(String sCpuName, String sTaskName, String sVarName)
    {
      if (pviService != null)
      {
        Cpu cpu = pviService.Cpus[sCpuName];
        if (cpu != null)
        {
          Task task = null;
          Variable pviVar = null;
          if (sTaskName != "")
          {
            task = cpu.Tasks[sTaskName];
            if (task != null)
            {
              pviVar = task.Variables[sVarName];
            }
            else
            {
              throw new System.ArgumentException("Removing PviVar '" + sVarName + "' failed. Task '" + sTaskName + "' not found", "sTaskName");
            }
          }
          else
          {
            pviVar = cpu.Variables[sVarName];
          }
          if (pviVar != null)
          {
            // Deactivated before Disconnect(true), so no further cyclic activity is requested
            // while the variable is being torn down.
            pviVar.Active = false;
            pviVar.Disconnect(true);

            // The same emptiness test as above selects the collection. When the name is non-empty,
            // task is known to be non-null here, because a null task would already have thrown.
            if (sTaskName != "")
            {
              task.Variables.Remove(sVarName);
            }
            else
            {
              cpu.Variables.Remove(sVarName);
            }
          }
        }
      }
    }

    /// <summary>
    /// Removes a variable given directly, resolving its owner from Parent: it tries Cpu first, then
    /// Task, then Service. A null variable, or one whose parent is none of these, is deactivated
    /// and disconnected but not removed from any collection.
    /// </summary>
    public void RemoveVariable(BR.AN.PviServices.Variable variable)
    {
      if (variable != null)
      {
        Service service = null;
        Cpu cpu = variable.Parent as Cpu;
        Task task = null;
        if (cpu == null)
          task = variable.Parent as Task;
        if (task == null)
          service = variable.Parent as Service;

        // Unlike the name-based overload, this calls Disconnect without an argument after clearing
        // Active.
        variable.Active = false;
        variable.Disconnect();

        if (cpu != null)
        {
          cpu.Variables.Remove(variable.Name);
        }
        else if (task != null)
        {
          task.Variables.Remove(variable.Name);
        }
        else if (service != null)
        { 
          service.Variables.Remove(variable.Name);
        }
      }
    }

    #endregion


    #endregion

    private void timerWrite_Tick(object sender, System.EventArgs e)
    {
    }

  }
}
