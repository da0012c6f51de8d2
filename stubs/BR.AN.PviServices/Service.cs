// Stand-in for the PVI services library (BR.AN.PviServices): the service object, the client's
// link to the PVI manager. Here the manager is in-process, so a service always connects.
namespace BR.AN.PviServices
{
    public class Service : Base
    {
        private readonly CpuCollection cpus = new CpuCollection();
        private readonly VariableCollection variables = new VariableCollection();

        /// <summary> Creates the service and adds it to ServiceCollection.Services. </summary>
        public Service(string name) : base(null, name)
        {
            ServiceCollection.Services.Items.Add(this);
        }

        public CpuCollection Cpus
        {
            get { return cpus; }
        }

        public VariableCollection Variables
        {
            get { return variables; }
        }

        internal override bool CheckOnPlc(out int nError, out string sError)
        {
            nError = 0;
            sError = "";
            return true;
        }
    }
}
