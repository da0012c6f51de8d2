// Stand-in for the PVI services library (BR.AN.PviServices): a task (program) of the PLC. It
// connects when the simulated PLC has variables of that task.
namespace BR.AN.PviServices
{
    public class Task : Base
    {
        private readonly Cpu cpu;
        private readonly VariableCollection variables = new VariableCollection();

        /// <summary> Creates the task and adds it to cpu.Tasks. </summary>
        public Task(Cpu cpu, string name) : base(cpu, name)
        {
            this.cpu = cpu;
            cpu.Tasks.Items.Add(this);
        }

        /// <summary> Local variables of the task. </summary>
        public VariableCollection Variables
        {
            get { return variables; }
        }

        internal override bool CheckOnPlc(out int nError, out string sError)
        {
            if (!SimPlc.IsReachable(out nError, out sError))
                return false;
            if (SimPlc.TaskExists(Address))
                return true;
            nError = SimPlc.ErrorObjectNotFound;
            sError = "Task '" + Address + "' not found on the PLC";
            return false;
        }

        internal override void OnConnected(PviEventArgs e)
        {
            base.OnConnected(e);
            if (cpu.Tasks.Items.Get(Name) == this)
                cpu.Tasks.OnConnected(this, e);
        }

        internal override void OnError(PviEventArgs e)
        {
            base.OnError(e);
            if (cpu.Tasks.Items.Get(Name) == this)
                cpu.Tasks.OnError(this, e);
        }
    }
}
