// Stand-in for the Windows helper program StartDelayed.exe, which restarts the program after it has
// ended. MF starts it from the program folder (FinishAndRestartApplication) or from the unpacked update
// (FinishAndRestartApplicationForUpdate, PageUpdate, Updater) with these arguments:
//   "<program .exe>" <delay ms> [-C=<command> -US="<source folder>" -UT="<target folder>" [-UM]]
// It waits the delay, so that the program has ended, carries out the command and then starts the
// program again without arguments. The one command the callers give is Update: the files and folders
// of -US are copied into -UT, overwriting what is there; files of -UT that the update does not bring
// (the program folder holds FileDB.xml and LogFiles by default) are kept. -UM (merge) is given by no
// caller; the copy keeps the target's other files anyway. A .exe is started through Process.Start,
// which under Mono runs a managed .exe through mono by itself.
// Exit code: 0 when the program was started, 1 when the arguments are wrong or a step failed.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace StartDelayed
{
    class StartDelayed
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: StartDelayed \"<program>\" <delay ms> [-C=<command> -US=\"<source>\" -UT=\"<target>\" [-UM]]");
                return 1;
            }
            string sProgram = args[0];
            int nDelayMillis;
            if (!int.TryParse(args[1], out nDelayMillis) || nDelayMillis < 0)
            {
                Console.Error.WriteLine("StartDelayed: delay '" + args[1] + "' is not a number of milliseconds");
                return 1;
            }

            string sCommand = "";
            string sSourceDir = "";
            string sTargetDir = "";
            for (int i = 2; i < args.Length; i++)
            {
                if (args[i].StartsWith("-C="))
                {
                    sCommand = args[i].Substring(3);
                }
                else if (args[i].StartsWith("-US="))
                {
                    sSourceDir = args[i].Substring(4);
                }
                else if (args[i].StartsWith("-UT="))
                {
                    sTargetDir = args[i].Substring(4);
                }
                else if (args[i] != "-UM")
                {
                    Console.Error.WriteLine("StartDelayed: unknown argument '" + args[i] + "'");
                    return 1;
                }
            }
            if (sCommand != "" && sCommand != "Update")
            {
                Console.Error.WriteLine("StartDelayed: unknown command '" + sCommand + "'");
                return 1;
            }

            Thread.Sleep(nDelayMillis);

            try
            {
                if (sCommand == "Update")
                {
                    if (!Directory.Exists(sSourceDir) || sTargetDir == "")
                    {
                        Console.Error.WriteLine("StartDelayed: update source '" + sSourceDir + "' or target '" + sTargetDir + "' missing");
                        return 1;
                    }
                    CopyDir(new DirectoryInfo(sSourceDir), new DirectoryInfo(sTargetDir));
                }
                Process.Start(sProgram);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("StartDelayed: " + ex.Message);
                return 1;
            }
            return 0;
        }

        private static void CopyDir(DirectoryInfo diSource, DirectoryInfo diTarget)
        {
            diTarget.Create();
            foreach (FileInfo fi in diSource.GetFiles())
            {
                fi.CopyTo(Path.Combine(diTarget.FullName, fi.Name), true);
            }
            foreach (DirectoryInfo di in diSource.GetDirectories())
            {
                CopyDir(di, new DirectoryInfo(Path.Combine(diTarget.FullName, di.Name)));
            }
        }
    }
}
