/*
 * Loads and saves two settings files, front_settings.dat and bay_settings.dat, in the folder
 * returned by GenericFile.GetAppFolder. The two classes share the same logic and differ only in
 * filename. When loading, a missing folder or file is created and a new SettingsStore is returned.
 * Empty content also gives a new store, and unparsable content gives a new store whose ErrorLog
 * holds the parse error. Saving hands the store to GenericFile.SaveFile at the same path.
 */
using WelsaTro.Stores;
using Newtonsoft.Json;
using System;
using System.Windows;

namespace WelsaTro.FileApi
{
    public static class FrontSettingsFile
    {
        private static readonly string SETTINGS_FILENAME = "front_settings.dat";


        public static SettingsStore GetSettings()
        {

            
            string AppFolder = GenericFile.GetAppFolder();
            string SettingsPath = System.IO.Path.Combine(AppFolder, SETTINGS_FILENAME);
            // When the folder is missing, it is created together with the file, so the next load
            // takes the existing-file path.
            if (System.IO.Directory.Exists(AppFolder))
            {
                if (System.IO.File.Exists(SettingsPath))
                {
                    string content = GenericFile.LoadFile(SettingsPath);
                    // Empty content is treated as no settings rather than as a parse error.
                    if (content == "")
                    {
                        return new SettingsStore();

                    }

                    try
                    {
                        // Content that is the JSON literal null deserializes to null, not to a
                        // SettingsStore, so callers can still receive null.
                        return JsonConvert.DeserializeObject<SettingsStore>(content);
                    }
                    catch (Exception ex)
                    {
                        // A failed parse is replaced by defaults, with the exception text as the
                        // only ErrorLog entry. The file itself is not rewritten here.
                        SettingsStore newSettings = new SettingsStore();
                        newSettings.ErrorLog = new string[]
                        {
                            ex.ToString()
                        };
                        return newSettings;
                    }
                }
                else
                {
                    GenericFile.CreateFile(SettingsPath);

                    return new SettingsStore();
                }
            }
            else
            {
                System.IO.Directory.CreateDirectory(AppFolder);
                GenericFile.CreateFile(SettingsPath);
                return new SettingsStore();
            }

        }

        /// <summary>
        /// Builds the same path GetSettings uses. It does not create the folder itself, because
        /// GetSettings is what creates it.
        /// </summary>
        public static void SaveSettings(SettingsStore _SettingsStore)
        {
           
            string AppFolder = GenericFile.GetAppFolder();
            string SettingsPath = System.IO.Path.Combine(AppFolder, SETTINGS_FILENAME);
            GenericFile.SaveFile(SettingsPath, _SettingsStore);
        }
    }


    /// <summary>
    /// Same load and save rules as FrontSettingsFile, applied to bay_settings.dat.
    /// </summary>
    public static class BaySettingsFile
    {
        private static readonly string SETTINGS_FILENAME = "bay_settings.dat";


        public static SettingsStore GetSettings()
        {


            string AppFolder = GenericFile.GetAppFolder();
            string SettingsPath = System.IO.Path.Combine(AppFolder, SETTINGS_FILENAME);
            if (System.IO.Directory.Exists(AppFolder))
            {
                if (System.IO.File.Exists(SettingsPath))
                {
                    string content = GenericFile.LoadFile(SettingsPath);
                    // As in FrontSettingsFile, empty content gives defaults rather than an error.
                    if (content == "")
                    {
                        return new SettingsStore();

                    }

                    try
                    {
                        return JsonConvert.DeserializeObject<SettingsStore>(content);
                    }
                    catch (Exception ex)
                    {
                        // The parse error becomes the only ErrorLog entry of a fresh store, and
                        // the file is left as it is.
                        SettingsStore newSettings = new SettingsStore();
                        newSettings.ErrorLog = new string[]
                        {
                            ex.ToString()
                        };
                        return newSettings;
                    }
                }
                else
                {
                    GenericFile.CreateFile(SettingsPath);

                    return new SettingsStore();
                }
            }
            else
            {

                System.IO.Directory.CreateDirectory(AppFolder);
                GenericFile.CreateFile(SettingsPath);
                return new SettingsStore();
            }

        }

        /// <summary>
        /// Writes to the same path GetSettings reads and relies on the folder that GetSettings
        /// creates.
        /// </summary>
        public static void SaveSettings(SettingsStore _SettingsStore)
        {

            string AppFolder = GenericFile.GetAppFolder();
            string SettingsPath = System.IO.Path.Combine(AppFolder, SETTINGS_FILENAME);
            GenericFile.SaveFile(SettingsPath, _SettingsStore);
        }
    }
}
