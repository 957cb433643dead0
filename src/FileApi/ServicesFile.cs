using System;
using System.IO;
using WelsaTro.Types;
using Newtonsoft.Json;

namespace WelsaTro.FileApi
{
    public static class ServicesFile
    {
        public static readonly string SERVICE_FILENAME = "services.dat";
        /// <summary>
        /// Always returns an array, never null, when the file is missing or unreadable; the file is
        /// reset to an empty list in those cases.
        /// </summary>
        public static ServiceCategory[] GetServicesFile(Action<string, string> LogError)
        {
            string AppFolder = GenericFile.GetAppFolder();
            string FilePath = Path.Combine(AppFolder, SERVICE_FILENAME);
            // Create file if not exists
            if (Directory.Exists(AppFolder))
            {
                if (File.Exists(FilePath))
                {
                    string ServicesFileData = GenericFile.LoadFile(FilePath);
                    try
                    {
                        // An empty string from a decode failure deserializes to null without
                        // throwing and is returned as an empty array.
                        ServiceCategory[] Services = JsonConvert.DeserializeObject<ServiceCategory[]>(ServicesFileData); // Will catch Newtonsoft errors
                        return Services ?? new ServiceCategory[0];
                    }
                    catch (Exception Error)
                    {
                        // Reset before logging so the next start finds a readable file.
                        GenericFile.SaveFile(FilePath, new ServiceCategory[0]);
                        LogError?.Invoke(System.Environment.NewLine + Error.ToString(), System.Environment.NewLine + "Error Loading Services File, Recreating File");
                    }
                }
                else
                {
                    // Created first because SaveFile opens with Truncate, which fails on a missing
                    // file.
                    GenericFile.CreateFile(FilePath);
                    GenericFile.SaveFile(FilePath, new ServiceCategory[0]);
                }
            }
            else
            {
                Directory.CreateDirectory(AppFolder);
                GenericFile.CreateFile(FilePath);
                GenericFile.SaveFile(FilePath, new ServiceCategory[0]);
            }
            return new ServiceCategory[0];
        }
        public static void SaveServicesFile(ServiceCategory[] Services)
        {
            string AppFolder = GenericFile.GetAppFolder();
            string FilePath = Path.Combine(AppFolder, SERVICE_FILENAME);
            GenericFile.SaveFile(FilePath, Services);
        }
    }
}
