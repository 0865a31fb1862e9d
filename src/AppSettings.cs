using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace SpookyChrono
{
    public class LandmarkConfig
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public double Seconds { get; set; }
        public string Title { get; set; } = "";
        public string Text { get; set; } = "";
        public bool Show { get; set; }
        public bool Sound { get; set; }
        // Null means no override: the digit group keeps the colour of AppSettings.
        public string? MinutesColor { get; set; }
        public string? SecondsColor { get; set; }
        public string? HundredthsColor { get; set; }
    }

    public class AppSettings
    {
        /// <summary>
        /// %APPDATA%\Chrono\settings.json. Settable so that a test can point it at a temporary file.
        /// </summary>
        public static string FilePath { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Chrono", "settings.json");

        public static JsonSerializerOptions JsonOptions { get; } = new JsonSerializerOptions { WriteIndented = true };

        // Colours are "#RRGGBB" strings; the defaults come from the landmark editor's palette.
        public string BackgroundColor { get; set; } = "#0E1411";
        public string BorderColor { get; set; } = "#233129";
        public string MinutesColor { get; set; } = "#3DCE61";
        public string SecondsColor { get; set; } = "#FFFFFF";
        public string HundredthsColor { get; set; } = "#8AA198";
        public string GearColor { get; set; } = "#8AA198";
        public string FontName { get; set; } = FontCatalog.All[0].Name;
        public double FontSize { get; set; } = FontCatalog.All[0].DefaultSize;
        // An empty path means no logo.
        public string LogoPath { get; set; } = "";
        // A System.Windows.Input.Key name.
        public string ActivationKey { get; set; } = "F9";
        public bool HideLeadingMinutes { get; set; }
        public bool ParticlesEnabled { get; set; }
        // 0 to 1.
        public double SoundVolume { get; set; } = 0.5;
        public double WindowLeft { get; set; } = 100;
        public double WindowTop { get; set; } = 100;
        public List<LandmarkConfig> Landmarks { get; set; } = new();

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(this, JsonOptions));
        }

        /// <summary>
        /// Without a settings file, the defaults with the default landmarks.
        /// </summary>
        public static AppSettings Load()
        {
            if (!File.Exists(FilePath))
                return new AppSettings { Landmarks = ChronoMarks.Defaults() };
            return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(FilePath), JsonOptions)!;
        }
    }
}
