/*
 * Writes one plain JSON file for each reported ProgramError into an error subfolder of the app
 * folder, creating that subfolder when it is missing. Unlike the data files, the JSON is not
 * hex-encoded.
 */
using WelsaTro.Types;
using Newtonsoft.Json;
using System;
using System.IO;

namespace WelsaTro.FileApi
{
    public static class ErrorReportFile
    {
        private static readonly string FOLDERNAME = "error";
        public static string GetErrorFolder()
        {
            string AppFolder = GenericFile.GetAppFolder();
            string FOLDER = Path.Combine(AppFolder, FOLDERNAME);
            if (!Directory.Exists(FOLDER))
            {
                Directory.CreateDirectory(FOLDER);
            }
            return FOLDER;
        }
        public static void SaveErrorFile(ProgramError Error, string TerminalName)
        {
            string Directory = GetErrorFolder();

            // The name is the terminal name followed by the current local time in the culture's
            // default format, with slashes turned into dashes and all spaces and colons removed.
            string FileName = (TerminalName + DateTime.Now.ToString()).Replace("/","-").Replace(" ","").Replace(":","");
            string FilePath = Path.Combine(Directory, FileName);

            Console.WriteLine(FileName);
            Console.WriteLine(FilePath);
            // FileMode.Create overwrites an existing file, so two saves whose names come out the
            // same keep only the last. A serialization failure is printed and leaves an empty
            // file.
            using (var fs = new FileStream(FilePath, FileMode.Create, FileAccess.Write))
            {
                using (var sr = new StreamWriter(fs))
                {
                    try
                    {
                        string ErrData = JsonConvert.SerializeObject(Error);
                        sr.Write(ErrData);
                    }
                    catch (Exception Err)
                    {
                        Console.WriteLine(Err);
                    }
                }
            }
        }
    }
}
