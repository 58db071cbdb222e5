namespace ObvoRia
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.ExceptionServices;

    /// <summary>
    /// Maps each service key to the action class that serves it, and runs a key through that
    /// class's static Execute(Client, TrackingObject). A blocking run returns once the request
    /// has completed.
    /// </summary>
    internal class HandlerTable
    {
        private readonly Client _cc;
        private readonly Dictionary<string, string> _actions = new Dictionary<string, string>();

        internal HandlerTable(Client cc)
        {
            _cc = cc;
        }

        /// <summary>
        /// Rows of {key, action class name}; a later table replaces the rows of the same key.
        /// </summary>
        internal void LoadSHTable(string[,] table)
        {
            for (int i = 0; i < table.GetLength(0); i++)
            {
                _actions[table[i, 0]] = table[i, 1];
            }
        }

        internal void Run(string key, bool async, TrackingObject to)
        {
            to.Start(async);
            _cc.Site.AddRequest(to);
            Type action = GetType().Assembly.GetType(typeof(SiteSvc.SiteSvcAction).Namespace + "." + _actions[key], true);
            try
            {
                action.GetMethod("Execute", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                    .Invoke(null, new object[] { _cc, to });
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
            if (!async)
            {
                to.Wait();
                _cc.Site.RemoveRequest(to);
            }
        }

        internal TrackingObject Run(string key, bool async, string SP1, object OP1, object OP2, object OP3, object OP4)
        {
            TrackingObject to = _cc.SetParameters(null, key, SP1, OP1, OP2, OP3, OP4);
            Run(key, async, to);
            return to;
        }

        internal TrackingObject Run(string key, bool async)
        {
            return Run(key, async, null, null, null, null, null);
        }

        /// <summary>
        /// Runs the key the tracking object was prepared for; a wait of 0 returns at once, any
        /// other waits for the completion.
        /// </summary>
        internal void Run(TrackingObject to, int wait)
        {
            Run(to.ServiceKey, wait == 0, to);
        }

        internal TrackingObject Runs(string key, bool async, string SP1, string SP2)
        {
            return Run(key, async, SP1, SP2, null, null, null);
        }

        internal void Runs(string key, bool async, TrackingObject to)
        {
            Run(key, async, to);
        }
    }
}
