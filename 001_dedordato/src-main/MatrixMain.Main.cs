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
            Run();
        }
    }
}
