using AMDeviceLib.Media;
using App.Data;
using Xunit;

namespace App.Tests
{
    public class MediaClassifierTests
    {
        [Theory]
        [InlineData(".mp3", TracksSectionType.Audio, false, true)]
        [InlineData(".M4A", TracksSectionType.Audio, false, true)]
        [InlineData(".mp4", TracksSectionType.Video, false, false)]
        [InlineData(".m4b", TracksSectionType.Audiobook, false, true)]
        [InlineData(".m4r", TracksSectionType.Ringtone, false, true)]
        [InlineData(".pdf", TracksSectionType.Book, false, false)]
        [InlineData("", TracksSectionType.Unknown, false, false)]
        public void GetSectionTypeClassifiesPlainExtensions(string extension, TracksSectionType expected, bool expectedTranscode, bool expectedAudio)
        {
            TracksSectionType type = MediaClassifier.GetSectionType(extension, out bool needTranscode, out bool isAudio);

            Assert.Equal(expected, type);
            Assert.Equal(expectedTranscode, needTranscode);
            Assert.Equal(expectedAudio, isAudio);
        }
    }
}
