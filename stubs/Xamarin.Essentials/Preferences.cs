// Stand-in for Xamarin.Essentials.Preferences and FileSystem (platform half): a JSON file and folders under DesktopPlatform.DataDirectory.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The app's key/value preferences, kept in preferences.json under DesktopPlatform.DataDirectory.
    /// </summary>
    public static class Preferences
    {
        private static readonly object sLock = new object();

        private static string FilePath => Path.Combine(DesktopPlatform.DataDirectory, "preferences.json");

        /// <summary>
        /// The stored value of the key, or <paramref name="defaultValue"/> if none is stored.
        /// </summary>
        public static string Get(string key, string defaultValue)
        {
            lock (sLock)
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
        }

        /// <summary>
        /// Stores the value under the key; null removes the key.
        /// </summary>
        public static void Set(string key, string value)
        {
            lock (sLock)
            {
                var values = Load();
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                Directory.CreateDirectory(DesktopPlatform.DataDirectory);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        private static Dictionary<string, string> Load() =>
            File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
    }

    /// <summary>
    /// The app's private folders, under DesktopPlatform.DataDirectory and created on first use.
    /// </summary>
    public static class FileSystem
    {
        /// <summary>Folder for the app's own files ("files").</summary>
        public static string AppDataDirectory => DesktopPlatform.CreatedDirectory("files");
    }
}
