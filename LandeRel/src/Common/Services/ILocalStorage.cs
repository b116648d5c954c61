using System;
using System.Collections.Generic;

namespace LandeRel.Common.Services
{
    /// <summary>
    /// A service to save items to a file in the application storage
    /// </summary>
    public interface ILocalStorage
    {
        /// <summary>
        /// Get data from a file in the device's application storage
        /// </summary>
        /// <typeparam name="T">The type of the data</typeparam>
        /// <param name="fileName">The filename of the data</param>
        /// <returns>File data in type T</returns>
        T Load<T>(string fileName);

        /// <summary>
        /// Load all files in a specified folder.
        /// </summary>
        /// <param name="relativeStoragePath"></param>
        /// <param name="storageTypeName"></param>
        /// <param name="loadedAction"></param>
        /// <returns></returns>
        IEnumerable<T> LoadFiles<T>(string relativeStoragePath, string storageTypeName, Action<T, string> loadedAction);

        /// <summary>
        /// Save data to the device's application storage
        /// </summary>
        /// <typeparam name="T">The type of the data that is going to be saved</typeparam>
        /// <param name="fileName">The filename that is going to be used</param>
        /// <param name="saveItem">The data that is going to be saved</param>
        void Save<T>(string fileName, T saveItem);

        /// <summary>
        /// Save a file to application storage
        /// </summary>
        /// <param name="fileName">The file name of the file that is going to be saved</param>
        /// <param name="data">The binary data of the file</param>
        /// <returns></returns>
        string Save(string fileName, byte[] data);

        /// <summary>
        /// Remove a file from the application storage
        /// </summary>
        /// <param name="relativeStorageFolder">The relative path of the folder that is going to be deleted</param>
        void RemoveFolder(string relativeStorageFolder);

        /// <summary>
        /// Remove all files in specified folder relative to SaveDataConstants.BookmarksRelativeStoragePath
        /// </summary>
        /// <param name="relativeStoragePath">The relative folder path that is going to be deleted</param>
        /// <param name="saveItemId">The id</param>
        void RemoveFiles(string relativeStoragePath, string saveItemId);

        /// <summary>
        /// Remove a files from the application storage
        /// </summary>
        /// <param name="relativeFilePath">The relative path of the file that is going to be deleted</param>
        void RemoveFile(string relativeFilePath);

        /// <summary>
        /// Move all the files in a specified folder to another specified folder.
        /// </summary>
        /// <param name="relativeSourceStoragePath">The relative source folder path.</param>
        /// <param name="relativeDestinationStoragePath">The relative destination folder path.</param>
        void MoveFolder(string relativeSourceStoragePath, string relativeDestinationStoragePath);

        /// <summary>
        /// Move specified file to another specified file.
        /// </summary>
        /// <param name="relativeSourceFilePath">The relative source file path.</param>
        /// <param name="relativeDestinationFilePath">The relative destination file path.</param>
        void MoveFile(string relativeSourceFilePath, string relativeDestinationFilePath);

        /// <summary>
        /// Check whether the file exists in a specified file path.
        /// </summary>
        /// <param name="storageFileName">The file name to check if exists.</param>
        /// <param name="isRelative">True if relative to Bookmarks folder or false if absolute path.</param>
        /// <returns>True if file exists.</returns>
        bool FileExists(string storageFileName, bool isRelative);

        /// <summary>
        /// Get the full file path of a specified file.
        /// </summary>
        /// <param name="filePath">The relative file path.</param>
        /// <returns>Absolute file path.</returns>
        string GetFilePath(string filePath);

        /// <summary>
        /// Gets the image file path.
        /// </summary>
        /// <param name="filePath">The relative file path.</param>
        /// <returns>Absolute file path.</returns>
        string GetImageFilePath(string filePath);
    }
}
