using System.IO;
using System.Collections.Generic;
using AMDeviceLib.Media;
using App.Data;

namespace App
{
	/// <summary>
	/// This class <c>MediaFileItem</c> models a media file
	/// </summary>
	public sealed class MediaFileItem
	{
		private FileInfo fileInfo;
		private TracksSectionType trackType;
		private IEnumerable<FileInfo> referencedFiles;
		private bool needTranscode;
		private bool isAudio;

		/// <summary>
		/// creates a new MediaFileItem
		/// </summary>
		/// <param name="mainFile">the media file</param>
		/// <param name="trackType">the track type</param>
		/// <param name="referencedFiles">an optional collection of files that are needed for this file to play (for example mp4 can refer a .srt file)</param>
		public MediaFileItem(FileInfo mainFile, TracksSectionType trackType, IEnumerable<FileInfo> referencedFiles = null)
		{
			FileInfo = mainFile;
			TrackType = trackType;
			ReferencedFiles = referencedFiles;
		}

		/// <summary>
		/// the media file
		/// </summary>
		public FileInfo FileInfo
		{
			get { return fileInfo; }
			private set { fileInfo = value; }
		}

		/// <summary>
		/// the track type
		/// </summary>
		public TracksSectionType TrackType
		{
			get { return trackType; }
			private set { trackType = value; }
		}

		/// <summary>
		/// an optional collection of files that are needed for this file to play (for example mp4 can refer a .srt file)
		/// </summary>
		public IEnumerable<FileInfo> ReferencedFiles
		{
			get { return referencedFiles; }
			private set { referencedFiles = value; }
		}

		/// <summary>
		/// whether this file should be prepared for "transcoding" (relevant to video files)
		/// </summary>
		public bool NeedTranscode
		{
			get { return needTranscode; }
			set { needTranscode = value; }
		}

		/// <summary>
		/// whether this file is an audio file.
		/// </summary>
		public bool IsAudio
		{
			get { return isAudio; }
			set { isAudio = value; }
		}

		/// <summary>
		/// One queue item a file, classified by its extension.
		/// </summary>
		internal static IEnumerable<MediaFileItem> CreateMediaItems(IEnumerable<FileInfo> files)
		{
			var items = new List<MediaFileItem>();
			foreach (var file in files)
			{
				bool needTranscode;
				bool isAudio;
				var sectionType = MediaClassifier.GetSectionType(file.Extension, out needTranscode, out isAudio);
				var item = new MediaFileItem(file, sectionType, null)
				{
					NeedTranscode = needTranscode,
					IsAudio = isAudio
				};

				items.Add(item);
			}

			return items;
		}
	}
}
