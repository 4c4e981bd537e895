// A small replacement for the EasyConfig ini reader: [Group] headers, "key = value" lines and
// '#' comments, with only the members the game calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace EasyConfig
{
    /// <summary>
    /// A config file read into named groups of settings.
    /// </summary>
    public class ConfigFile
    {
        public Dictionary<string, SettingsGroup> SettingGroups = new Dictionary<string, SettingsGroup>();

        public ConfigFile(string path)
        {
            SettingsGroup group = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw;
                int hash = line.IndexOf('#');
                if (hash >= 0)
                {
                    line = line.Substring(0, hash);
                }
                line = line.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    group = new SettingsGroup();
                    SettingGroups[line.Substring(1, line.Length - 2).Trim()] = group;
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq < 0 || group == null)
                {
                    throw new FormatException("Bad config line: " + raw);
                }
                group.Settings[line.Substring(0, eq).Trim()] = new Setting(line.Substring(eq + 1).Trim());
            }
        }
    }

    /// <summary>
    /// The settings under one [Group] header.
    /// </summary>
    public class SettingsGroup
    {
        public Dictionary<string, Setting> Settings = new Dictionary<string, Setting>();
    }

    /// <summary>
    /// One "key = value" entry.
    /// </summary>
    public class Setting
    {
        private string mValue;

        public Setting(string value)
        {
            mValue = value;
        }

        public bool GetValueAsBool()
        {
            return bool.Parse(mValue);
        }

        public int GetValueAsInt()
        {
            return int.Parse(mValue, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
