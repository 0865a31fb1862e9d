using System.Collections.Generic;
using System.Linq;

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

        /// <summary>
        /// The marks reached between two ticks: after previousSeconds and at or before
        /// currentSeconds, in Seconds order.
        /// </summary>
        public static List<LandmarkConfig> Reached(IEnumerable<LandmarkConfig> marks, double previousSeconds, double currentSeconds) =>
            marks.Where(m => m.Seconds > previousSeconds && m.Seconds <= currentSeconds).OrderBy(m => m.Seconds).ToList();
    }
}
