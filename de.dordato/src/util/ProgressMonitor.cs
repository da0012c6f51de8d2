using System;
using System.Collections.Generic;
using de.dordato.winforms;

namespace de.dordato.util
{
    /// <summary>
    /// Progress of nested tasks. BeginTask opens a task with a number of steps inside the current
    /// one, PerformStep advances it, EndTask closes it. Task 0 is the outermost one. A step is a
    /// step of every open task, so the outer tasks move on while inner ones run; no task goes
    /// beyond its number of steps. ProgressChanged is raised after each change; readers lock the
    /// monitor to read the values as one snapshot.
    /// </summary>
    public class ProgressMonitor
    {
        private class Task
        {
            public string Name;
            public int CompleteValue;
            public int CurrentValue;
        }

        private List<Task> lTasks = new List<Task>();

        /// <summary>
        /// Each handler runs on the thread of its target when that is a control (else on
        /// WinFormUtils.DefaultSynchronizeInvoke's thread) and is not waited for.
        /// </summary>
        public event EventHandler ProgressChanged;

        protected virtual void OnProgressChanged(EventArgs e)
        {
            WinFormUtils.FireEventSynchronized(ProgressChanged, this, e);
        }

        public void BeginTask(string sName, int nCompleteValue)
        {
            lock (this)
            {
                Task task = new Task();
                task.Name = sName;
                task.CompleteValue = Math.Max(0, nCompleteValue);
                task.CurrentValue = 0;
                lTasks.Add(task);
            }
            OnProgressChanged(EventArgs.Empty);
        }

        public void PerformStep()
        {
            lock (this)
            {
                foreach (Task task in lTasks)
                {
                    if (task.CurrentValue < task.CompleteValue)
                    {
                        task.CurrentValue++;
                    }
                }
            }
            OnProgressChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Closes the innermost task. Without an open task nothing happens.
        /// </summary>
        public void EndTask()
        {
            lock (this)
            {
                if (lTasks.Count == 0)
                {
                    return;
                }
                lTasks.RemoveAt(lTasks.Count - 1);
            }
            OnProgressChanged(EventArgs.Empty);
        }

        /// <summary>
        /// The number of open tasks.
        /// </summary>
        public int TaskCount
        {
            get
            {
                lock (this)
                {
                    return lTasks.Count;
                }
            }
        }

        /// <summary>
        /// The name of the innermost open task, or "" when none is open.
        /// </summary>
        public string GetTaskName()
        {
            lock (this)
            {
                return lTasks.Count == 0 ? "" : lTasks[lTasks.Count - 1].Name;
            }
        }

        /// <summary>
        /// Steps done in task nIndex (0 is the outermost).
        /// </summary>
        public int GetCurrentValue(int nIndex)
        {
            lock (this)
            {
                return lTasks[nIndex].CurrentValue;
            }
        }

        /// <summary>
        /// Number of steps of task nIndex (0 is the outermost).
        /// </summary>
        public int GetCompleteValue(int nIndex)
        {
            lock (this)
            {
                return lTasks[nIndex].CompleteValue;
            }
        }
    }
}
