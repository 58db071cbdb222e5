/*
 * Wraps an IClient and forwards its completion and progress notifications to subscribers. The
 * Handlers, Table and Site accessors reach into the concrete Client, so they work only when the
 * wrapped object is a Client. Completion events are routed by event name through ClientHandlers.
 * Progress events are reduced to an id and a percentage and raised on UploadProgress.
 */
using ObvoRia.Comm;

namespace ObvoRia
{
    public class ClientService
    {
        protected IClient _client;
        public IClient ClientObject
        {
            get
            {
                return _client;
            }
            set
            {
                _client = value;
            }
        }
        public ClientService(IClient cc)
        {
            _client = cc;
        }

        internal ClientHandlers Handlers
        {
            get
            {
                // The cast throws InvalidCastException when the wrapped client is not a Client;
                // Table and Site below have the same requirement.
                return ((Client)_client).Handlers;
            }
        }

        internal HandlerTable Table
        {
            get
            {
                return ((Client)_client).Table;
            }
        }

        public void Event<T>(object sender, T e) where T: ClientCompletedArgs
        {
            Handlers.CompleteEvent(e, ClientHandlers.SelectEvent(this, ClientHandlers.GetEventName(e)));
        }

        internal ClientSite Site
        {
            get
            {
                return ((Client)_client).Site;
            }
        }
        public void Event(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            Event(ClientHandlers.GetEventID(e), e.ProgressPercentage);
        }
        public void Event(string id, int pct)
        {
            Events.Raise(id, pct, UploadProgress);
        }

        public event ProgressDelegate UploadProgress;
    }
}
