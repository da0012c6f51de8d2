using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs a test body on an STA thread inside a WinForms message loop, the way the programs run
    /// their forms, and hands an exception of the body back to the test.
    /// </summary>
    static class WinFormsTest
    {
        public static void Run(Action<Form> body)
        {
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                Form form = new Form();
                form.Load += (s, e) =>
                {
                    try { body(form); }
                    catch (Exception ex) { failure = ex; }
                    finally { form.BeginInvoke(new MethodInvoker(form.Close)); }
                };
                Application.Run(form);
                form.Dispose();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null)
            {
                ExceptionDispatchInfo.Capture(failure).Throw();
            }
        }

        /// <summary>Pumps the message loop until the condition holds or the time is over.</summary>
        public static bool WaitFor(Func<bool> condition, int nTimeoutMs)
        {
            DateTime dtEnd = DateTime.Now.AddMilliseconds(nTimeoutMs);
            while (!condition())
            {
                if (DateTime.Now > dtEnd)
                {
                    return false;
                }
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }
    }
}
