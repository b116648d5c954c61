// Stand-in for the internet beyond the phone. This machine reaches no outside address, so while the phone is online every
// request the app sends to an outside host (e.g. the YouTube embed link it checks before it opens a video) is answered on
// this machine with 200 and an empty page, as a reachable site answers. Requests to this machine (the API stand-in) and
// every request while the phone is offline go their own way.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Xamarin.Essentials;

namespace LandeRel.Host
{
    /// <summary>The outside internet: its hosts are reachable while the phone is online and serve empty pages.</summary>
    public static class Internet
    {
        static string sBaseUrl;

        static readonly ConcurrentDictionary<object, long> sInFlight = new ConcurrentDictionary<object, long>();   // request id -> when sent

        /// <summary>Every outside URL the app requested while online, in order.</summary>
        public static List<string> Requested { get; } = new List<string>();

        /// <summary>Whether a request sent in the last 5 seconds still waits for its answer (older ones count as hung).</summary>
        public static bool Busy
        {
            get
            {
                foreach (var request in sInFlight)
                    if (Environment.TickCount64 - request.Value < 5000) return true;
                    else sInFlight.TryRemove(request.Key, out _);
                return false;
            }
        }

        /// <summary>Starts answering outside requests (once a process).</summary>
        public static void Start()
        {
            if (sBaseUrl != null) return;
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(sBaseUrl = $"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    context.Response.ContentType = "text/html";
                    context.Response.Close();   // 200, empty page
                }
            }) { IsBackground = true }.Start();
            // every HttpClient of the process announces its requests here before it sends them
            DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(source =>
            {
                if (source.Name == "HttpHandlerDiagnosticListener")
                    source.Subscribe(new Observer<KeyValuePair<string, object>>(Track), name => name == "System.Net.Http.Request" || name == "System.Net.Http.Response");
            }));
        }

        /// <summary>Keeps the requests that wait for their answers; redirects outside requests.</summary>
        static void Track(KeyValuePair<string, object> e)
        {
            var id = e.Value?.GetType().GetProperty("LoggingRequestId")?.GetValue(e.Value) ?? "";
            if (e.Key == "System.Net.Http.Response") sInFlight.TryRemove(id, out _);
            else
            {
                sInFlight[id] = Environment.TickCount64;
                Redirect(e);
            }
        }

        /// <summary>Sends an outside request to this machine while the phone is online.</summary>
        static void Redirect(KeyValuePair<string, object> e)
        {
            var request = e.Value?.GetType().GetProperty("Request")?.GetValue(e.Value) as HttpRequestMessage;
            var uri = request?.RequestUri;
            if (uri == null || uri.IsLoopback || Connectivity.NetworkAccess != NetworkAccess.Internet) return;
            lock (Requested) Requested.Add(uri.ToString());
            Console.WriteLine("[internet] " + uri);
            request.RequestUri = new Uri(sBaseUrl + uri.Host + uri.PathAndQuery);
        }

        sealed class Observer<T> : IObserver<T>
        {
            readonly Action<T> mNext;
            public Observer(Action<T> next) { mNext = next; }
            public void OnNext(T value) => mNext(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }
}
