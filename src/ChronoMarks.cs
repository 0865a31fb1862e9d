using System.Collections.Generic;

namespace SpookyChrono
{
    public static class ChronoMarks
    {
        /// <summary>
        /// New instances, with new Ids, on every call.
        /// </summary>
        public static List<LandmarkConfig> Defaults() => new()
        {
            new LandmarkConfig { Seconds = 30, Title = "", Text = "30 SECONDES", Show = true, Sound = true },
            new LandmarkConfig { Seconds = 60, Title = "", Text = "UNE MINUTE", Show = true, Sound = true },
            new LandmarkConfig { Seconds = 120, Title = "", Text = "DEUX MINUTES", Show = true, Sound = true },
            new LandmarkConfig { Seconds = 300, Title = "", Text = "CINQ MINUTES", Show = true, Sound = true }
        };

    }
}
