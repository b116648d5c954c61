// Stand-in for Xamarin.Forms' Android platform (Forms.Init on the phone): the platform hooks Forms needs, on this machine.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using LandeRel.Common.Infrastructure;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LandeRel.Host
{
    /// <summary>
    /// The main (UI) thread of one session: a thread of its own that runs the work queued for it. The driver (console loop
    /// or test) waits for it to settle and hands it work with <see cref="Invoke{T}"/>; when the session ends it stops, and a
    /// UI thread the app has blocked is left behind.
    /// </summary>
    public sealed class UiThread : SynchronizationContext, IDisposable
    {
        readonly BlockingCollection<(SendOrPostCallback cb, object st)> mQueue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly CancellationTokenSource mEnd = new CancellationTokenSource();
        readonly ConcurrentQueue<ExceptionDispatchInfo> mErrors = new ConcurrentQueue<ExceptionDispatchInfo>();   // thrown by queued work
        readonly Thread mThread;
        int mRunning;   // async void methods (async commands and handlers) not yet finished
        int mPending;   // work queued or running
        int mStarted, mWaitingAt = -1;   // async void methods started; how many had started when those running waited for the user
        long mQuietSince = Environment.TickCount64;   // when the last work ended
        long mBusySince;   // when the work running now started (0: none runs)

        /// <summary>Starts the thread.</summary>
        public UiThread()
        {
            mThread = new Thread(Run) { IsBackground = true, Name = "UI thread" };
            mThread.Start();
        }

        /// <summary>Managed id of the UI thread.</summary>
        public int Id => mThread.ManagedThreadId;

        /// <summary>Whether the caller runs on this UI thread.</summary>
        public bool IsCurrent => Environment.CurrentManagedThreadId == Id;

        /// <summary>Whether the session of this UI thread has ended.</summary>
        public bool Ended => mQueue.IsAddingCompleted;

        /// <summary>Longest time in ms the UI thread may take for one work (it is blocked after that; -1: no limit).</summary>
        public int TimeoutMs { get; set; } = 10000;

        void Run()
        {
            SetSynchronizationContext(this);
            try
            {
                foreach (var (cb, st) in mQueue.GetConsumingEnumerable(mEnd.Token))
                {
                    Volatile.Write(ref mBusySince, Environment.TickCount64);
                    try { cb(st); }
                    catch (Exception e) { mErrors.Enqueue(ExceptionDispatchInfo.Capture(e)); }
                    finally { Volatile.Write(ref mBusySince, 0); Volatile.Write(ref mQuietSince, Environment.TickCount64); Interlocked.Decrement(ref mPending); }
                }
            }
            catch (OperationCanceledException) { }   // the session ended
        }

        /// <summary>Queues work for the UI thread (dropped once the session ended).</summary>
        public override void Post(SendOrPostCallback cb, object st)
        {
            Interlocked.Increment(ref mPending);
            try { mQueue.Add((cb, st)); }
            catch (InvalidOperationException) { Interlocked.Decrement(ref mPending); }
        }

        /// <summary>Queues work for the UI thread (Forms and await only post).</summary>
        public override void Send(SendOrPostCallback cb, object st) => Post(cb, st);

        /// <summary>An async void method started.</summary>
        public override void OperationStarted() { Interlocked.Increment(ref mStarted); Interlocked.Increment(ref mRunning); }

        /// <summary>An async void method finished.</summary>
        public override void OperationCompleted() => Interlocked.Decrement(ref mRunning);

        /// <summary>Runs func on the UI thread and returns its result (at once on the UI thread itself); throws what it throws,
        /// or TimeoutException when the UI thread does not get to it within <see cref="TimeoutMs"/> (or runs one work for longer).</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsCurrent) return func();
            if (Ended) throw new ObjectDisposedException(nameof(UiThread), "the session has ended");
            T result = default;
            ExceptionDispatchInfo error = null;
            var done = new ManualResetEventSlim();
            Post(_ => { try { result = func(); } catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); } finally { done.Set(); } }, null);
            for (long since = Environment.TickCount64; !done.Wait(50);)
                if (TimeoutMs >= 0 && Environment.TickCount64 - since > TimeoutMs) throw Blocked();
                else ThrowIfBlocked();
            error?.Throw();
            return result;
        }

        /// <summary>Runs action on the UI thread, as <see cref="Invoke{T}"/>.</summary>
        public void Invoke(Action action) => Invoke(() => { action(); return 0; });

        /// <summary>Runs the user's input on the UI thread, as <see cref="Invoke{T}"/>: what waited for the user may go on.</summary>
        public void Input(Action action)
        {
            mWaitingAt = -1;
            Invoke(action);
        }

        /// <summary>
        /// Waits (at most maxMs) until the UI thread has had no work for idleMs, no request of the app waits for its answer,
        /// and no async void method runs (or those that run wait for the user: for a dialog or popup, or nothing happened
        /// for a second, or they did so at the last wait and none started since). Throws the first exception queued work threw,
        /// or TimeoutException when one work has run for longer than <see cref="TimeoutMs"/>.
        /// </summary>
        public void Pump(int idleMs = 30, int maxMs = 10000, Func<bool> waitingForUser = null)
        {
            var deadline = Environment.TickCount64 + maxMs;
            while (!IsCurrent && Environment.TickCount64 < deadline)
            {
                ThrowError();
                long quiet = Volatile.Read(ref mPending) == 0 ? Environment.TickCount64 - Volatile.Read(ref mQuietSince) : 0;
                if (quiet < idleMs || Internet.Busy) { Thread.Sleep(5); continue; }
                int started = Volatile.Read(ref mStarted);
                if (Volatile.Read(ref mRunning) == 0) break;
                if (started == mWaitingAt || quiet >= 1000 || waitingForUser?.Invoke() == true) { mWaitingAt = started; break; }
                Thread.Sleep(5);
            }
            ThrowError();
        }

        TimeoutException Blocked() => new TimeoutException($"the UI thread is blocked: busy for over {TimeoutMs} ms");

        void ThrowIfBlocked()
        {
            long busy = Volatile.Read(ref mBusySince);
            if (TimeoutMs >= 0 && busy != 0 && Environment.TickCount64 - busy > TimeoutMs) throw Blocked();
        }

        void ThrowError()
        {
            ThrowIfBlocked();
            if (mErrors.TryDequeue(out var error)) error.Throw();
        }

        /// <summary>Ends the UI thread after the work it runs (if that never ends, the thread is left behind); queued work is dropped.</summary>
        public void Dispose()
        {
            mQueue.CompleteAdding();
            mEnd.Cancel();
        }
    }

    /// <summary>
    /// Sets up Forms for this machine, as Forms.Init does on the phone: Device.PlatformServices (RuntimePlatform "Android"),
    /// Device.Info, a phone idiom, a disabled ticker (animations finish at once) and a no-op image store.
    /// </summary>
    public static class FormsPlatform
    {
        /// <summary>
        /// Starts a new UI thread and initialises Forms for it, as a new process would: the previous application, its
        /// MessagingCenter subscriptions, popups and handlers of static events are dropped, static app state is reset.
        /// </summary>
        public static UiThread Init()
        {
            Reset();
            var ui = new UiThread();
            Device.PlatformServices = new PlatformServices(ui);
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, MemoryProperties>();
            return ui;
        }

        /// <summary>
        /// Drops what outlives an app in this process but not on the phone: the current application, MessagingCenter
        /// subscribers, popups, handlers of Essentials' static events, the text size, the cached online settings and
        /// App Center's started state.
        /// </summary>
        public static void Reset()
        {
            const BindingFlags any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
            static FieldInfo Field(Type type, string name) => type.GetField(name, any) ?? throw new MissingFieldException(type.Name, name);
            Application.ClearCurrent();
            typeof(MessagingCenter).GetMethod("ClearSubscribers", any).Invoke(null, null);
            ((IList)Field(PopupNavigation.Instance.GetType(), "mPopupStack").GetValue(PopupNavigation.Instance)).Clear();
            Field(typeof(Xamarin.Essentials.Connectivity), "ConnectivityChanged").SetValue(null, null);
            Field(typeof(Xamarin.Essentials.DeviceDisplay), "MainDisplayInfoChanged").SetValue(null, null);
            Field(typeof(FontSizeProvider), "mAdditionalIncrease").SetValue(FontSizeProvider.Instance, 0);
            Field(typeof(FontSizeProvider), nameof(FontSizeProvider.PropertyChanged)).SetValue(FontSizeProvider.Instance, null);
            Field(typeof(OnlineSettingsManager), "sSettings").SetValue(null, null);
            foreach (var cache in new[] { "sMarketSettings", "sCatalogMarketSettings" })
            {
                var dictionary = (IDictionary)Field(typeof(OnlineSettingsManager), cache).GetValue(null);
                lock (dictionary) dictionary.Clear();
            }
            Field(typeof(Analytics), "sStarted").SetValue(null, false);
            Field(typeof(Crashes), "sStarted").SetValue(null, false);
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
                timer = new Timer(_ => { if (mUi.Ended) timer.Dispose(); else mUi.Post(__ => { if (!callback()) timer.Dispose(); }, null); }, null, interval, interval);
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
