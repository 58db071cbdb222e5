/*
 * TaskControl keeps a lock-guarded map from user-state objects to cancellable tasks. ClientTask is
 * the default task wrapper: it flags cancellation and raises OnCanceled.
 */
namespace ObvoRia
{
    using System;
    using System.Collections.Generic;
    using ObvoRia.Comm;

    internal class TaskControl
    {
        private Dictionary<Object, IClientTask> _tasks = new Dictionary<Object, IClientTask>();
        private Object _protectTasks = new Object();

        #region Constructor

        public TaskControl() { }

        #endregion

        #region Interface

        public IClientTask AddTask(object us)
        {
            // A user state that already implements IClientTask serves as its own task. Re-adding
            // the same key replaces the old entry, and a null key makes the dictionary throw.
            IClientTask ct = (us is IClientTask) ? (IClientTask)us : new ClientTask(us);
            lock (_protectTasks)
            {
                if (_tasks.ContainsKey(us)) _tasks.Remove(us);
                _tasks.Add(us, ct);
            }
            return ct;
        }

        public void DeleteTask(object us)
        {
            lock (_protectTasks)
            {
                if (_tasks.ContainsKey(us)) _tasks.Remove(us);
            }
        }
        public void CancelTask(object userState)
        {

            IClientTask ctask = null;
            lock (_protectTasks)
            {
                if (userState!=null && _tasks.ContainsKey(userState))
                    ctask = _tasks[userState];
            }
            // Cancel runs after the lock is released, so OnCanceled handlers run without the map
            // held locked against other threads.
            if (ctask!=null) ctask.Cancel();
        }


        #endregion
    }

    internal class ClientTask : IClientTask
    {
        #region Constructor
        public ClientTask()
        {
            IsCanceled = false;
        }

        public ClientTask(object userState)
            : this()
        {
            UserState = userState;
        }

        #endregion

        #region API
        public object UserState { get; set; }
        public bool IsCanceled { get; private set; }

        public void Cancel()
        {
            // IsCanceled is set before the handlers run, so they see true. Each call raises
            // OnCanceled again.
            EventHandler handler = OnCanceled;
            IsCanceled = true;
            if (handler != null)
                handler(this, System.EventArgs.Empty);
        }

        public event EventHandler OnCanceled;
        #endregion

    }


}
