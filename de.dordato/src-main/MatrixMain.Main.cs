using System;
using System.IO;
using System.Windows.Forms;

namespace de.dordato.framework.matrix
{
    /// <summary>
    /// The program's entry: MF's services for the program's folder (a root that ends in a
    /// separator), then the start in MatrixMain.Run.
    /// </summary>
    partial class MatrixMain
    {
        [STAThread]
        static void Main()
        {
            MF.Create_MF_Services(Application.StartupPath + Path.DirectorySeparatorChar);
            // Under Mono, libgdiplus sets up its fonts on the first text measurement, and that setup
            // is not thread-safe: it must be done here before Run's splash thread and this thread
            // both create forms.
            new Form().Dispose();
            Run();
        }
    }
}
