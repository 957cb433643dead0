/*
 * Loads and saves the single car wash record kept as car_wash.dat in the app folder under the
 * user's application data directory. Loading goes through GenericFile.LoadFile, which turns the
 * file's hex text back into JSON, and then deserializes it; saving goes the other way through
 * GenericFile.SaveFile. A missing folder or file is created empty and the load reports null, so
 * callers must handle null both on a first run and for an unreadable file.
 */
using System;
using System.IO;
using WelsaTro.Types;
using Newtonsoft.Json;

namespace WelsaTro.FileApi
{
    public static class CarWashFile
    {
        public static readonly string CAR_WASH_FILENAME = "car_wash.dat";
        /// <summary>
        /// Returns null when the folder was missing, when the file was missing, or when the
        /// contents fail to deserialize. An empty file decodes to an empty string, which
        /// deserializes to null without throwing.
        /// </summary>
        public static CarWash? GetCarWashFile(Action<string,string> LogError)
        {
            string AppFolder = GenericFile.GetAppFolder();
            string FilePath = Path.Combine(AppFolder, CAR_WASH_FILENAME);
            // Create file if not exists
            if (Directory.Exists(AppFolder))
            {
                if (File.Exists(FilePath))
                {
                    string CarWashFileData = GenericFile.LoadFile(FilePath);
                    try
                    {
                        CarWash carWash = JsonConvert.DeserializeObject<CarWash>(CarWashFileData); // Will catch Newtonsoft errors
                        return carWash;
                    }
                    catch (Exception Error)
                    {
                        // On a parse failure the exception text and a message go to the caller's
                        // logger, and null is returned.
                        LogError?.Invoke(System.Environment.NewLine + Error.ToString(), System.Environment.NewLine + "Error Loading Car Wash File, Recreating File");
                    }
                    return null;
                }
                else
                {
                    GenericFile.CreateFile(FilePath);
                    return null;
                }
            }
            else
            {
                // The folder has to exist before CreateFile runs, because a FileStream cannot
                // create a file in a missing folder.
                Directory.CreateDirectory(AppFolder);
                GenericFile.CreateFile(FilePath);
                return null;
            }
        }
        public static void SaveCarWashFile(CarWash CarWash)
        {
            string AppFolder = GenericFile.GetAppFolder();
            string FilePath = Path.Combine(AppFolder, CAR_WASH_FILENAME);
            GenericFile.SaveFile(FilePath, CarWash);
        }
    }
}
