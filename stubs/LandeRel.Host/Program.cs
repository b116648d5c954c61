// Stand-in for the phone: starts the app on this machine and lets a person use it through a text screen.
using System;
using Xamarin.Essentials;

namespace LandeRel.Host
{
    /// <summary>Start: <c>dotnet run --project stubs/LandeRel.Host [-- --data DIR]</c>; commands come from standard input.</summary>
    public static class Program
    {
        const string Help = @"commands:
  N          tap target N (button, row, item, toolbar item, tab, dialog button; an entry: done; a search bar: search)
  N TEXT     type TEXT into target N (entry, search bar, editor, prompt; a picker takes an index)
  TEXT       tap the target TEXT names (its label, else the first description containing TEXT)
  t TEXT     the same, for a TEXT that starts with a number
  b          the Back key
  w [MS]     wait MS milliseconds (default 1000) for work in progress, then show the screen
  r          show the screen again
  offline    switch the network off (online: on again)
  q          quit";

        /// <summary>Runs the app until quit or the end of standard input.</summary>
        public static int Main(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--data") DesktopPlatform.DataDirectory = System.IO.Path.GetFullPath(args[i + 1]);
            bool echo = Console.IsInputRedirected;
            // The gallery and camera take an image file path typed on standard input, where a
            // phone shows its own picker or camera screen; the prompt itself tells the person that
            // an empty answer cancels.
            string Ask(string what)
            {
                Console.Write($"[{what}] image file (empty = cancel): ");
                var answer = Console.ReadLine();
                if (echo) Console.WriteLine(answer);
                return answer;
            }

            HostSession session;
            try { session = HostSession.Start(); }
            catch (Exception ex) { Console.WriteLine("[error] the app did not start: " + ex); return 1; }
            using (session)
            {
                session.Devices.Gallery.ChooseFile = () => Ask("gallery");
                session.Renderers.ChooseCameraFile = () => Ask("camera");
                session.UiThread.TimeoutMs = System.Threading.Timeout.Infinite;   // the UI thread waits for the person's answers
                var screen = session.Screen;
                Console.WriteLine($"LandeRel on this machine. Data: {session.DataDirectory}  API: {session.Api.BaseUrl}  ('?' for help)");
                Show(screen);
                while (true)
                {
                    Console.Write("> ");
                    var line = Console.ReadLine();
                    if (line == null) break;
                    if (echo) Console.WriteLine(line);
                    line = line.Trim();
                    if (line == "") continue;
                    if (line == "q" || line == "quit") break;
                    try
                    {
                        if (!Run(screen, line)) continue;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"[error] {ex.GetType().Name}: {ex.Message}");
                        Console.WriteLine(ex.StackTrace?.Split('\n')[0].Trim());
                    }
                    Show(screen);
                }
            }
            return 0;
        }

        /// <summary>Carries out one command; false when there is nothing new to show.</summary>
        static bool Run(Screen screen, string line)
        {
            var parts = line.Split(' ', 2);
            switch (parts[0])
            {
                case "?": case "h": case "help":
                    Console.WriteLine(Help);
                    return false;
                case "b": case "back":
                    if (!screen.Back()) Console.WriteLine("[back] not handled: the phone would leave the app");
                    return true;
                case "w": case "wait":
                    screen.Wait(parts.Length > 1 ? int.Parse(parts[1]) : 1000);
                    return true;
                case "r":
                    return true;
                case "t":
                    screen.Tap(parts[1]);
                    return true;
                case "offline": case "online":
                    DesktopPlatform.SetNetworkAccess(parts[0] == "online" ? NetworkAccess.Internet : NetworkAccess.None);
                    screen.Settle();
                    return true;
            }
            if (int.TryParse(parts[0], out int n))
            {
                if (parts.Length > 1) screen.TypeInto(n, parts[1]);
                else screen.Tap(n);
            }
            else screen.Tap(line);
            return true;
        }

        static void Show(Screen screen)
        {
            screen.Render();
            Console.Write(screen.Text);
        }
    }
}
