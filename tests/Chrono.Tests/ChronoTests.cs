using System.IO;
using System.Linq;
using System.Text.Json;
using SpookyChrono;
using Xunit;

namespace Chrono.Tests
{
    public class ChronoTests
    {
        [Fact]
        public void SaveThenLoadGivesBackEveryValue()
        {
            AppSettings.FilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "settings.json");
            var saved = new AppSettings
            {
                BackgroundColor = "#010203", BorderColor = "#040506", MinutesColor = "#070809",
                SecondsColor = "#0A0B0C", HundredthsColor = "#0D0E0F", GearColor = "#101112",
                FontName = "Consolas", FontSize = 50, LogoPath = "/tmp/logo.png", ActivationKey = "F5",
                HideLeadingMinutes = true, ParticlesEnabled = true, SoundVolume = 0.25,
                WindowLeft = 12, WindowTop = 34,
                Landmarks = { new LandmarkConfig { Seconds = 2.5, Title = "T", Text = "X", Show = true, SecondsColor = "#FF0000" } }
            };
            saved.Save();

            var loaded = AppSettings.Load();

            // Every value, the landmark's Id, Seconds and colours included.
            Assert.Equal(JsonSerializer.Serialize(saved), JsonSerializer.Serialize(loaded));

            // Without a file: the defaults, with the default landmarks.
            Directory.Delete(Path.GetDirectoryName(AppSettings.FilePath)!, true);
            var defaults = AppSettings.Load();
            Assert.Equal("#0E1411", defaults.BackgroundColor);
            Assert.Equal(ChronoMarks.Defaults().Select(m => m.Seconds), defaults.Landmarks.Select(m => m.Seconds));
        }

        [Fact]
        public void DialogCopySharesNothingWithTheOriginal()
        {
            var original = new AppSettings { Landmarks = ChronoMarks.Defaults() };
            // The copy that SettingsWindow's constructor makes.
            var copy = JsonSerializer.Deserialize<AppSettings>(
                JsonSerializer.Serialize(original, AppSettings.JsonOptions), AppSettings.JsonOptions)!;

            copy.Landmarks[0].Text = "CHANGED";
            copy.Landmarks.Add(new LandmarkConfig());

            Assert.NotEqual("CHANGED", original.Landmarks[0].Text);
            Assert.Equal(ChronoMarks.Defaults().Count, original.Landmarks.Count);
        }

        [Fact]
        public void DefaultMarksAreNewOnEveryCall()
        {
            var first = ChronoMarks.Defaults();
            var second = ChronoMarks.Defaults();

            Assert.NotEmpty(first);
            Assert.Empty(first.Intersect(second));
            Assert.Empty(first.Select(m => m.Id).Intersect(second.Select(m => m.Id)));
        }

        [Fact]
        public void ReachedTakesTheMarksAfterThePreviousTickInSecondsOrder()
        {
            var marks = new[] { 3.0, 1.0, 2.0, 4.0 }.Select(s => new LandmarkConfig { Seconds = s }).ToList();

            // 1 lies at the previous time, 4 after the current one.
            Assert.Equal(new[] { 2.0, 3.0 }, ChronoMarks.Reached(marks, 1, 3).Select(m => m.Seconds));
            Assert.Empty(ChronoMarks.Reached(marks, 2, 2));
        }

        [Fact]
        public void FontCatalogGetFallsBackToTheFirstEntry()
        {
            Assert.Equal("Consolas", FontCatalog.Get("Consolas").Name);
            Assert.Same(FontCatalog.All[0], FontCatalog.Get("Unknown"));
            Assert.Same(FontCatalog.All[0], FontCatalog.Get(null));
        }
    }
}
