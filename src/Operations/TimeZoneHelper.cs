/*
 * Turns a TimeZoneInfo into a short abbreviation. It looks up the daylight name while daylight
 * saving is in effect, then the standard name, then the Id, in a small table that ignores case. If
 * none matches, it uses the first letter of each display-name word that starts with a letter. Main
 * prints the result for the local zone and for "Eastern Standard Time".
 */
using System;
using System.Collections.Generic;

namespace WelsaTro.Operations
{
    public static class TimeZoneHelper
    {
        public static string GetTimeZoneAbbreviation(TimeZoneInfo timeZone)
        {
            // Dictionary to map time zone names to their abbreviations
            Dictionary<string, string> timeZoneAbbreviations = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Eastern Standard Time", "EST" },
            { "Central Standard Time", "CST" },
            { "Mountain Standard Time", "MST" },
            { "Pacific Standard Time", "PST" },
            { "UTC", "UTC" },
           
        };

            // Check for daylight saving time (DST)
            if (timeZone.IsDaylightSavingTime(DateTime.UtcNow))
            {
                if (timeZoneAbbreviations.TryGetValue(timeZone.DaylightName, out string daylightAbbreviation))
                {
                    return daylightAbbreviation;
                }
            }

            // If not in DST, return standard abbreviation or time zone id
            if (timeZoneAbbreviations.TryGetValue(timeZone.StandardName, out string abbreviation))
            {
                return abbreviation;
            }

            if (timeZoneAbbreviations.TryGetValue(timeZone.Id, out string id))
            {
                return id;
            }

            // If not found, fallback to a basic conversion
            string[] parts = timeZone.DisplayName.Split(' ');
            // For a display name like "(UTC-05:00) Eastern Time (US & Canada)", the words
            // "(UTC-05:00)", "(US" and "&" are skipped, giving "ETC".
            string result = "";
            foreach (string part in parts)
            {
                if (!string.IsNullOrEmpty(part) && char.IsLetter(part[0]))
                {
                    result += part[0];
                }
            }
            return result.ToUpper();
        }

        public static void Main(string[] args)
        {
            // Example usage
            TimeZoneInfo localZone = TimeZoneInfo.Local;
            Console.WriteLine("Local Time Zone Abbreviation: " + GetTimeZoneAbbreviation(localZone));

            // Example with another zone
            TimeZoneInfo otherZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
            Console.WriteLine("Eastern Standard Time Abbreviation: " + GetTimeZoneAbbreviation(otherZone));
        }
    }
}
