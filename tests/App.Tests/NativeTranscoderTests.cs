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
            WriteSineWav(wav, 44100, 10);
            try
            {
                string info = TranscodeAndProbe(wav, false, "stream=codec_type,codec_name:format=duration");

                Assert.Contains("codec_name=aac\ncodec_type=audio\n", info);
                Assert.DoesNotContain("codec_type=video", info);
                string duration = info.Substring(info.IndexOf("duration=") + 9).Trim();
                Assert.InRange(double.Parse(duration, CultureInfo.InvariantCulture), 9.9, 10.1);
            }
            finally
            {
                File.Delete(wav);
            }
        }

        // H.264 in yuv420p takes even sizes only; an odd-sized picture is scaled to the nearest even size.
        [Fact]
        public void OddSizedVideoConvertsToH264()
        {
            string avi = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".avi");
            Run("ffmpeg", "-nostdin", "-v", "error", "-f", "lavfi", "-i", "testsrc=size=321x241:rate=10:duration=1", avi);
            try
            {
                string info = TranscodeAndProbe(avi, true, "stream=codec_name,width,height");

                Assert.Equal("codec_name=h264\nwidth=320\nheight=240\n", info);
            }
            finally
            {
                File.Delete(avi);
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

        /// <summary>Converts the file through the transcoder, which must finish, and gives ffprobe's entries of the result.</summary>
        private static string TranscodeAndProbe(string input, bool isVideo, string entries)
        {
            string result = Path.ChangeExtension(input, isVideo ? ".m4v" : ".m4a");
            var output = new MemoryStream();
            bool finished = false;
            var transcoder = NativeTranscoder.Instance;
            transcoder.ClearCallbacks();
            transcoder.ChunkReady += chunk => output.Write(chunk, 0, chunk.Length);
            transcoder.SeekCallback += (offset, origin) => output.Seek(offset, origin);
            transcoder.Finished += () => finished = true;
            try
            {
                transcoder.TranscodeFile(input, isVideo);

                Assert.True(finished);
                File.WriteAllBytes(result, output.ToArray());
                return Run("ffprobe", "-v", "error", "-show_entries", entries, "-of", "default=nw=1", result);
            }
            finally
            {
                transcoder.ClearCallbacks();
                File.Delete(result);
            }
        }

        /// <summary>Runs the program, which must succeed, and gives what it wrote.</summary>
        private static string Run(string program, params string[] args)
        {
            var start = new ProcessStartInfo(program) { RedirectStandardOutput = true };
            foreach (var arg in args)
                start.ArgumentList.Add(arg);
            using var process = Process.Start(start);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return output;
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
