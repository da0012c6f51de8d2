// Stand-in for the PVI services library (BR.AN.PviServices): the Cpu object (one PLC) and its
// connection settings. Every Cpu reaches the one simulated PLC of the process (SimPlc), whatever
// address it is given; the settings are kept as set.
namespace BR.AN.PviServices
{
    public class Cpu : Base
    {
        private readonly Service service;
        private readonly Connection connection = new Connection();
        private readonly TaskCollection tasks = new TaskCollection();
        private readonly VariableCollection variables = new VariableCollection();

        /// <summary> Creates the cpu and adds it to service.Cpus. </summary>
        public Cpu(Service service, string name) : base(service, name)
        {
            this.service = service;
            service.Cpus.Items.Add(this);
        }

        public Service Service
        {
            get { return service; }
        }

        public Connection Connection
        {
            get { return connection; }
        }

        public TaskCollection Tasks
        {
            get { return tasks; }
        }

        /// <summary> Global variables of the PLC. </summary>
        public VariableCollection Variables
        {
            get { return variables; }
        }

        internal override bool CheckOnPlc(out int nError, out string sError)
        {
            if (connection.DeviceType == DeviceType.UNKNOWN)
            {
                nError = SimPlc.ErrorNoDevice;
                sError = "No connection device set for cpu " + Name;
                return false;
            }
            return SimPlc.IsReachable(out nError, out sError);
        }
    }

    public class Connection
    {
        private readonly TcpIp tcpIp = new TcpIp();
        private readonly Serial serial = new Serial();

        internal Connection()
        {
            ResponseTimeout = 1000;
        }

        public DeviceType DeviceType { get; set; }

        /// <summary> Milliseconds to wait for an answer of the PLC. </summary>
        public int ResponseTimeout { get; set; }

        public TcpIp TcpIp
        {
            get { return tcpIp; }
        }

        public Serial Serial
        {
            get { return serial; }
        }
    }

    public class TcpIp
    {
        internal TcpIp()
        {
            RemotePort = 11159;
        }

        public byte SourceStation { get; set; }
        public byte DestinationStation { get; set; }
        public string DestinationIpAddress { get; set; }
        public uint RemotePort { get; set; }
    }

    public class Serial
    {
        internal Serial()
        {
            BaudRate = 57600;
            Channel = 1;
        }

        public int BaudRate { get; set; }
        public byte Channel { get; set; }
    }
}
