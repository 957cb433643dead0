/*
 * Loads and saves the terminal record as JSON in terminal.dat under the app folder.
 * GetTerminalFile returns null whenever there is no usable record. That covers a missing folder or
 * file, which is then created, and a parse failure, which is reported through LogError. Callers
 * therefore treat null as no saved terminal.
 */
using WelsaTro.Types;
using Newtonsoft.Json;
using System;

namespace WelsaTro.FileApi
{
    class TerminalFile
    {
        public static readonly string TERMINAL_FILENAME = "terminal.dat";


        public static Terminal? GetTerminalFile(Action<string, string> LogError)
        {
            string AppFolder = GenericFile.GetAppFolder();
            string TerminalPath = System.IO.Path.Combine(AppFolder, TERMINAL_FILENAME);
            if (System.IO.Directory.Exists(AppFolder))
            {
                if (System.IO.File.Exists(TerminalPath))
                {
                    string content = GenericFile.LoadFile(TerminalPath);
                    // Unlike the settings loaders, empty content is not checked for separately
                    // here.
                    try
                    {
                        return JsonConvert.DeserializeObject<Terminal>(content);

                    }
                    catch (Exception ex)
                    {
                        // LogError receives the exception text first and the message second, each
                        // prefixed with a newline. The file is left as it is.
                        LogError?.Invoke(Environment.NewLine + ex.ToString(), Environment.NewLine + "Error Loading Terminal File, Recreating File");
                        return null;
                    }

                }
                else
                {
                    // Creates the file so the folder and path exist for a later SaveTerminalFile,
                    // but still reports no terminal.
                    GenericFile.CreateFile(TerminalPath);

                    return null;
                }
            }
            else
            {
                System.IO.Directory.CreateDirectory(AppFolder);
                GenericFile.CreateFile(TerminalPath);

                return null;
            }

        }

        /// <summary>
        /// Writes through GenericFile.SaveFile to the same path that GetTerminalFile reads.
        /// </summary>
        public static void SaveTerminalFile(Terminal Terminal)
        {
            string AppFolder = GenericFile.GetAppFolder();
            string TerminalPath = System.IO.Path.Combine(AppFolder, TERMINAL_FILENAME);
            GenericFile.SaveFile(TerminalPath, Terminal);
        }
    }
}
