using System;
using System.Reflection;
using System.ComponentModel;
using System.Threading;

using ObvoRia.Comm;

namespace ObvoRia {
    /// <summary>
    /// Wires every event of the Client to a same-named handler method on the ClientService, and
    /// routes completions.
    /// </summary>
    internal class ClientHandlers {
        private ClientService _service;
        private Client _client;

        public ClientService CService {
            get { return _service; }
            set {
                // The handlers of the pair before the change are removed first, so a repeated set
                // wires each event once.
                SetHandlers(_service, _client, "Event", false);
                _service = value;
                ResetHandlers();
            }
        }
        public Client CClient {
            get { return _client; }
            set {
                SetHandlers(_service, _client, "Event", false);
                _client = value;
                ResetHandlers();
            }
        }
        public ClientHandlers() : this(null, null) { }
        public ClientHandlers(ClientService cs, Client c) {
            _service = cs;
            _client = c;
            if (cs != null && c != null) {
                SetHandlers(cs, c, "Event");
            }
        }
        public static String GetEventID(ProgressChangedEventArgs a) {
            // Synchronous waits carry no event ID, so an empty string is returned for them.
            if (a.UserState is IEventSync)
                return String.Empty;
            return (a.UserState as TrackingObject).Value;
        }

        public static string GetEventName(ClientCompletedArgs e) {
            String en= e.GetType().Name;
            // Drops the last four characters of the type name, for example
            // "GetProfileCompletedArgs" gives "GetProfileComplete".
            return en.Substring(0, en.Length - 4);
        }
        /// <summary>
        /// Reads a private instance field by name, in the object's class or the classes it derives
        /// from (an event declared in Client is a private field of Client); returns null when there
        /// is no such field, so SelectEvent would then throw.
        /// </summary>
        public static FieldInfo GetField(object c, string en) {
            FieldInfo fi = null;
            for (Type t = c.GetType(); fi == null && t != null; t = t.BaseType)
                fi = t.GetField(en, BindingFlags.Instance | BindingFlags.NonPublic);
            return fi;
        }
        public static CompletionDelegate SelectEvent(object c, string en) {
            return GetField(c, en).GetValue(c) as CompletionDelegate;
        }
        public static EventHandler<T> SelectEvent<T>(object c, string en) where T : EventArgs {
            return GetField(c, en).GetValue(c) as EventHandler<T>;
        }

        // this happens at the end of the call
        public WaitCallback GetCallBack(TrackingObject to, ClientResult r, CompletionDelegate cd) {
            return o => {
                CompleteEvent(to, r, cd);
            };
        }
        public void CompleteEvent(ClientCompletedArgs e, CompletionDelegate cd) {
            Object tob = TrackingObject.GetResult(e);
            
            // A waiting caller gets the result handed over and is woken; otherwise async calls and
            // "NewService" raise the completion, and other calls just signal.
            IEventSync es = e.UserState as IEventSync;
            if (es != null) {
                es.Result = tob;
                es.Signal();
            } else {
                TrackingObject to = e.UserState as TrackingObject;
                if (to.IsAsync || to.ServiceKey == "NewService") {
                    CompleteEvent(to, tob, cd);
                } else {
                    to.Signal();
                }
            }
        }
        public void CompleteEvent(TrackingObject t, object r, CompletionDelegate cd) {
            // The result is stored under the tracking value before the delegate is raised, so a
            // handler can fetch it.
            CClient.Site.AddResult(t.Value, r);
            Events.Raise(t.Value, cd);
        }
        public void ResetHandlers() {
            SetHandlers(_service, _client, "Event");
        }
        public void SetHandlers(ClientService cs, Client c, String en="Event", bool add=true) {
            if (c != null && cs != null) {
                foreach (EventInfo ei in c.GetType().GetEvents()) {
                    try {
                        // Each event needs a method named en with a matching signature on the
                        // service; failures are only traced, leaving that event unhandled. With add
                        // false the same handlers are removed.
                        Delegate d = Delegate.CreateDelegate(ei.EventHandlerType, cs, en);
                        if (add) ei.AddEventHandler(c, d); else ei.RemoveEventHandler(c, d);
                    } catch(Exception e1) {
                        Client.TraceWriteLine(e1.Message);
                    }
                }
            }
        }
    }
}
