using System;
using System.Collections.Generic;
using System.IO;

namespace ZalneNo
{
	/// <summary>
	/// The settings file beside the program: "[section]" lines followed by "key=value" lines.
	/// Every read and write goes to the file, so what is written is there after a restart.
	/// </summary>
	public class ConfigStore
	{
		private string filePath;

		public ConfigStore(string fileName)
		{
			filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
		}

		private List<string> ReadLines()
		{
			if (!File.Exists(filePath))
			{
				return new List<string>();
			}
			return new List<string>(File.ReadAllLines(filePath));
		}

		// Index of the key's line inside the section, or -1; sectionEnd is where a new key goes
		private int FindKey(List<string> lines, string section, string key, out int sectionEnd)
		{
			sectionEnd = -1;
			bool inSection = false;
			for (int i = 0; i < lines.Count; i++)
			{
				string line = lines[i].Trim();
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
					if (inSection)
					{
						sectionEnd = i + 1;
					}
					continue;
				}
				if (!inSection)
				{
					continue;
				}
				if (line.Length > 0)
				{
					sectionEnd = i + 1;
				}
				int equals = line.IndexOf('=');
				if (equals > 0 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
				{
					return i;
				}
			}
			return -1;
		}

		public string ReadValue(string section, string key, string defaultValue)
		{
			List<string> lines = ReadLines();
			int sectionEnd;
			int index = FindKey(lines, section, key, out sectionEnd);
			if (index < 0)
			{
				return defaultValue;
			}
			string line = lines[index];
			return line.Substring(line.IndexOf('=') + 1).Trim();
		}

		public void WriteValue(string section, string key, object value)
		{
			List<string> lines = ReadLines();
			int sectionEnd;
			int index = FindKey(lines, section, key, out sectionEnd);
			string entry = key + "=" + Convert.ToString(value);
			if (index >= 0)
			{
				lines[index] = entry;
			}
			else if (sectionEnd >= 0)
			{
				lines.Insert(sectionEnd, entry);
			}
			else
			{
				lines.Add("[" + section + "]");
				lines.Add(entry);
			}
			File.WriteAllLines(filePath, lines.ToArray());
		}
	}
}
