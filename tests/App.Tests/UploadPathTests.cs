using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AMDeviceLib.Media;
using Xunit;

namespace App.Tests
{
    // the upload path's rules up to the device: folder -> supported files -> queue items -> counts.
    public class UploadPathTests : IDisposable
    {
        private readonly DirectoryInfo root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "i6-" + Guid.NewGuid().ToString("N")));

        public void Dispose()
        {
            root.Delete(true);
        }

        private FileInfo Touch(string relativePath)
        {
            string path = Path.Combine(root.FullName, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
            return new FileInfo(path);
        }

        [Fact]
        public void DroppedFolderBecomesQueueItemsThatCountByKind()
        {
            Touch("song.mp3");
            Touch("Clips/film.MP4");
            Touch("Clips/Deep/tone.m4r");
            Touch("Clips/notes.txt");

            List<FileInfo> files = FileFilter.GetAllFiles(root).FilterMediaFiles();
            List<MediaFileItem> items = MediaFileItem.CreateMediaItems(files).OrderBy(i => i.FileInfo.Name).ToList();

            Assert.Equal(new[] { "film.MP4", "song.mp3", "tone.m4r" }, items.Select(i => i.FileInfo.Name));
            Assert.Equal(new[] { TracksSectionType.Video, TracksSectionType.Audio, TracksSectionType.Ringtone }, items.Select(i => i.TrackType));
            Assert.Equal(new[] { false, true, true }, items.Select(i => i.IsAudio));
            Assert.All(items, i => Assert.False(i.NeedTranscode));

            var state = new UploadSessionState(1000);
            foreach (MediaFileItem item in items)
            {
                state.CountUploaded(item.FileInfo.Name);
            }
            Assert.Equal(1u, state.UploadedItemsData[TracksSectionType.Audio]);
            Assert.Equal(1u, state.UploadedItemsData[TracksSectionType.Video]);
            Assert.Equal(1u, state.UploadedItemsData[TracksSectionType.Ringtone]);
        }

        [Fact]
        public void FilterKeepsOrderAndDropsGoneUnlistedAndExtensionlessFiles()
        {
            FileInfo first = Touch("b.FLAC");
            FileInfo gone = Touch("c.mp3");
            FileInfo bare = Touch("README");
            FileInfo last = Touch("a.webm");
            gone.Delete();

            List<FileInfo> kept = new List<FileInfo> { first, gone, bare, Touch("d.doc"), last }.FilterMediaFiles();

            Assert.Equal(new[] { "b.FLAC", "a.webm" }, kept.Select(f => f.Name));
        }

        [Fact]
        public void CountsOnlyKindsTheSessionTallies()
        {
            var state = new UploadSessionState(0);

            state.CountUploaded("a.mp3");
            state.CountUploaded("b.MP3");
            state.CountUploaded("c.pdf");
            state.CountUploaded("d.unknown");
            state.CountUploaded("noext");

            Assert.Equal(2u, state.UploadedItemsData[TracksSectionType.Audio]);
            Assert.Equal(1u, state.UploadedItemsData[TracksSectionType.Book]);
            Assert.False(state.UploadedItemsData.ContainsKey(TracksSectionType.Unknown));
            // The success screen adds its audio total from these aliases of the counted kinds.
            Assert.Equal(2u, state.UploadedItemsData[TracksSectionType.TunesAUDIO] + state.UploadedItemsData[TracksSectionType.TunesMUSIC]
                + state.UploadedItemsData[TracksSectionType.TunesAUDIOBOOK] + state.UploadedItemsData[TracksSectionType.TunesVOICEMEMO]);
        }

        [Theory]
        [InlineData(101ul, 100ul, true)]
        [InlineData(100ul, 100ul, false)]
        [InlineData(0ul, 1ul, false)]
        public void UploadGoesOnOnlyWhileFreeSpaceExceedsWhatIsQueued(ulong free, ulong queued, bool expected)
        {
            var state = new UploadSessionState(1000) { FreeDeviceByteSize = free, TotalBytesToUpload = queued };

            state.UpdateCanContinue();

            Assert.Equal(expected, state.CanContinue);
        }
    }
}
