using System;
using System.IO;
using System.Media;
using System.Threading.Tasks;

namespace SpookyChrono
{
    public static class ChronoSound
    {
        /// <summary>
        /// A short sine tone built in memory as a 16-bit mono PCM WAV, its amplitude scaled by
        /// volume (0 to 1). It plays on a worker thread, so the window never waits for it.
        /// </summary>
        public static void PlayBeep(double volume)
        {
            const int rate = 44100;
            const double frequency = 880;
            int samples = rate * 15 / 100;
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write("RIFF"u8);
            writer.Write(36 + samples * 2);
            writer.Write("WAVEfmt "u8);
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(rate);
            writer.Write(rate * 2);
            writer.Write((short)2);
            writer.Write((short)16);
            writer.Write("data"u8);
            writer.Write(samples * 2);
            double amplitude = short.MaxValue * volume;
            for (int i = 0; i < samples; i++)
                writer.Write((short)(amplitude * Math.Sin(2 * Math.PI * frequency * i / rate)));
            stream.Position = 0;
            Task.Run(() =>
            {
                using var player = new SoundPlayer(stream);
                player.PlaySync();
            });
        }
    }
}
