using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Xunit;

namespace App.Tests
{
    public class NativeTranscoderTests
    {
        [Fact]
        public void WavConvertsToAacInM4a()
        {
            string wav = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
            string m4a = Path.ChangeExtension(wav, ".m4a");
            WriteSineWav(wav, 44100, 10);
            var output = new MemoryStream();
            bool finished = false;
            var transcoder = NativeTranscoder.Instance;
            transcoder.ClearCallbacks();
            transcoder.ChunkReady += chunk => output.Write(chunk, 0, chunk.Length);
            transcoder.SeekCallback += (offset, origin) => output.Seek(offset, origin);
            transcoder.Finished += () => finished = true;
            try
            {
                transcoder.TranscodeFile(wav, false);

                Assert.True(finished);
                File.WriteAllBytes(m4a, output.ToArray());
                var probe = new ProcessStartInfo("ffprobe") { RedirectStandardOutput = true };
                foreach (var arg in new[] { "-v", "error", "-show_entries", "stream=codec_type,codec_name:format=duration", "-of", "default=nw=1", m4a })
                    probe.ArgumentList.Add(arg);
                using var process = Process.Start(probe);
                string info = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                Assert.Contains("codec_name=aac\ncodec_type=audio\n", info);
                Assert.DoesNotContain("codec_type=video", info);
                string duration = info.Substring(info.IndexOf("duration=") + 9).Trim();
                Assert.InRange(double.Parse(duration, CultureInfo.InvariantCulture), 9.9, 10.1);
            }
            finally
            {
                transcoder.ClearCallbacks();
                File.Delete(wav);
                File.Delete(m4a);
            }
        }

        [Fact]
        public void MissingInputEndsWithoutFinished()
        {
            int calls = 0;
            var transcoder = NativeTranscoder.Instance;
            transcoder.ClearCallbacks();
            transcoder.ChunkReady += chunk => calls++;
            transcoder.SeekCallback += (offset, origin) => calls++;
            transcoder.Finished += () => calls++;

            transcoder.TranscodeFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav"), false);

            transcoder.ClearCallbacks();
            Assert.Equal(0, calls);
        }

        private static void WriteSineWav(string path, int rate, int seconds)
        {
            int samples = rate * seconds;
            using var writer = new BinaryWriter(File.Create(path));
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
            for (int i = 0; i < samples; i++)
                writer.Write((short)(8000 * Math.Sin(2 * Math.PI * 440 * i / rate)));
        }
    }
}
