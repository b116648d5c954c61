// Stand-in for the platform services of LandeRel.Droid/src/Services (ShareService, ImageGalleryService, NetworkInfoService,
// ScreenService, NavigationPageService, DeviceOrientationService, LiveChatService), as MainActivity registers them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Services;
using LandeRel.InAppChat;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LandeRel.Host
{
    /// <summary>The device services of this machine, registered in the App's start callback.</summary>
    public sealed class DeviceServices
    {
        /// <summary>Share sheet.</summary>
        public ShareService Share { get; } = new ShareService();

        /// <summary>Image gallery.</summary>
        public ImageGalleryService Gallery { get; } = new ImageGalleryService();

        /// <summary>Connection speed.</summary>
        public NetworkInfoService NetworkInfo { get; } = new NetworkInfoService();

        /// <summary>Screen density.</summary>
        public ScreenService Screen { get; } = new ScreenService();

        /// <summary>Status and navigation bar heights.</summary>
        public NavigationPageService NavigationPage { get; } = new NavigationPageService();

        /// <summary>Status bar.</summary>
        public DeviceOrientationService Orientation { get; } = new DeviceOrientationService();

        /// <summary>Live chat.</summary>
        public LiveChatService LiveChat { get; } = new LiveChatService();

        /// <summary>Registers the services in the app's container (as MainActivity does in the App callback).</summary>
        public void Register(IApp app)
        {
            app.Services.ConfigureService<IImageGalleryService>(Gallery);
            app.Services.ConfigureService<ILiveChatService>(LiveChat);
            app.Services.ConfigureService<INetworkInfoService>(NetworkInfo);
            app.Services.ConfigureService<IDeviceOrientationService>(Orientation);
            app.Services.ConfigureService<INavigationPageService>(NavigationPage);
            app.Services.ConfigureService<IScreenService>(Screen);
            app.Services.ConfigureService<IShareService>(Share);
        }
    }

    /// <summary>The share sheet: prints and keeps each shared link.</summary>
    public sealed class ShareService : IShareService
    {
        /// <summary>Links shared so far.</summary>
        public List<string> SharedLinks { get; } = new List<string>();

        /// <summary>Shares a link as plain text.</summary>
        public void ShareLink(string link)
        {
            SharedLinks.Add(link);
            Console.WriteLine("[share] " + link);
        }
    }

    /// <summary>The image chooser: returns the bytes of the image file the user names (null when the user cancels).</summary>
    public sealed class ImageGalleryService : IImageGalleryService
    {
        /// <summary>Asks the user for an image file (null or "" = cancel).</summary>
        public Func<string> ChooseFile { get; set; }

        /// <summary>The bytes of the chosen file, or null.</summary>
        public Task<byte[]> GetImageBytes(QualityLevel imageQualityLevel)
        {
            var file = ChooseFile?.Invoke()?.Trim();
            if (string.IsNullOrEmpty(file))
            {
                Console.WriteLine("[gallery] nothing chosen");
                return Task.FromResult<byte[]>(null);
            }
            var bytes = File.ReadAllBytes(file);
            Console.WriteLine($"[gallery] chose {file} ({bytes.Length} bytes)");
            return Task.FromResult(bytes);
        }
    }

    /// <summary>Connection speed: as on the phone, any connection other than cellular counts as fast, unless set otherwise.</summary>
    public sealed class NetworkInfoService : INetworkInfoService
    {
        /// <summary>Overrides the answer (null = from the connection).</summary>
        public bool? Fast { get; set; }

        /// <summary>Whether the current connection counts as fast.</summary>
        public bool IsConnectedFast() => Fast ?? Connectivity.ConnectionProfiles.Any(profile => profile != ConnectionProfile.Cellular);
    }

    /// <summary>Density: as on the phone, the scale argument is ignored and the value is turned into pixels.</summary>
    public sealed class ScreenService : IScreenService
    {
        /// <summary>The value in pixels of this screen.</summary>
        public float GetScaledValue(double scale, double value) => (float)(value * Device.Info.ScalingFactor);
    }

    /// <summary>Bar heights of this screen: a 24 dp status bar and a 56 dp navigation bar.</summary>
    public sealed class NavigationPageService : INavigationPageService
    {
        /// <summary>Height of the status bar in dp.</summary>
        public double StatusBarHeight { get; set; } = 24;

        /// <summary>Height of the navigation (action) bar in dp.</summary>
        public double NavigationBarHeight { get; set; } = 56;

        /// <summary>Bottom of the navigation bar over the element's page (the status bar alone when it has none).</summary>
        public double GetNavigationBarBottom(VisualElement visualElement) =>
            StatusBarHeight + (Xamarin.Forms.NavigationPage.GetHasNavigationBar(visualElement) ? NavigationBarHeight : 0);
    }

    /// <summary>The status bar: hidden for full-screen video, shown otherwise.</summary>
    public sealed class DeviceOrientationService : IDeviceOrientationService
    {
        /// <summary>Whether the status bar is hidden.</summary>
        public bool StatusBarHidden { get; private set; }

        /// <summary>Hides the status bar.</summary>
        public void HideStatusBar() { StatusBarHidden = true; Console.WriteLine("[status bar] hidden"); }

        /// <summary>Shows the status bar.</summary>
        public void ShowStatusBar() { StatusBarHidden = false; }
    }

    /// <summary>The native live chat: prints and keeps each chat started.</summary>
    public sealed class LiveChatService : ILiveChatService
    {
        /// <summary>Chats started so far ("licence/group/name/email").</summary>
        public List<string> Started { get; } = new List<string>();

        /// <summary>Starts a chat with the market's licence and group.</summary>
        public void StartChat(LiveChatConfiguration liveChatConfiguration)
        {
            var chat = $"{liveChatConfiguration.LicenseId}/{liveChatConfiguration.GroupId}/{liveChatConfiguration.VisitorName}/{liveChatConfiguration.VisitorEmail}";
            Started.Add(chat);
            Console.WriteLine("[live chat] " + chat);
        }
    }
}
