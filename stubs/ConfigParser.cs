// Stand-in for Salaros.Configuration.ConfigParser (NuGet does not serve Salaros.ConfigParser here):
// a plain INI file reader and writer with only the members that ScoreSender calls.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Salaros.Configuration
{
    public class ConfigParser
    {
        private readonly string path;
        private readonly Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>();

        public ConfigParser(string path)
        {
            this.path = path;
            if (!File.Exists(path))
                return;
            Dictionary<string, string> section = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = Section(line.Substring(1, line.Length - 2).Trim());
                else if (section != null && equals > 0 && !line.StartsWith(";") && !line.StartsWith("#"))
                    section[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
        }

        private Dictionary<string, string> Section(string name)
        {
            if (!sections.TryGetValue(name, out Dictionary<string, string> section))
                sections[name] = section = new Dictionary<string, string>();
            return section;
        }

        public string GetValue(string section, string key, string defaultValue = null)
        {
            return sections.TryGetValue(section, out Dictionary<string, string> values) && values.TryGetValue(key, out string value) ? value : defaultValue;
        }

        public int GetValue(string section, string key, int defaultValue)
        {
            return int.TryParse(GetValue(section, key), out int value) ? value : defaultValue;
        }

        public void SetValue(string section, string key, string value)
        {
            Section(section)[key] = value;
        }

        public void Save()
        {
            Save(path);
        }

        public void Save(string file)
        {
            string folder = Path.GetDirectoryName(file);
            if (folder != "")
                Directory.CreateDirectory(folder);
            // Only section headers and key=value pairs are written, so comments and other lines
            // from the read file are lost on save, whereas Salaros ConfigParser keeps them.
            File.WriteAllLines(file, sections.SelectMany(s => new[] { "[" + s.Key + "]" }.Concat(s.Value.Select(v => v.Key + "=" + v.Value))));
        }
    }
}
