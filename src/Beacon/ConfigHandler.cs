/*
 * Reads a key=value text file once, when the object is built, into a dictionary, and answers later
 * lookups from that copy, so later edits to the file are not seen.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ConfigNamespace
{
    public class ConfigReader
    {
        private Dictionary<string, string> settings;

        public ConfigReader(string filePath)
        {
            settings = new Dictionary<string, string>();
            foreach (var line in File.ReadAllLines(filePath))
            {
                var split = line.Split(new char[] { '=' }, 2);  // Only split on the first '='
                if (split.Length == 2)
                {
                    // Both sides are trimmed, and a repeated key keeps the value from its last
                    // line.
                    settings[split[0].Trim()] = split[1].Trim();
                }
                else if (!string.IsNullOrWhiteSpace(line))
                {
                    // A non-blank line with no '=' aborts construction entirely.
                    throw new Exception("Malformed configuration file.");
                }
            }
        }

        public string ReadSetting(string key)
        {
            if (settings.TryGetValue(key, out var value))
            {
                return value;
            }
            else
            {
                // Keys match exactly and case-sensitively; a missing key throws rather than
                // returning null.
                throw new Exception($"Setting '{key}' not found in the configuration file.");
            }
        }


    }
}
