// Stand-in for Xamarin.Forms' Android platform (Forms.Init on the phone): the platform hooks Forms needs, on this machine.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LandeRel.Host
{
    /// <summary>
    /// The main (UI) thread: a queue pumped by the thread that owns it (the console loop or a test).
    /// </summary>
    public sealed class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback cb, object st)> mQueue = new BlockingCollection<(SendOrPostCallback, object)>();
        int mRunning;   // async void methods (async commands and handlers) not yet finished

        /// <summary>Managed id of the thread that created this UI thread.</summary>
        public int Id { get; } = Environment.CurrentManagedThreadId;

        /// <summary>Queues work for the UI thread.</summary>
        public override void Post(SendOrPostCallback cb, object st) => mQueue.Add((cb, st));

        /// <summary>Queues work for the UI thread (Forms and await only post).</summary>
        public override void Send(SendOrPostCallback cb, object st) => Post(cb, st);

        /// <summary>An async void method started.</summary>
        public override void OperationStarted() => Interlocked.Increment(ref mRunning);

        /// <summary>An async void method finished.</summary>
        public override void OperationCompleted() => Interlocked.Decrement(ref mRunning);

        /// <summary>
        /// Runs queued work until the queue stays empty for idleMs and no async void method runs
        /// (or those that run wait for the user), at most maxMs.
        /// </summary>
        public void Pump(int idleMs = 30, int maxMs = 10000, Func<bool> waitingForUser = null)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(maxMs);
            while (DateTime.UtcNow < deadline)
                if (mQueue.TryTake(out var w, idleMs)) w.cb(w.st);
                else if (Volatile.Read(ref mRunning) == 0 || waitingForUser?.Invoke() == true) break;
        }
    }

    /// <summary>
    /// Sets up Forms for this machine, as Forms.Init does on the phone: Device.PlatformServices (RuntimePlatform "Android"),
    /// Device.Info, a phone idiom, a disabled ticker (animations finish at once) and a no-op image store.
    /// </summary>
    public static class FormsPlatform
    {
        /// <summary>
        /// Initialises Forms on the calling thread, which becomes the UI thread. Call again for a new App in the same
        /// process: the previous application and its MessagingCenter subscriptions are dropped.
        /// </summary>
        public static UiThread Init()
        {
            var ui = new UiThread();
            SynchronizationContext.SetSynchronizationContext(ui);
            Application.ClearCurrent();
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static)?.Invoke(null, null);
            Device.PlatformServices = new PlatformServices(ui);
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, MemoryProperties>();
            return ui;
        }

        sealed class PlatformServices : IPlatformServices
        {
            readonly UiThread mUi;
            public PlatformServices(UiThread ui) { mUi = ui; }
            public string RuntimePlatform => Device.Android;
            public bool IsInvokeRequired => Environment.CurrentManagedThreadId != mUi.Id;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public void BeginInvokeOnMainThread(Action action) => mUi.Post(_ => action(), null);
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => mUi.Post(__ => { if (!callback()) timer.Dispose(); }, null), null, interval, interval);
            }
            public Ticker CreateTicker() => new InstantTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(input)));
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10, NamedSize.Small or NamedSize.Caption => 12, NamedSize.Medium or NamedSize.Body or NamedSize.Subtitle => 16,
                NamedSize.Large or NamedSize.Title => 20, _ => 14
            };
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new System.Net.Http.HttpClient().GetStreamAsync(uri, cancellationToken);
            public IIsolatedStorageFile GetUserStoreForApplication() => new NoStore();
            public void OpenUriAction(Uri uri) => Console.WriteLine("[opened] " + uri);
            public void QuitApplication() => Console.WriteLine("[app] quit");
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
        }

        /// <summary>The image cache: keeps nothing (images are not drawn on a text screen).</summary>
        sealed class NoStore : IIsolatedStorageFile
        {
            public Task CreateDirectoryAsync(string path) => Task.CompletedTask;
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(true);
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(false);
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(DateTimeOffset.MinValue);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new MemoryStream());
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new MemoryStream());
        }

        /// <summary>SystemEnabled false: every Forms animation finishes at once.</summary>
        sealed class InstantTicker : Ticker
        {
            public override bool SystemEnabled => false;
            protected override void EnableTimer() { }
            protected override void DisableTimer() { }
        }

        sealed class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>A 360x640 dp phone at density 3, portrait.</summary>
        sealed class PhoneInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        sealed class MemoryProperties : IDeserializer
        {
            IDictionary<string, object> mSaved = new Dictionary<string, object>();
            public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult(mSaved);
            public Task SerializePropertiesAsync(IDictionary<string, object> properties) { mSaved = new Dictionary<string, object>(properties); return Task.CompletedTask; }
        }
    }
}
