using System;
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
            if (field == null || field.Name == nameof(FileName)) return;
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

        public static void Save()
        {
            using StreamWriter writer = new StreamWriter(FileName);
            foreach (FieldInfo field in typeof(Settings).GetFields(BindingFlags.Public | BindingFlags.Static))
                if (field.Name != nameof(FileName) && !field.IsLiteral)
                    writer.WriteLine(field.Name + "=" + field.GetValue(null));
        }
    }
}
