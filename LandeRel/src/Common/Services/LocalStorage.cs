using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace LandeRel.Common.Services
{
    public class LocalStorage : ILocalStorage
    {
        //file:// plus one additional / (absolute path)
        private const string FileProtocolPrefix = "file://";
        private readonly int mFileProtocolPrefixLength = FileProtocolPrefix.Length - 1;

        internal static bool IsFile(string relativeFilePath)
        {
            return relativeFilePath?.StartsWith(FileProtocolPrefix) == true;
        }
        /// <summary>
        /// Returns the file path of the storage file
        /// </summary>
        /// <param name="relativeFilePath">The relative path inside the local storage directory in the form of [path to folder]/fileName.extension</param>
        public string GetFilePath(string relativeFilePath)
        {
            return FileProtocolPrefix + Path.Combine(FileSystem.AppDataDirectory, relativeFilePath);
        }

        /// <summary>
        /// Returns the file path of the imagefile.
        /// NOTE: No file protocol - needed by some xamarin formss ui components
        /// </summary>
        public string GetImageFilePath(string relativeFilePath)
        {
            return Path.Combine(FileSystem.AppDataDirectory, relativeFilePath) ?? "";
        }

        /// <summary>
        /// Returns null rather than throwing when the file is absent. Load treats that the same as
        /// an empty file.
        /// </summary>
        private static string ReadText(string fileName)
        {
            string path = Path.Combine(FileSystem.AppDataDirectory, fileName);
            if (!File.Exists(path))
            {
                return null;
            }

            return File.ReadAllText(path);
        }

        /// <summary>
        /// Reads every item saved in the "&lt;id&gt;.&lt;type&gt;" subfolder layout directly under
        /// relativeStoragePath. A missing folder gives an empty list. For example, with
        /// storageTypeName "map", folder "abc.map" yields id "abc" and the file "abc.map/abc.json".
        /// Subfolders whose JSON is missing, empty or invalid are skipped silently. loadedAction
        /// gets each item and its id before the item is added to the result.
        /// </summary>
        public IEnumerable<T> LoadFiles<T>(string relativeStoragePath, string storageTypeName, Action<T, string> loadedAction)
        {
            string storageFolder = Path.Combine(FileSystem.AppDataDirectory, relativeStoragePath);
            List<T> result = new List<T>();
            if (!Directory.Exists(storageFolder))
            {
                return result;
            }
            foreach (string directory in Directory.EnumerateDirectories(storageFolder, "*." + storageTypeName))
            {
                string markedMapId = Path.GetFileNameWithoutExtension(directory);
                // This path is already absolute, and Path.Combine in ReadText returns an absolute
                // second argument unchanged, so Load can take it as is.
                string mapFileName = Path.Combine(directory, markedMapId + ".json");
                T loadedStorageData = Load<T>(mapFileName);
                if (loadedStorageData != null)
                {
                    //LOADED ACTION WITH FILENAME PARAMETER
                    loadedAction?.Invoke(loadedStorageData, markedMapId);
                    result.Add(loadedStorageData);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns default(T) both when the file is missing or empty and when the JSON can't be
        /// deserialized. Callers therefore can't tell a corrupt file from an absent one.
        /// </summary>
        public T Load<T>(string fileName)
        {
            string data = ReadText(fileName);

            if (string.IsNullOrEmpty(data))
            {
                return default(T);
            }
            try
            {
                return JsonConvert.DeserializeObject<T>(data);
            }
            catch (Exception)
            {
                // Deserialization doesn't work, so return default value
                return default(T);
            }
        }

        /// <summary>
        /// Overwrites any existing file, and creates missing parent folders first so nested
        /// relative paths like "folder/item.json" work on first save.
        /// </summary>
        public void Save<T>(string fileName, T saveItem)
        {
            string data = JsonConvert.SerializeObject(saveItem);

            string path = Path.Combine(FileSystem.AppDataDirectory, fileName);
            var directory = Path.GetDirectoryName(path);

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            File.WriteAllText(path, data);
        }

        public string Save(string fileName, byte[] data)
        {
            string path = Path.Combine(FileSystem.AppDataDirectory, fileName);
            var directory = Path.GetDirectoryName(path);

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            File.WriteAllBytes(path, data);

            return path;
        }

        /// <summary>
        /// Does nothing if either path is empty, if the source folder doesn't exist, or if both
        /// paths resolve to the same folder ignoring case. Any existing destination folder is
        /// deleted with its contents first, because Directory.Move fails when the target already
        /// exists.
        /// </summary>
        public void MoveFolder(string relativeSourceStoragePath, string relativeDestinationStoragePath)
        {
            if (string.IsNullOrEmpty(relativeSourceStoragePath) || string.IsNullOrEmpty(relativeDestinationStoragePath))
            {
                return;
            }
            string sourceFolder = Path.Combine(FileSystem.AppDataDirectory, relativeSourceStoragePath);
            if (!Directory.Exists(sourceFolder))
            {
                return;
            }
            string destinationFolder = Path.Combine(FileSystem.AppDataDirectory, relativeDestinationStoragePath);
            if (string.Equals(sourceFolder, destinationFolder, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }
            RemoveDirectory(destinationFolder);

            Directory.Move(sourceFolder, destinationFolder);
            //THE MOVE MIGHT BE SLIGHTLY ASYNC
            //SO REMOVE DIRECTORY
            //TO MAKE SURE THE INTERFERE
            //TROGH REMAININGS OF THE DIRECTORY
            RemoveDirectory(sourceFolder);
        }

        public void RemoveFolder(string relativeStorageFolder)
        {
            RemoveDirectory(Path.Combine(FileSystem.AppDataDirectory, relativeStorageFolder));
        }

        /// <summary>
        /// Deletes recursively, including all files and subfolders. A missing folder is not an
        /// error.
        /// </summary>
        private static void RemoveDirectory(string directoryName)
        {
            if (!Directory.Exists(directoryName))
            {
                return;
            }
            Directory.Delete(directoryName, true);
        }

        /// <summary>
        /// Deletes every file directly inside the folder except "&lt;saveItemId&gt;.json", which is
        /// matched ignoring case. Subfolders and their contents are left untouched, since
        /// EnumerateFiles here lists only the top level.
        /// </summary>
        public void RemoveFiles(string relativeStoragePath, string saveItemId)
        {
            string storageFolder = Path.Combine(FileSystem.AppDataDirectory, relativeStoragePath);
            if (!Directory.Exists(storageFolder))
            {
                return;
            }
            string storageFileName = saveItemId + ".json";
            foreach (string file in Directory.EnumerateFiles(storageFolder))
            {
                string fileName = Path.GetFileName(file);
                if (string.IsNullOrEmpty(fileName))
                {
                    continue;
                }
                //KEEP THE MAIN STORAGE FILE
                if (fileName.Equals(storageFileName, StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }
                File.Delete(file);
            }
        }

        public void RemoveFile(string relativeFilePath)
        {
            string localFilePath = Path.Combine(FileSystem.AppDataDirectory, relativeFilePath);
            if (!File.Exists(localFilePath))
            {
                return;
            }
            File.Delete(localFilePath);
        }

        /// <summary>
        /// Follows the same guard rules as MoveFolder, except that an existing destination file is
        /// not removed first. In that case File.Move throws.
        /// </summary>
        public void MoveFile(string relativeSourceFilePath, string relativeDestinationFilePath)
        {
            if (string.IsNullOrEmpty(relativeSourceFilePath) || string.IsNullOrEmpty(relativeDestinationFilePath))
            {
                return;
            }
            string sourceFilePath = Path.Combine(FileSystem.AppDataDirectory, relativeSourceFilePath);
            if (!File.Exists(sourceFilePath))
            {
                return;
            }
            string destinationFilePath = Path.Combine(FileSystem.AppDataDirectory, relativeDestinationFilePath);
            if (string.Equals(sourceFilePath, destinationFilePath, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }
            File.Move(sourceFilePath, destinationFilePath);
        }

        public bool FileExists(string storageFileName, bool isRelative)
        {
            string absoluteFileName = isRelative ? Path.Combine(FileSystem.AppDataDirectory, storageFileName) : storageFileName;
            if (IsFile(absoluteFileName))
            {
                absoluteFileName = absoluteFileName.Substring(
                    mFileProtocolPrefixLength,
                    absoluteFileName.Length - mFileProtocolPrefixLength);
            }
            return File.Exists(absoluteFileName);
        }
    }
}
