using System.Collections.Generic;
using System.Linq;

namespace SpookyChrono
{
    /// <summary>
    /// Source is what MainWindow gives FontFamily: a family name, or a location relative to the
    /// application's pack URI for an embedded font.
    /// </summary>
    public record FontEntry(string Name, double DefaultSize, string Source);

    /// <summary>
    /// The fonts that the settings dialog offers.
    /// </summary>
    public static class FontCatalog
    {
        public static IReadOnlyList<FontEntry> All { get; } = new[]
        {
            new FontEntry("Lazy Dog", 40, "./Fonts/#Lazy Dog"),
            new FontEntry("Consolas", 36, "Consolas"),
            new FontEntry("Segoe UI", 36, "Segoe UI")
        };

        /// <summary>
        /// The entry of that name, else the first.
        /// </summary>
        public static FontEntry Get(string? name) => All.FirstOrDefault(f => f.Name == name) ?? All[0];
    }
}
