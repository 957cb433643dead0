/*
 * Shared helpers for the app's data files build paths under a fixed folder in the user's
 * application data directory, create empty files, and store objects as JSON text that is then
 * hex-encoded. SaveFile serializes to JSON and hex-encodes it through HexadecimalEncoding.
 * LoadFile reverses only the hex step and leaves JSON parsing to the caller. SaveFile opens the
 * file with FileMode.Truncate, so the file must already exist, and callers run CreateFile first
 * for new files.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using Newtonsoft.Json;

namespace WelsaTro.FileApi
{
    public static class GenericFile
    {
        private static readonly string APP_FOLDER = "PellarixCarWash";
        public static string GetAppFolder()
        {
            string FolderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return Path.Combine(FolderPath, APP_FOLDER);
        }
        /// <summary>
        /// Builds the same folder path as GetAppFolder and appends the given file name.
        /// </summary>
        public static string GetAppFile(string FileName)
        {
            string FolderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string AppFolderPath = Path.Combine(FolderPath, APP_FOLDER);
            return Path.Combine(AppFolderPath, FileName);
        }
        /// <summary>
        /// Returns true only when both the folder and the file exist.
        /// </summary>
        public static bool CheckFileExists(string AppFolder, string FilePath)
        {
            if (Directory.Exists(AppFolder))
            {
                if (File.Exists(FilePath))
                {
                    return true;
                }
            }   
            return false;
        }
        /// <summary>
        /// FileMode.Create leaves a zero-length file and empties any existing one. Errors are
        /// printed and reported as false.
        /// </summary>
        public static bool CreateFile(string FilePath)
        {
            try
            {
                using (var fs = new FileStream(FilePath, FileMode.Create))
                {
                    return true;
                }
            }
            catch(Exception Err)
            {
                Console.WriteLine(Err);
                return false;
            }
        }
        public static string LoadFile(string FilePath)
        {
            // Opening the stream is outside the try, so a missing file throws to the caller. Only
            // read or hex-decode errors are printed and turned into an empty string.
            using (var fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
            {
                using (var sr = new StreamReader(fs))
                {
                    try
                    {
                        string FileText = sr.ReadToEnd();
                        string Data = HexadecimalEncoding.FromHexString(FileText);
                        return Data;
                    }
                    catch (Exception Err)
                    {
                        Console.WriteLine(Err);
                        return "";
                    }
                }
            }
        }
        public static bool SaveFile(string FilePath, object Data)
        {
            // FileMode.Truncate throws when the file does not exist, and because that happens
            // outside the try it propagates instead of returning false.
            using (var fs = new FileStream(FilePath, FileMode.Truncate, FileAccess.Write))
            {
                using (var sr = new StreamWriter(fs))
                {
                    try
                    {
                        string Json = JsonConvert.SerializeObject(Data);
                        string Hex = HexadecimalEncoding.ToHexString(Json);
                        sr.Write(Hex);
                        return true;
                    }
                    catch (Exception Err)
                    {
                        Console.WriteLine(Err);
                        return false;
                    }
                }
            }  
        }
    }
}
