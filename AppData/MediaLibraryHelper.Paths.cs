using System;
using System.Collections.Generic;
using AMDeviceLib.Media;

namespace App.Data
{
    // The path and extension rules of MediaLibraryHelper, kept apart from its library-database
    // methods so that the media model can be built without them.
    public sealed partial class MediaLibraryHelper
    {
        private const string MEDIA_FOLDER_NAME = "/Airlock/Media";

        internal static string GenerateTempFileName(string filePath, TracksSectionType type)
        {
            // A new GUID is used on every call, so two calls for the same file give different
            // names. The source extension is kept with its case, so "song.MP3" becomes
            // "/Airlock/Media/<guid>.MP3" and can still be classified by extension.
            return MEDIA_FOLDER_NAME + @"/" + Guid.NewGuid() + System.IO.Path.GetExtension(filePath);
        }

        /// <summary>
        /// Determines the type of track
        /// </summary>
        /// <param name="fileExtension">File extension</param>
        public static TracksSectionType ParseSectionType(string fileExtension)
        {
            // The plain extensions here must stay in step with MediaClassifier.GetSectionType and
            // GetSectionExtensions, or a file accepted by one could be classed as Unknown by
            // another.
            if (String.Equals(fileExtension, ".mp3", StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, ".m4a", StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, ".aac", StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, ".ogg", StringComparison.OrdinalIgnoreCase))
            {
                return TracksSectionType.Audio;
            }

            if (String.Equals(fileExtension, ".mp4", StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, ".m4v", StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, ".wmv", StringComparison.OrdinalIgnoreCase))
            {
                return TracksSectionType.Video;
            }

            if (String.Equals(fileExtension, ".m4b", StringComparison.OrdinalIgnoreCase))
            {
                return TracksSectionType.Audiobook;
            }

            if (String.Equals(fileExtension, ".m4r", StringComparison.OrdinalIgnoreCase))
            {
                return TracksSectionType.Ringtone;
            }

            if (String.Equals(fileExtension, ".pdf", StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, ".epub", StringComparison.OrdinalIgnoreCase))
            {
                return TracksSectionType.Book;
            }

            return TracksSectionType.Unknown;
        }

        internal static String GetSectionTypeName(String extension)
        {
            // The argument is compared against whole extensions such as ".mp3", so a full file
            // path always falls through to null.
            if (String.Equals(extension, ".mp3", StringComparison.OrdinalIgnoreCase))
                return StringTable.Get(26882);

            // ".m4a", ".aac" and ".m4b" all return the same table entry.
            if (String.Equals(extension, ".m4a", StringComparison.OrdinalIgnoreCase) ||
                 String.Equals(extension, ".aac", StringComparison.OrdinalIgnoreCase))
                return StringTable.Get(26913);

            if (String.Equals(extension, ".ogg", StringComparison.OrdinalIgnoreCase))
                return StringTable.Get(26942);

            if (String.Equals(extension, ".mp4", StringComparison.OrdinalIgnoreCase) ||
                 String.Equals(extension, ".m4v", StringComparison.OrdinalIgnoreCase))
                return StringTable.Get(26971);

            if (String.Equals(extension, ".wmv", StringComparison.OrdinalIgnoreCase))
                return StringTable.Get(27006);

            if (String.Equals(extension, ".m4b", StringComparison.OrdinalIgnoreCase))
                return StringTable.Get(26913);

            if (String.Equals(extension, ".m4r", StringComparison.OrdinalIgnoreCase))
                return StringTable.Get(7265);

            if (String.Equals(extension, ".pdf", StringComparison.OrdinalIgnoreCase))
                return StringTable.Get(27047);

            if (String.Equals(extension, ".epub", StringComparison.OrdinalIgnoreCase))
                return StringTable.Get(7341);

            // An unrecognised extension returns null, not an empty string.
            return null;
        }

        internal static List<String> GetSectionExtensions(TracksSectionType type)
        {
            List<String> res = new List<String>();
            // The lists are all lowercase. Callers must lowercase the extension before calling
            // Contains, as IsExtensionSupported does.
            switch (type)
            {
                case TracksSectionType.Audio:
                case TracksSectionType.Podcast:
                    res.AddRange(new String[] { ".mp3", ".m4a", ".aac", ".ogg" });
                    break;

                case TracksSectionType.Video:
                case TracksSectionType.AudioAndVideo:
                case TracksSectionType.VideoPodcast:
                case TracksSectionType.TVShow:
                    res.AddRange(new String[] { ".mp4", ".m4v", ".wmv" });
                    break;

                case TracksSectionType.Book:
                    res.AddRange(new String[] { ".pdf", ".epub" });
                    break;

                case TracksSectionType.Audiobook:
                    res.AddRange(new String[] { ".m4b" });
                    break;

                case TracksSectionType.Ringtone:
                    res.AddRange(new String[] { ".m4r" });
                    break;

                case TracksSectionType.VoiceMemo:
                    res.AddRange(new String[] { ".m4a" });
                    break;

                case TracksSectionType.ItunesU:
                    {
                        // iTunes U accepts any audio or video extension.
                        res.AddRange(GetSectionExtensions(TracksSectionType.Audio));
                        res.AddRange(GetSectionExtensions(TracksSectionType.Video));
                        break;
                    }

                case TracksSectionType.Unknown:
                // Unknown and any unlisted value accept audio, video, audiobook and ringtone
                // files, but not books or voice memos.
                default:
                    {
                        res.AddRange(GetSectionExtensions(TracksSectionType.Audio));
                        res.AddRange(GetSectionExtensions(TracksSectionType.Video));
                        res.AddRange(GetSectionExtensions(TracksSectionType.Audiobook));
                        res.AddRange(GetSectionExtensions(TracksSectionType.Ringtone));
                        break;
                    }
            }

            return res;
        }

        internal static bool IsExtensionSupported(string filePath, TracksSectionType type)
        {
            // A path with no extension gives "", which is in no list, so the result is false.
            string ext = System.IO.Path.GetExtension(filePath).ToLower();
            List<String> sup = GetSectionExtensions(type);

            return sup.Contains(ext);
        }
    }
}
