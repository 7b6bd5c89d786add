using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Client
{
    /// <summary>
    /// The client's settings: each public static field is a line "Name=Value" of the settings file
    /// beside the executable. A missing file or line keeps the default.
    /// </summary>
    public static class Settings
    {
        public static string FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.ini");

        public static int ScreenWidth = 1024, ScreenHeight = 768;
        public static string FontName = "Tahoma";

        public static string IPAddress = "127.0.0.1";
        public static int Port = 7000;
        public static string AccountID = "Player", Password = "password";

        public static bool SkillBar = true, Effect = true, DropView = true, NameView = true, HPView = true;
        /// <summary>True for the "~" skill mode, false for "Ctrl".</summary>
        public static bool SkillMode;
        public static byte Volume = 100, MusicVolume = 100;
        public static bool HideProfessionBuffs, GroupPanel = true, ExpandedBuffWindow = true;
        public static ClientLanguage Language = ClientLanguage.English;

        /// <summary>Text of the language file loaded last, by key.</summary>
        public static readonly Dictionary<string, string> LanguageText = new Dictionary<string, string>();

        /// <summary>
        /// Loads the settings file. An argument ending in ".ini" names another settings file (so a
        /// second client keeps its own); an argument "Name=Value" sets that value.
        /// </summary>
        public static void Load(params string[] args)
        {
            foreach (string arg in args)
                if (arg.EndsWith(".ini", StringComparison.OrdinalIgnoreCase))
                    FileName = Path.GetFullPath(arg);

            if (File.Exists(FileName))
                foreach (string line in File.ReadAllLines(FileName))
                    Set(line);
            foreach (string arg in args)
                Set(arg);
        }

        private static void Set(string line)
        {
            int split = line.IndexOf('=');
            if (split <= 0) return;
            FieldInfo field = typeof(Settings).GetField(line.Substring(0, split).Trim(), BindingFlags.Public | BindingFlags.Static);
            if (!Stored(field)) return;
            string text = line.Substring(split + 1).Trim();
            try
            {
                field.SetValue(null, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, text) : Convert.ChangeType(text, field.FieldType));
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException)
            {
                // A value that does not parse keeps the default.
            }
        }

        /// <summary>Loads "Language/NAME.ini" beside the executable (Key=Text lines), when there is one.</summary>
        public static void LoadLanguageFile(ClientLanguage language)
        {
            LanguageText.Clear();
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language", language + ".ini");
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                int split = line.IndexOf('=');
                if (split > 0) LanguageText[line.Substring(0, split).Trim()] = line.Substring(split + 1);
            }
        }

        /// <summary>Every public static field is a setting, but the file's own name and the fixed ones.</summary>
        private static bool Stored(FieldInfo field)
        {
            return field != null && !field.IsInitOnly && field.Name != nameof(FileName);
        }

        public static void Save()
        {
            using StreamWriter writer = new StreamWriter(FileName);
            foreach (FieldInfo field in typeof(Settings).GetFields(BindingFlags.Public | BindingFlags.Static))
                if (Stored(field))
                    writer.WriteLine(field.Name + "=" + field.GetValue(null));
        }
    }
}
