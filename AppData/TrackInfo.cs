/*
 * Holds one media track's metadata and merges a previously known record with tags and audio
 * properties read through TagLib from the file. The three-argument constructor does the merging,
 * and the two shorter constructors chain into it. For most fields the earlier record wins and the
 * file only fills gaps. Sort names are derived with ResolveSortName and ToSortName, and
 * FillMissingSortNames and the Set methods reuse the same derivation later. RefreshMediaInfo
 * derives the section type, video flag and MIME type from the extension for records built without
 * a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AMDeviceLib.Media;
using TagLib;
namespace App.Data
{
	public sealed class TrackInfo
	{
		private TrackInfo baseInfo;
		private TagLib.File file;
		private string title;
		private string album;
		private string performer;
		private string genre;
		private string composer;
		private string albumArtist;
		private string titleSort;
		private string albumSort;
		private string performerSort;
		private string composerSort;
		private string albumArtistSort;
		private uint year;
		private string comment;
		private uint trackNumber;
		private uint trackCount;
		private uint discNumber;
		private uint discCount;
		private TimeSpan duration = TimeSpan.Zero;
		private DateTime importTime = DateTime.Now;
		private int audioChannels;
		private int audioBitrate;
		private int audioSampleRate;
		private ulong sampleCount;
		private string tvShowName;
		private int? tvShowSeason;
		private int? tvShowSeries;
		private long byteSize;
		private string extension;
		private TracksSectionType sectionType;
		private bool? isVideo;
		private string mimeType;
		/// <summary>
		/// Starts as a new empty list, so a file-based merge never changes the base record's list.
		/// The no-file branch replaces it with the base record's own list, and after that both
		/// records share one list.
		/// </summary>
		private List<Stream> pictureStreams = new List<Stream>();
		public TrackInfo() : this((TagLib.File)null)
		{
		}
		public TrackInfo(TagLib.File file) : this((TrackInfo)null, file)
		{
		}
		/// <summary>
		/// With a file, each field takes the base record's value when it is set and the file's
		/// value otherwise. Title is the exception. Without a file, every field is copied from the
		/// base record. With neither a file nor a base record, the fields keep their defaults.
		/// </summary>
		public TrackInfo(TrackInfo baseInfo, TagLib.File file)
		{
			this.baseInfo = baseInfo;
			this.file = file;
			if (file != null)
			{
				// This swaps in a blank record so the merge below needs no null checks. Its fields
				// are empty, so the file supplies them, except importTime, which becomes the time
				// the blank record was created. The stored baseInfo field stays null.
				if (baseInfo == null)
				{
					baseInfo = new TrackInfo();
				}
				// Each string tag is cleaned first, so empty or mostly non-alphanumeric values
				// become null and cannot win any fallback below.
				StringType stringEncoding = file.Tag.StringsEncoding;
				string titleTag = this.CleanTagString(file.Tag.Title, stringEncoding);
				string titleSortTag = this.CleanTagString(file.Tag.TitleSort, stringEncoding);
				string albumTag = this.CleanTagString(file.Tag.Album, stringEncoding);
				string albumSortTag = this.CleanTagString(file.Tag.AlbumSort, stringEncoding);
				string performerTag = this.CleanTagString(file.Tag.FirstPerformer, stringEncoding);
				string performerSortTag = this.CleanTagString(file.Tag.FirstPerformerSort, stringEncoding);
				string albumArtistTag = this.CleanTagString(file.Tag.FirstAlbumArtist, stringEncoding);
				string albumArtistSortTag = this.CleanTagString(file.Tag.FirstAlbumArtistSort, stringEncoding);
				string composerTag = this.CleanTagString(file.Tag.FirstComposer, stringEncoding);
				string composerSortTag = this.CleanTagString(file.Tag.FirstComposerSort, stringEncoding);
				string genreTag = this.CleanTagString(file.Tag.FirstGenre, stringEncoding);
				string commentTag = this.CleanTagString(file.Tag.Comment, stringEncoding);
				// Title is the exception: any tag title the cleaning keeps replaces the base title.
				this.title = ((!string.IsNullOrEmpty(titleTag)) ? titleTag : baseInfo.title);
				// Sort names take both base and tag values so that a tag sort name is only reused
				// when it belongs to the value actually kept. ResolveSortName gives the
				// precedence.
				this.titleSort = this.ResolveSortName(baseInfo.title, baseInfo.titleSort, titleTag, titleSortTag);
				// The ?? operator only skips a null base value, so an empty string in the base
				// record still beats a non-empty album tag. The same holds for performer, album
				// artist, composer, genre and comment.
				this.album = (baseInfo.album ?? albumTag);
				this.albumSort = this.ResolveSortName(baseInfo.album, baseInfo.albumSort, albumTag, albumSortTag);
				this.performer = (baseInfo.performer ?? performerTag);
				this.performerSort = this.ResolveSortName(baseInfo.performer, baseInfo.performerSort, performerTag, performerSortTag);
				this.albumArtist = (baseInfo.albumArtist ?? albumArtistTag);
				this.albumArtistSort = this.ResolveSortName(baseInfo.albumArtist, baseInfo.albumArtistSort, albumArtistTag, albumArtistSortTag);
				// This fills the performer from the album artist, or the other way round, so that
				// both are filled whenever either one is. Each value is copied together with its
				// sort name, which keeps the pair consistent.
				if (string.IsNullOrEmpty(this.performer))
				{
					this.performer = this.albumArtist;
					this.performerSort = this.albumArtistSort;
				}
				else
				{
					if (string.IsNullOrEmpty(this.albumArtist))
					{
						this.albumArtist = this.performer;
						this.albumArtistSort = this.performerSort;
					}
				}
				this.composer = (baseInfo.composer ?? composerTag);
				this.composerSort = this.ResolveSortName(baseInfo.composer, baseInfo.composerSort, composerTag, composerSortTag);
				this.genre = (baseInfo.genre ?? genreTag);
				this.comment = (baseInfo.comment ?? commentTag);
				// For numeric fields, zero means unknown, so a base value of 0 lets the tag or
				// file property through.
				this.year = ((baseInfo.year != 0u) ? baseInfo.year : file.Tag.Year);
				this.duration = ((baseInfo.duration > TimeSpan.Zero) ? baseInfo.duration : file.Properties.Duration);
				this.trackNumber = ((baseInfo.trackNumber > 0u) ? baseInfo.trackNumber : file.Tag.Track);
				this.trackCount = ((baseInfo.trackCount > 0u) ? baseInfo.trackCount : file.Tag.TrackCount);
				this.discNumber = ((baseInfo.discNumber > 0u) ? baseInfo.discNumber : file.Tag.Disc);
				this.discCount = ((baseInfo.discCount > 0u) ? baseInfo.discCount : file.Tag.DiscCount);
				// These two fields are never read from the file. They come only from the base
				// record, or from the blank record's defaults when no base was given.
				this.importTime = baseInfo.importTime;
				this.audioChannels = ((baseInfo.audioChannels > 0) ? baseInfo.audioChannels : file.Properties.AudioChannels);
				this.audioBitrate = ((baseInfo.audioBitrate > 0) ? baseInfo.audioBitrate : file.Properties.AudioBitrate);
				this.audioSampleRate = ((baseInfo.audioSampleRate > 0) ? baseInfo.audioSampleRate : file.Properties.AudioSampleRate);
				// This is derived from the duration and sample rate, so it has to run after both
				// are resolved on the lines above. For example, 180 seconds at 44100 Hz gives
				// 7,938,000 samples. The fractional part is dropped by the cast.
				this.sampleCount = ((baseInfo.sampleCount > 0uL) ? baseInfo.sampleCount : ((ulong)(this.duration.TotalSeconds * this.AudioSampleRate)));
				this.byteSize = baseInfo.byteSize;
				this.extension = (string.IsNullOrEmpty(baseInfo.extension) ? Path.GetExtension(file.Name) : baseInfo.extension);
				// A section type already known in the base record is kept. Otherwise it is
				// classified from the extension, and it stays Unknown when there is no extension.
				if (baseInfo.sectionType == TracksSectionType.Unknown)
				{
					this.sectionType = (string.IsNullOrEmpty(this.extension) ? TracksSectionType.Unknown : MediaClassifier.GetSectionType(this.extension, out bool needTranscode, out bool isAudio));
				}
				else
				{
					this.sectionType = baseInfo.sectionType;
				}
				// This uses the media types the file itself reports, unlike RefreshMediaInfo,
				// which has only the extension to go on.
				this.isVideo = ((!baseInfo.isVideo.HasValue) ? new bool?(TrackInfo.DetermineIsVideo(this.sectionType, file.Properties.MediaTypes, this.extension)) : baseInfo.isVideo);
				this.mimeType = ((!string.IsNullOrEmpty(baseInfo.mimeType)) ? baseInfo.mimeType : MediaLibraryHelper.GetSectionTypeName(this.extension));
				// Base pictures come first and embedded tag pictures are appended after them. Each
				// tag picture is converted to JPEG, and a picture is skipped when the conversion
				// returns null.
				this.pictureStreams.AddRange(baseInfo.pictureStreams);
				if (file.Tag.Pictures != null)
				{
					for (int i = 0; i < file.Tag.Pictures.Length; i++)
					{
						MemoryStream memoryStream = Common.WinInterop.Imaging.PresentationImageHelper.Convert(file.Tag.Pictures[i].Data.Data, Common.WinInterop.Imaging.KnownPresentaionImageFormats.Jpeg);
						if (memoryStream != null)
						{
							this.pictureStreams.Add(memoryStream);
						}
					}
					return;
				}
			}
			else
			{
				if (baseInfo != null)
				{
					this.title = baseInfo.title;
					this.titleSort = baseInfo.titleSort;
					this.album = baseInfo.album;
					this.albumSort = baseInfo.albumSort;
					this.performer = baseInfo.performer;
					this.performerSort = baseInfo.performerSort;
					this.albumArtist = baseInfo.albumArtist;
					this.albumArtistSort = baseInfo.albumArtistSort;
					this.composer = baseInfo.composer;
					this.composerSort = baseInfo.composerSort;
					this.genre = baseInfo.genre;
					this.comment = baseInfo.comment;
					this.year = baseInfo.year;
					this.duration = baseInfo.duration;
					this.trackNumber = baseInfo.trackNumber;
					this.trackCount = baseInfo.trackCount;
					this.discNumber = baseInfo.discNumber;
					this.discCount = baseInfo.discCount;
					this.importTime = baseInfo.importTime;
					this.audioChannels = baseInfo.audioChannels;
					this.audioBitrate = baseInfo.audioBitrate;
					this.audioSampleRate = baseInfo.audioSampleRate;
					this.sampleCount = baseInfo.sampleCount;
					this.byteSize = baseInfo.byteSize;
					this.extension = baseInfo.extension;
					this.sectionType = baseInfo.sectionType;
					this.isVideo = baseInfo.isVideo;
					this.mimeType = baseInfo.mimeType;
					this.pictureStreams = baseInfo.pictureStreams;
				}
			}
		}
		public string Title
		{
			get
			{
				return this.title;
			}
			set
			{
				this.title = value;
			}
		}
		public string Album
		{
			get
			{
				return this.album;
			}
			set
			{
				this.album = value;
			}
		}
		public string Performer
		{
			get
			{
				return this.performer;
			}
			set
			{
				this.performer = value;
			}
		}
		public string Genre
		{
			get
			{
				return this.genre;
			}
			set
			{
				this.genre = value;
			}
		}
		public string Composer
		{
			get
			{
				return this.composer;
			}
			set
			{
				this.composer = value;
			}
		}
		public string AlbumArtist
		{
			get
			{
				return this.albumArtist;
			}
			set
			{
				this.albumArtist = value;
			}
		}
		public string TitleSort
		{
			get
			{
				return this.titleSort;
			}
			set
			{
				this.titleSort = value;
			}
		}
		public string AlbumSort
		{
			get
			{
				return this.albumSort;
			}
			set
			{
				this.albumSort = value;
			}
		}
		public string PerformerSort
		{
			get
			{
				return this.performerSort;
			}
			set
			{
				this.performerSort = value;
			}
		}
		public string ComposerSort
		{
			get
			{
				return this.composerSort;
			}
			set
			{
				this.composerSort = value;
			}
		}
		public string AlbumArtistSort
		{
			get
			{
				return this.albumArtistSort;
			}
			set
			{
				this.albumArtistSort = value;
			}
		}
		public uint Year
		{
			get
			{
				return this.year;
			}
			set
			{
				this.year = value;
			}
		}
		public string Comment
		{
			get
			{
				return this.comment;
			}
			set
			{
				this.comment = value;
			}
		}
		public TimeSpan Duration
		{
			get
			{
				return this.duration;
			}
			set
			{
				this.duration = value;
			}
		}
		public uint TrackNumber
		{
			get
			{
				return this.trackNumber;
			}
			set
			{
				this.trackNumber = value;
			}
		}
		public uint TrackCount
		{
			get
			{
				return this.trackCount;
			}
			set
			{
				this.trackCount = value;
			}
		}
		public uint DiscNumber
		{
			get
			{
				return this.discNumber;
			}
			set
			{
				this.discNumber = value;
			}
		}
		public uint DiscCount
		{
			get
			{
				return this.discCount;
			}
			set
			{
				this.discCount = value;
			}
		}
		public DateTime ImportTime
		{
			get
			{
				return this.importTime;
			}
			set
			{
				this.importTime = value;
			}
		}
		public int AudioChannels
		{
			get
			{
				return this.audioChannels;
			}
			set
			{
				this.audioChannels = value;
			}
		}
		public int AudioBitrate
		{
			get
			{
				return this.audioBitrate;
			}
			set
			{
				this.audioBitrate = value;
			}
		}
		public int AudioSampleRate
		{
			get
			{
				return this.audioSampleRate;
			}
			set
			{
				this.audioSampleRate = value;
			}
		}
		public ulong SampleCount
		{
			get
			{
				return this.sampleCount;
			}
			set
			{
				this.sampleCount = value;
			}
		}
		public string TvShowName
		{
			get
			{
				return this.tvShowName;
			}
			set
			{
				this.tvShowName = value;
			}
		}
		public int? TvShowSeason
		{
			get
			{
				return this.tvShowSeason;
			}
			set
			{
				this.tvShowSeason = value;
			}
		}
		public int? TvShowSeries
		{
			get
			{
				return this.tvShowSeries;
			}
			set
			{
				this.tvShowSeries = value;
			}
		}
		public long ByteSize
		{
			get
			{
				return this.byteSize;
			}
			set
			{
				this.byteSize = value;
			}
		}
		public string Extension
		{
			get
			{
				return this.extension;
			}
			set
			{
				this.extension = value;
			}
		}
		public TracksSectionType SectionType
		{
			get
			{
				return this.sectionType;
			}
			set
			{
				this.sectionType = value;
			}
		}
		public bool? IsVideo
		{
			get
			{
				return this.isVideo;
			}
			set
			{
				this.isVideo = value;
			}
		}
		public string MimeType
		{
			get
			{
				return this.mimeType;
			}
			set
			{
				this.mimeType = value;
			}
		}
		public List<Stream> PictureStreams
		{
			get
			{
				return this.pictureStreams;
			}
			set
			{
				this.pictureStreams = value;
			}
		}
		/// <summary>
		/// Returns null for a null or empty value, or when ByteVector.GetAlphaNumericPercentage
		/// scores the value below 5.0. Otherwise it returns the value unchanged. The encoding
		/// argument is not used.
		/// </summary>
		private string CleanTagString(string value, StringType encoding)
		{
			if (string.IsNullOrEmpty(value))
			{
				return null;
			}
			if (ByteVector.GetAlphaNumericPercentage(value, false) < 5.0)
			{
				return null;
			}
			return value;
		}
		/// <summary>
		/// Audio-like sections always give false, and Video and TVShow always give true. Any other
		/// section, including Unknown, falls through to the file's reported media types. When those
		/// are None, the extension is reclassified, and only a Video result counts as video.
		/// </summary>
		private static bool DetermineIsVideo(TracksSectionType sectionType, MediaTypes mediaTypes, string extension)
		{
			switch (sectionType)
			{
			case TracksSectionType.Audio:
			case TracksSectionType.Book:
			case TracksSectionType.Audiobook:
			case TracksSectionType.Ringtone:
			case TracksSectionType.VoiceMemo:
				return false;
			case TracksSectionType.Video:
			case TracksSectionType.TVShow:
				return true;
			default:
				if (mediaTypes == MediaTypes.None)
				{
					TracksSectionType tracksSectionType = MediaClassifier.GetSectionType(extension, out bool needTranscode, out bool isAudio);
					return tracksSectionType == TracksSectionType.Video;
				}
				return (mediaTypes & MediaTypes.Video) != MediaTypes.None;
			}
		}
		/// <summary>
		/// Precedence runs in this order: the base sort name, then the tag sort name if the base
		/// value equals the tag value, then a sort name derived from the base value, then the tag
		/// sort name, then a sort name derived from the tag value. The result is null when none of
		/// these is set. For example, with no base value, tag value X and no tag sort name, the
		/// result is ToSortName(X).
		/// </summary>
		private string ResolveSortName(string baseValue, string baseSortValue, string tagValue, string tagSortValue)
		{
			if (!string.IsNullOrEmpty(baseSortValue))
			{
				return baseSortValue;
			}
			if (!string.IsNullOrEmpty(baseValue))
			{
				if (baseValue == tagValue && !string.IsNullOrEmpty(tagSortValue))
				{
					return tagSortValue;
				}
				return this.ToSortName(baseValue);
			}
			else
			{
				if (!string.IsNullOrEmpty(tagSortValue))
				{
					return tagSortValue;
				}
				if (!string.IsNullOrEmpty(tagValue))
				{
					return this.ToSortName(tagValue);
				}
				return null;
			}
		}
		/// <summary>
		/// If the value starts with one of two table prefixes, compared without case, the leading
		/// word is moved to the end using the shared format string. The first prefix takes the
		/// first three characters and the rest from index 4. The second takes the first character
		/// and the rest from index 2. Any other value is returned as is.
		/// </summary>
		private string ToSortName(string value)
		{
			if (value.StartsWith(StringTable.Get(17389), StringComparison.OrdinalIgnoreCase))
			{
				return string.Format(StringTable.Get(17398), value.Substring(4), value.Substring(0, 3));
			}
			if (value.StartsWith(StringTable.Get(17415), StringComparison.OrdinalIgnoreCase))
			{
				return string.Format(StringTable.Get(17398), value.Substring(2), value.Substring(0, 1));
			}
			return value;
		}
		/// <summary>
		/// This fills only the sort names that are empty, so sort names that were already set are
		/// kept.
		/// </summary>
		public void FillMissingSortNames()
		{
			this.FillSortName(ref this.titleSort, this.title);
			this.FillSortName(ref this.albumSort, this.album);
			this.FillSortName(ref this.performerSort, this.performer);
			this.FillSortName(ref this.albumArtistSort, this.albumArtist);
			this.FillSortName(ref this.composerSort, this.composer);
		}
		/// <summary>
		/// Leaves sortValue alone when it already has text or when value is empty. As a result, a
		/// null value never produces a sort name.
		/// </summary>
		private void FillSortName(ref string sortValue, string value)
		{
			if (string.IsNullOrEmpty(sortValue) && !string.IsNullOrEmpty(value))
			{
				sortValue = this.ToSortName(value);
			}
		}
		/// <summary>
		/// This is meant for records built or edited without a file. Because it passes
		/// MediaTypes.None, an undecided video flag for a section outside the fixed audio and video
		/// lists is settled from the extension. Fields that are already known are left unchanged.
		/// </summary>
		public void RefreshMediaInfo()
		{
			if (this.sectionType == TracksSectionType.Unknown && !string.IsNullOrEmpty(this.extension))
			{
				bool needTranscode;
				bool isAudio;
				this.sectionType = MediaClassifier.GetSectionType(this.extension, out needTranscode, out isAudio);
			}
			if (!this.isVideo.HasValue)
			{
				this.isVideo = new bool?(TrackInfo.DetermineIsVideo(this.sectionType, MediaTypes.None, this.extension));
			}
			if (string.IsNullOrEmpty(this.mimeType))
			{
				this.mimeType = MediaLibraryHelper.GetSectionTypeName(this.extension);
			}
		}
		/// <summary>
		/// Clearing the sort name before filling it forces the sort name to be re-derived from the
		/// new value instead of keeping the old one. A null or empty value leaves the sort name
		/// null. The other Set methods below follow the same rule.
		/// </summary>
		public void SetTitle(string value)
		{
			this.title = value;
			this.titleSort = null;
			this.FillSortName(ref this.titleSort, this.title);
		}
		public void SetAlbum(string value)
		{
			this.album = value;
			this.albumSort = null;
			this.FillSortName(ref this.albumSort, this.album);
		}
		public void SetPerformer(string value)
		{
			this.performer = value;
			this.performerSort = null;
			this.FillSortName(ref this.performerSort, this.performer);
		}
		public void SetAlbumArtist(string value)
		{
			this.albumArtist = value;
			this.albumArtistSort = null;
			this.FillSortName(ref this.albumArtistSort, this.albumArtist);
		}
		public void SetComposer(string value)
		{
			this.composer = value;
			this.composerSort = null;
			this.FillSortName(ref this.composerSort, this.composer);
		}
	}
}
