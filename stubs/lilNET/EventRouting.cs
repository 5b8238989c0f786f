// Stand-in for lilNET's event routing: string requests are delivered, in this process, to the
// handler registered under the request's name.
using System.Collections.Concurrent;

namespace lilNET
{
    public interface IRoutingParameters
    {
    }

    public delegate void StringRequestHandler(string requestId, string par, out string ret, out string err, IRoutingParameters routingParams);

    public interface IEventRouting
    {
        void RegisterStringRequestHandler(string requestId, StringRequestHandler handler);
        void SendStringRequest(string requestId, string par, out string ret, out string err);
    }

    public class EventRouting : IEventRouting
    {
        private readonly ConcurrentDictionary<string, StringRequestHandler> handlers = new ConcurrentDictionary<string, StringRequestHandler>();

        public void RegisterStringRequestHandler(string requestId, StringRequestHandler handler)
        {
            handlers[requestId] = handler;
        }

        public void SendStringRequest(string requestId, string par, out string ret, out string err)
        {
            if (handlers.TryGetValue(requestId, out var handler))
            {
                handler(requestId, par, out ret, out err, null);
                return;
            }
            ret = "";
            err = "no handler for " + requestId;
        }
    }
}
