using AMDeviceLib.Media;
using Common;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace App.Data
{
	internal sealed class LibraryDatabase : ILibrary
	{
		private SqliteDatabase database;

		private DocumentRecord2 root = null;

		private Dictionary<long, MediaItem> mediaItems = new Dictionary<long, MediaItem>();

		private Dictionary<long, TrackInfo> tracks = new Dictionary<long, TrackInfo>();

		private Dictionary<long, NameRecord> names = new Dictionary<long, NameRecord>();

		private Dictionary<long, LayoutRecord> layouts = new Dictionary<long, LayoutRecord>();

		private Dictionary<long, CatalogTag> tags = new Dictionary<long, CatalogTag>();

		private Dictionary<long, FileEntry> files = new Dictionary<long, FileEntry>();

		private Dictionary<long, ItemRecord2> items = new Dictionary<long, ItemRecord2>();

		private Dictionary<long, Attachment> attachments = new Dictionary<long, Attachment>();

		private Dictionary<long, CatalogItem> catalogItems = new Dictionary<long, CatalogItem>();

		private List<ConfigRecord> configs = new List<ConfigRecord>();

		private Dictionary<long, PlaylistTrackRecord> playlistTracks = new Dictionary<long, PlaylistTrackRecord>();

		private LibraryDatabase(SqliteDatabase database)
		{
			this.database = database;
		}

		internal static LibraryDatabase Open(string path)
		{
			// A null path returns null without touching the database.
			if (path != null)
			{
				LibraryDatabase libraryDatabase = new LibraryDatabase(new SqliteDatabase(path));
				if (!libraryDatabase.Read())
				{
					libraryDatabase = null;
				}
				return libraryDatabase;
			}
			return null;
		}

		/// <summary>
		/// Every table is loaded inside one transaction. Any exception rolls it back and makes this
		/// return false, so Open discards the half-filled instance instead of handing it out.
		/// </summary>
		private bool Read()
		{
			bool result = false;
			DbConnection dbConnection = this.database.OpenConnection();
			if (dbConnection != null)
			{
				DbTransaction dbTransaction = dbConnection.BeginTransaction();
				try
				{
					Dictionary<long, DocumentRecord2> dictionary = DocumentRecord2.LoadDocuments(this.database, dbConnection, dbTransaction);
					// The last document enumerated becomes the root. If there are none, root stays
					// null and RootId and RootParentId both return -1.
					foreach (KeyValuePair<long, DocumentRecord2> keyValuePair in dictionary)
					{
						this.root = keyValuePair.Value;
					}
					this.mediaItems = MediaItem.LoadAll(this.database, dbConnection, dbTransaction);
					this.tracks = TrackInfo.LoadAll(this.database, dbConnection, dbTransaction);
					this.names = NameRecord.Load(this.database, dbConnection, dbTransaction);
					this.layouts = LayoutRecord.LoadLayouts(this.database, dbConnection, dbTransaction);
					this.tags = CatalogTag.LoadDictionary(this.database, dbConnection, dbTransaction);
					this.files = FileEntry.LoadAll(this.database, dbConnection, dbTransaction);
					this.items = ItemRecord2.Load(this.database, dbConnection, dbTransaction);
					this.attachments = Attachment.LoadAll(this.database, dbConnection, dbTransaction);
					this.catalogItems = CatalogItem.LoadDictionary(this.database, dbConnection, dbTransaction);
					this.configs = ConfigRecord.Load(this.database, dbConnection, dbTransaction);
					this.playlistTracks = PlaylistTrackRecord.LoadAll(this.database, dbConnection, dbTransaction);
					dbTransaction.Commit();
					result = true;
				}
				catch
				{
					dbTransaction.Rollback();
				}
				finally
				{
					if (dbTransaction != null)
					{
						dbTransaction.Dispose();
					}
				}
				dbConnection.Close();
			}
			return result;
		}

		Dictionary<long, ILookupEntry> ILibrary.GetTrackItems()
		{
			Dictionary<long, ILookupEntry> dictionary = new Dictionary<long, ILookupEntry>();
			List<MediaItem> list = new List<MediaItem>(this.mediaItems.Values);
			for (int i = 0; i < list.Count; i++)
			{
				// Entries are keyed by PersistentId, so a later item with the same id replaces the
				// earlier one.
				dictionary[list[i].PersistentId] = new LibraryDatabase.TrackEntry(this, list[i]);
			}
			return dictionary;
		}

		ILookupEntry ILibrary.CreateTrackItem(long trackId)
		{
			MediaItem mediaItem;
			if (this.mediaItems.TryGetValue(trackId, out mediaItem))
			{
				return new LibraryDatabase.TrackEntry(this, mediaItem);
			}
			return null;
		}

		bool ILibrary.IsTrackMarked(long trackId)
		{
			List<PlaylistTrackRecord> list = new List<PlaylistTrackRecord>(this.playlistTracks.Values);
			// This scans every playlist entry on each call. A track counts as marked when some entry
			// has TrackId equal to the id and a nonzero SortOrder.
			return list.FindIndex((PlaylistTrackRecord playlistTrack) => playlistTrack.TrackId == trackId && playlistTrack.SortOrder != 0L) >= 0;
		}

		long ILibrary.RootId
		{
			get
			{
				if (this.root != null)
				{
					return this.root.Id;
				}
				return -1L;
			}
		}

		long ILibrary.RootParentId
		{
			get
			{
				if (this.root != null)
				{
					long? parentId = this.root.ParentId;
					// A missing root and a root without a parent both yield -1, so callers cannot
					// tell the two cases apart.
					if (!parentId.HasValue)
					{
						return -1L;
					}
					return this.root.ParentId.Value;
				}
				return -1L;
			}
		}

		long ILibrary.LatestVersion
		{
			get
			{
				long result = -1L;
				for (int i = 0; i < this.configs.Count; i++)
				{
					string name = this.configs[i].Name;
					long num;
					// Only config names that parse as a long are considered, and the largest one
					// wins. For example, "3", "10" and "x" give 10. With no numeric name the
					// result is -1, and values below -1 can never be returned.
					if (long.TryParse(name, out num) && num > result)
					{
						result = num;
					}
				}
				return result;
			}
		}

		TrackDatabase ILibrary.GetLibrary()
		{
			return null;
		}

		private sealed class TrackEntry : ILookupEntry
		{
			private LibraryDatabase owner;
			private MediaItem media;
			private TrackInfo track;
			private NameRecord name;
			private LayoutRecord layout;
			private CatalogTag tag;
			private FileEntry file;
			private ItemRecord2 item;
			private Attachment attachment;
			public TrackEntry(LibraryDatabase owner, MediaItem media)
			{
				this.owner = owner;
				this.media = media;
				this.ResolveTrack();
				this.ResolveName();
				// ResolveTag must run after this, because the tag is looked up through
				// layout.Width.
				this.ResolveLayout();
				this.ResolveTag();
				this.ResolveFile();
				this.ResolveItem();
				this.ResolveAttachment();
			}

			private void ResolveTrack()
			{
				// Each link is resolved once, at construction. A missing record leaves its field
				// null, and the getters then return null or 0 instead of throwing.
				if (!this.owner.tracks.TryGetValue(this.media.PersistentId, out this.track))
				{
					this.track = null;
				}
			}

			private void ResolveName()
			{
				long? nameId = this.media.ExpiryDate;
				// The name is looked up through ExpiryDate. A null ExpiryDate means no name, and
				// GetSearchKey then returns null.
				if (nameId == null || !this.owner.names.TryGetValue(this.media.ExpiryDate.Value, out this.name))
				{
					this.name = null;
				}
			}

			private void ResolveLayout()
			{
				if (!this.owner.layouts.TryGetValue(this.media.Year, out this.layout))
				{
					this.layout = null;
				}
			}

			private void ResolveTag()
			{
				if (this.layout == null || !this.owner.tags.TryGetValue(this.layout.Width, out this.tag))
				{
					this.tag = null;
				}
			}

			private void ResolveFile()
			{
				if (!this.owner.files.TryGetValue(this.media.GenreId, out this.file))
				{
					this.file = null;
				}
			}

			private void ResolveItem()
			{
				// Item and attachment are both keyed by media.Volume, so one id selects the
				// podcast title and the video titles.
				if (!this.owner.items.TryGetValue(this.media.Volume, out this.item))
				{
					this.item = null;
				}
			}

			private void ResolveAttachment()
			{
				if (!this.owner.attachments.TryGetValue(this.media.Volume, out this.attachment))
				{
					this.attachment = null;
				}
			}

			public long GetId()
			{
				return this.media.PersistentId;
			}

			public string GetSearchKey()
			{
				// A key is built only when both the name and the location are non-empty. The two
				// are joined by the separator held in StringTable entry 6743.
				if (this.name != null && !string.IsNullOrEmpty(this.name.Name))
				{
					if (this.track != null && !string.IsNullOrEmpty(this.track.Location))
					{
						return this.name.Name + StringTable.Get(6743) + this.track.Location;
					}
					return null;
				}
				return null;
			}

			public string GetTitle()
			{
				if (this.track != null)
				{
					return this.track.Title;
				}
				return null;
			}

			public string GetSortTitle()
			{
				if (this.track != null)
				{
					return this.track.SortTitle;
				}
				return null;
			}

			public string GetAlbumTitle()
			{
				if (this.layout != null)
				{
					return this.layout.Caption;
				}
				return null;
			}

			public string GetAlbumSortTitle()
			{
				if (this.layout != null)
				{
					return this.layout.Slug;
				}
				return null;
			}

			public string GetShowTitle()
			{
				if (this.file != null)
				{
					return this.file.Title;
				}
				return null;
			}

			public string GetShowSortTitle()
			{
				if (this.file != null)
				{
					return this.file.Path;
				}
				return null;
			}

			public string GetGenre()
			{
				// A track with a nonzero GroupId reports no genre, even when a tag was resolved.
				if (this.track != null && this.track.GroupId != 0L)
				{
					return null;
				}
				if (this.tag != null)
				{
					return this.tag.Description;
				}
				return null;
			}

			public string GetGenreSortTitle()
			{
				if (this.track != null && this.track.GroupId != 0L)
				{
					return null;
				}
				if (this.tag != null)
				{
					return this.tag.Code;
				}
				return null;
			}

			public string GetPodcastTitle()
			{
				if (this.item != null)
				{
					return this.item.Title;
				}
				return null;
			}

			public string GetVideoTitle()
			{
				if (this.attachment != null)
				{
					return this.attachment.Title;
				}
				return null;
			}

			public string GetVideoSortTitle()
			{
				if (this.attachment != null)
				{
					return this.attachment.Path;
				}
				return null;
			}

			public int GetTrackNumber()
			{
				if (this.track != null)
				{
					long? trackNumber = this.track.TrackNumber;
					if (trackNumber.HasValue)
					{
						// A missing track or a missing track number both give 0.
						return (int)this.track.TrackNumber.Value;
					}
					return 0;
				}
				return 0;
			}

			public bool IsPartOfGroup()
			{
				return this.track != null && this.track.GroupId != 0L;
			}

			public TracksSectionType GetSectionType()
			{
				TracksSectionType result;
				switch (this.media.Kind)
				{
				case MediaItem.ItemType.Audiobook:
					result = TracksSectionType.Audiobook;
					break;
				// All four iTunes U kinds collapse into one section. Kinds not listed here map to
				// Unknown.
				case MediaItem.ItemType.ItunesU:
				case MediaItem.ItemType.ItunesU2:
				case MediaItem.ItemType.ItunesUVideo:
				case MediaItem.ItemType.ItunesUVideo2:
					result = TracksSectionType.ItunesU;
					break;
				case MediaItem.ItemType.MusicVideo:
					result = TracksSectionType.AudioAndVideo;
					break;
				case MediaItem.ItemType.Video:
					result = TracksSectionType.Video;
					break;
				case MediaItem.ItemType.Podcast:
					result = TracksSectionType.Podcast;
					break;
				case MediaItem.ItemType.VideoPodcast:
					result = TracksSectionType.VideoPodcast;
					break;
				case MediaItem.ItemType.Audio:
					result = TracksSectionType.Audio;
					break;
				case MediaItem.ItemType.TVShow:
					result = TracksSectionType.TVShow;
					break;
				default:
					result = TracksSectionType.Unknown;
					break;
				}
				return result;
			}

			public long GetFileSize()
			{
				if (this.track != null)
				{
					return this.track.FileSize;
				}
				return 0L;
			}

			public DateTime GetDateAdded()
			{
				if (this.track != null)
				{
					DateTime dateTime = new DateTime(2001, 1, 1);
					// DateAdded counts seconds from the same base that is returned when there is
					// no track. For example, 86400 gives one day after the base.
					return dateTime.AddSeconds((double)this.track.DateAdded);
				}
				return new DateTime(2001, 1, 1);
			}
		}
	}
}
