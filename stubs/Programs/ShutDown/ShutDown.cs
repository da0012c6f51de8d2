// Stand-in for the Windows program ShutDown.exe, which MF.ShutDownSystem starts from the program folder
// ("Herunterfahren" on PageShutDown) with the arguments /L /Y /T:<UserInterface/ShutDownDelay>: shut
// this computer down after that many seconds. Shutting down the machine the program runs on is not
// harmless here, so the stand-in only records the request: it appends a line with the time and the
// arguments to ShutDown.log next to itself. Exit code 0 when the line was written, 1 otherwise.
using System;
using System.IO;

namespace ShutDown
{
    class ShutDown
    {
        static int Main(string[] args)
        {
            try
            {
                string sLogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ShutDown.log");
                File.AppendAllText(sLogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ShutDown " + string.Join(" ", args) + Environment.NewLine);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("ShutDown: " + ex.Message);
                return 1;
            }
            return 0;
        }
    }
}
