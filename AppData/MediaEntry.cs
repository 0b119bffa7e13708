/*
 * Models one media file on a device storage: its tag fields, its Folder, Playlist, Album, Artist
 * and Track links, and an optional open FileStream. An entry built from an ILookupEntry is
 * attached. An entry made by Load has no source and is detached; Load files it under its parent
 * node and its storage. A detached entry can turn its fields, and the file's tags when a stream is
 * set, into a TrackInfo; ApplyRecord writes such a record back and raises Saved. Tag setters raise
 * a change event only on a real change, passing the new value first and the old value second.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
namespace App.Data
{
	public sealed class MediaEntry
	{
		/// <summary>
		/// Null means the entry is detached. IsDetached, NeedsRefresh and SourceLength all read
		/// this field, and ReadTagRecord only builds a record when it is null.
		/// </summary>
		private ILookupEntry source;

		private string name;

		/// <summary>
		/// Derived field, recomputed by UpdateFileName whenever Name or FilePath is assigned;
		/// nothing else writes it.
		/// </summary>
		private string fileName;

		private string tvShowName;

		private int? tvShowSeason;

		private int? tvShowSeries;

		private DeviceServiceException folder;

		private NamedItem playlist;

		private SecondaryStoreException album;

		private PrimaryStoreException artist;

		private ParsedDeviceException track;

		private string title;

		private string artistName;

		private string albumName;

		private string genreName;

		private string subtitle;

		private uint trackNumber;

		/// <summary>
		/// The constructors and the IsManaged setter write this; Load takes it from the parent
		/// node's HasFiles for track and folder parents only.
		/// </summary>
		private bool isManaged;

		private AMDeviceLib.Media.TracksSectionType sectionType;

		private string filePath;

		private long duration;

		private DateTime lastAccessed;

		/// <summary>
		/// The open file that ReadTagRecord parses for tags; ReadTagRecord and ReleaseStream close
		/// it and set this field back to null.
		/// </summary>
		private FileStream stream;

		/// <summary>
		/// Set by Touch, which the Duration setter calls; only a successful ApplyRecord clears it.
		/// </summary>
		private bool isModified;

		/// <summary>
		/// Set by MarkDeleted and cleared nowhere here; ReleaseStream acts only while it is set.
		/// </summary>
		private bool isDeleted;

		/// <summary>
		/// Set by RenameTo and cleared only by CancelNameOverride(true); CreatePlaceholderRecord
		/// returns a record only while it is set.
		/// </summary>
		private bool isNameOverridden;

		/// <summary>
		/// Zero means unlocked and any other value means locked. It is touched only through
		/// Interlocked, so Lock, TryUnlock and IsLocked stay atomic across threads.
		/// </summary>
		private int lockState;

		/// <summary>
		/// Backing delegates for the events below. Each is read into a local before it is invoked,
		/// and it is replaced only by compare-exchange.
		/// </summary>
		private Action<MediaEntry> closedHandler;

		private Common.Core.Action<MediaEntry, bool> savedHandler;

		private Common.Core.Action<MediaEntry, long, long> durationChangedHandler;

		private Common.Core.Action<MediaEntry, string, string> titleChangedHandler;

		private Common.Core.Action<MediaEntry, string, string> artistChangedHandler;

		private Common.Core.Action<MediaEntry, string, string> subtitleChangedHandler;

		private Common.Core.Action<MediaEntry, string, string> albumChangedHandler;

		private Common.Core.Action<MediaEntry, string, string> genreChangedHandler;

		private Common.Core.Action<MediaEntry, uint, uint> trackNumberChangedHandler;

		private Common.Core.Action<MediaEntry, AMDeviceLib.Media.TracksSectionType, AMDeviceLib.Media.TracksSectionType> sectionTypeChangedHandler;

		public string Name
		{
			get
			{
				return this.name;
			}
			// Private so that Name changes only through the constructors, RenameTo and
			// ApplyRecord. Each assignment recomputes FileName, even when the value is the same.
			private set
			{
				this.name = value;
				this.UpdateFileName();
			}
		}

		public string FileName
		{
			get
			{
				return this.fileName;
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

		/// <summary>
		/// The five link setters below work the same way. If the new node is the same object,
		/// nothing happens, so a node never gets the same file added twice. Otherwise the entry
		/// leaves the old node's list before the field changes and joins the new node's list
		/// afterwards. Assigning null only detaches the entry from the old node.
		/// </summary>
		public DeviceServiceException Folder
		{
			get
			{
				return this.folder;
			}
			internal set
			{
				if ((object)this.folder != (object)value)
				{
					if (this.folder != null)
					{
						this.folder.RemoveFile(this);
					}
					this.folder = value;
					if (value != null)
					{
						value.AddFile(this);
					}
				}
			}
		}

		public NamedItem Playlist
		{
			get
			{
				return this.playlist;
			}
			internal set
			{
				if ((object)this.playlist != (object)value)
				{
					if (this.playlist != null)
					{
						this.playlist.RemoveFile(this);
					}
					this.playlist = value;
					if (value != null)
					{
						value.AddFile(this);
					}
				}
			}
		}

		public SecondaryStoreException Album
		{
			get
			{
				return this.album;
			}
			internal set
			{
				if ((object)this.album != (object)value)
				{
					if (this.album != null)
					{
						this.album.RemoveFile(this);
					}
					this.album = value;
					if (value != null)
					{
						value.AddFile(this);
					}
				}
			}
		}

		public PrimaryStoreException Artist
		{
			get
			{
				return this.artist;
			}
			internal set
			{
				if ((object)this.artist != (object)value)
				{
					if (this.artist != null)
					{
						this.artist.RemoveFile(this);
					}
					this.artist = value;
					if (value != null)
					{
						value.AddFile(this);
					}
				}
			}
		}

		public ParsedDeviceException Track
		{
			get
			{
				return this.track;
			}
			internal set
			{
				if ((object)this.track != (object)value)
				{
					if (this.track != null)
					{
						this.track.RemoveFile(this);
					}
					this.track = value;
					if (value != null)
					{
						value.AddFile(this);
					}
				}
			}
		}

		public string Title
		{
			get
			{
				return this.title;
			}
			// String inequality compares by value, so assigning an equal string, or null over
			// null, raises no TitleChanged. The field is updated before the event, so handlers
			// that read Title see the new value.
			internal set
			{
				if (this.title != value)
				{
					string oldValue = this.title;
					this.title = value;
					this.OnTitleChanged(value, oldValue);
				}
			}
		}

		public string ArtistName
		{
			get
			{
				return this.artistName;
			}
			internal set
			{
				if (this.artistName != value)
				{
					string oldValue = this.artistName;
					this.artistName = value;
					this.OnArtistChanged(value, oldValue);
				}
			}
		}

		public string AlbumName
		{
			get
			{
				return this.albumName;
			}
			internal set
			{
				if (this.albumName != value)
				{
					string oldValue = this.albumName;
					this.albumName = value;
					this.OnAlbumChanged(value, oldValue);
				}
			}
		}

		public string GenreName
		{
			get
			{
				return this.genreName;
			}
			// Private: only the constructor, Load and ApplyRecord set the genre.
			private set
			{
				if (this.genreName != value)
				{
					string oldValue = this.genreName;
					this.genreName = value;
					this.OnGenreChanged(value, oldValue);
				}
			}
		}

		public string Subtitle
		{
			get
			{
				return this.subtitle;
			}
			internal set
			{
				if (this.subtitle != value)
				{
					string oldValue = this.subtitle;
					this.subtitle = value;
					this.OnSubtitleChanged(value, oldValue);
				}
			}
		}

		/// <summary>
		/// Sets the subtitle, title and track number as one group. All three fields are stored
		/// before any event fires, so a SubtitleChanged handler already sees the new title and
		/// track number. Events then fire in a fixed order: subtitle, title, track number. Only
		/// values that really changed fire. For example, going from ("A","T",3) to ("A","U",3)
		/// raises only TitleChanged("U","T").
		/// </summary>
		public void UpdateMetadata(string newSubtitle, string newTitle, uint newTrackNumber)
		{
			string oldSubtitle = this.subtitle;
			string oldTitle = this.title;
			uint oldTrackNumber = this.trackNumber;
			bool subtitleChanged = newSubtitle != oldSubtitle;
			bool titleChanged = newTitle != oldTitle;
			bool trackNumberChanged = newTrackNumber != oldTrackNumber;
			if (subtitleChanged)
			{
				this.subtitle = newSubtitle;
			}
			if (titleChanged)
			{
				this.title = newTitle;
			}
			if (trackNumberChanged)
			{
				this.trackNumber = newTrackNumber;
			}
			// Events go last, after every field is written, so handlers never see a half-updated
			// set.
			if (subtitleChanged)
			{
				this.OnSubtitleChanged(newSubtitle, oldSubtitle);
			}
			if (titleChanged)
			{
				this.OnTitleChanged(newTitle, oldTitle);
			}
			if (trackNumberChanged)
			{
				this.OnTrackNumberChanged(newTrackNumber, oldTrackNumber);
			}
		}

		public uint TrackNumber
		{
			get
			{
				return this.trackNumber;
			}
			internal set
			{
				if (this.trackNumber != value)
				{
					uint oldValue = this.trackNumber;
					this.trackNumber = value;
					this.OnTrackNumberChanged(value, oldValue);
				}
			}
		}

		public bool IsManaged
		{
			get
			{
				return this.isManaged;
			}
			internal set
			{
				this.isManaged = value;
			}
		}

		public AMDeviceLib.Media.TracksSectionType SectionType
		{
			get
			{
				return this.sectionType;
			}
			internal set
			{
				if (this.sectionType != value)
				{
					AMDeviceLib.Media.TracksSectionType oldValue = this.sectionType;
					this.sectionType = value;
					this.OnSectionTypeChanged(value, oldValue);
				}
			}
		}

		public string FilePath
		{
			get
			{
				return this.filePath;
			}
			internal set
			{
				this.filePath = value;
				this.UpdateFileName();
			}
		}

		public long Duration
		{
			get
			{
				return this.duration;
			}
			// Only a different value does anything. It raises DurationChanged(new, old) and then
			// calls Touch, which marks the entry modified and stamps LastAccessed. Setting the
			// same duration again leaves both untouched.
			set
			{
				if (this.duration != value)
				{
					long oldValue = this.duration;
					this.duration = value;
					this.OnDurationChanged(value, oldValue);
					this.Touch();
				}
			}
		}

		public DateTime LastAccessed
		{
			get
			{
				return this.lastAccessed;
			}
		}

		/// <summary>
		/// Builds FileName from Name plus the extension of FilePath. Each invalid file-name
		/// character of the platform in Name becomes '_'. For example, Name "AC/DC" with FilePath
		/// "x/t.mp3" gives "AC_DC.mp3", because '/' is invalid on every platform. If either value
		/// is null, FileName becomes null. A path without an extension adds nothing after the name.
		/// </summary>
		private void UpdateFileName()
		{
			if (this.name == null || this.filePath == null)
			{
				this.fileName = null;
				return;
			}
			string safeName = this.name;
			// One Replace per invalid character; each call returns a new string, so safeName
			// builds up all the replacements.
			for (int i = 0; i < MediaEntry.InvalidFileNameChars.Length; i++)
			{
				safeName = safeName.Replace(MediaEntry.InvalidFileNameChars[i], '_');
			}
			this.fileName = safeName + Path.GetExtension(this.filePath);
		}

		internal ILookupEntry Source
		{
			get
			{
				return this.source;
			}
			set
			{
				this.source = value;
			}
		}

		/// <summary>
		/// Asks the source for its length on each read; a detached entry reports null.
		/// </summary>
		public long? SourceLength
		{
			get
			{
				if (this.source != null)
				{
					return new long?(this.source.GetLength());
				}
				return null;
			}
		}

		public FileStream Stream
		{
			get
			{
				return this.stream;
			}
			set
			{
				this.stream = value;
			}
		}

		public bool IsDetached
		{
			get
			{
				return this.source == null;
			}
		}

		public bool NeedsRefresh
		{
			get
			{
				// A detached entry always counts as needing a refresh, whether or not it was
				// modified.
				return this.isModified || this.IsDetached;
			}
		}

		public bool IsDeleted
		{
			get
			{
				return this.isDeleted;
			}
		}

		public bool IsNameOverridden
		{
			get
			{
				return this.isNameOverridden;
			}
		}

		public bool IsLocked
		{
			get
			{
				// Compare-exchange of 0 with 0 never changes the value; it is used here only as an
				// atomic read of lockState.
				return Interlocked.CompareExchange(ref this.lockState, 0, 0) != 0;
			}
		}

		/// <summary>
		/// FilePath is set before Name so that the Name setter's UpdateFileName already has the
		/// path to take the extension from. Assignments go through the setters and can raise change
		/// events, but within the constructor no handler can be subscribed yet. With a source, each
		/// custom value wins over the plain one through ??. Without a source, every tag is reset
		/// and LastAccessed is set to the local time.
		/// </summary>
		internal MediaEntry(string path, ILookupEntry entrySource)
		{
			this.source = entrySource;
			this.FilePath = path;
			if (entrySource != null)
			{
				this.duration = entrySource.GetDuration();
				this.lastAccessed = entrySource.GetLastAccessed();
				this.SectionType = entrySource.GetSectionType();
				this.Name = (entrySource.GetCustomName() ?? entrySource.GetName());
				this.Title = (entrySource.GetCustomTitle() ?? entrySource.GetTitle());
				string artist = entrySource.GetCustomArtist() ?? entrySource.GetArtist();
				string subtitle = entrySource.GetCustomSubtitle() ?? entrySource.GetSubtitle();
				// With no artist at all, both ArtistName and Subtitle take the subtitle value.
				// Otherwise each keeps its own value.
				if (artist == null)
				{
					this.ArtistName = (this.Subtitle = subtitle);
				}
				else
				{
					this.ArtistName = artist;
					this.Subtitle = subtitle;
				}
				this.AlbumName = entrySource.GetAlbum();
				this.GenreName = (entrySource.GetCustomGenre() ?? entrySource.GetGenre());
				// The value returned by GetTrackNumber is cast to uint.
				this.TrackNumber = (uint)entrySource.GetTrackNumber();
				this.isManaged = entrySource.GetIsManaged();
				return;
			}
			// The fields here are already at these defaults for a new object. The assignments make
			// the detached state explicit, and they run UpdateFileName through Name, which leaves
			// FileName null.
			this.duration = 0L;
			this.lastAccessed = DateTime.Now;
			this.SectionType = AMDeviceLib.Media.TracksSectionType.Unknown;
			this.Name = null;
			this.Title = null;
			this.ArtistName = null;
			this.Subtitle = null;
			this.AlbumName = null;
			this.GenreName = null;
			this.TrackNumber = 0u;
			this.isManaged = false;
		}

		/// <summary>
		/// Used only by Load. It chains with a null source, so the entry is detached. Name is
		/// assigned after the chained constructor has set it to null, so FileName is recomputed
		/// with the real name.
		/// </summary>
		private MediaEntry(string name, string path) : this(path, (ILookupEntry)null)
		{
			this.Name = name;
		}

		/// <summary>
		/// Marks the entry as locally changed and stamps LastAccessed with the local time; only
		/// ApplyRecord(true, ...) undoes the flag.
		/// </summary>
		public void Touch()
		{
			this.isModified = true;
			this.lastAccessed = DateTime.Now;
		}

		public void MarkDeleted()
		{
			this.isDeleted = true;
		}

		/// <summary>
		/// A null name is ignored and leaves the override flag as it was. Otherwise the flag is set
		/// before Name changes, so a later CreatePlaceholderRecord will use the new name.
		/// </summary>
		public void RenameTo(string name)
		{
			if (name != null)
			{
				this.isNameOverridden = true;
				this.Name = name;
			}
		}

		/// <summary>
		/// Sets lockState to 1 unconditionally; locking an already locked entry is allowed and
		/// changes nothing.
		/// </summary>
		public void Lock()
		{
			int value = Interlocked.Exchange(ref this.lockState, 1);
		}

		/// <summary>
		/// Returns true only if the entry was locked. A second call in a row returns false, so only
		/// one caller sees a successful unlock.
		/// </summary>
		public bool TryUnlock()
		{
			return Interlocked.Exchange(ref this.lockState, 0) != 0;
		}

		/// <summary>
		/// Returns null in four cases: the folder has no storage ancestor, the storage excludes the
		/// section type, the extension is unsupported for that section type, or anything throws.
		/// The section type is Unknown when the parent isn't a DirectoryNode or has no project
		/// ancestor. Unknown is still checked against the exclusion list.
		/// </summary>
		public static MediaEntry Load(string fileName, FolderNode parentFolder)
		{
			MediaEntry entry;
			try
			{
				// A null parentFolder throws here; the catch below turns that into a null result.
				DeviceStorage storage = parentFolder.FindStorageAncestor();
				if (storage != null)
				{
					DirectoryNode directory = parentFolder as DirectoryNode;
					TracksSection section = (directory != null) ? directory.FindSectionAncestor() : null;
					AMDeviceLib.Media.TracksSectionType tracksSectionType = (section != null) ? section.SectionType : AMDeviceLib.Media.TracksSectionType.Unknown;
					List<AMDeviceLib.Media.TracksSectionType> excludedSectionTypes = storage.ExcludedSectionTypes;
					if (!excludedSectionTypes.Contains(tracksSectionType) && MediaLibraryHelper.IsExtensionSupported(fileName, tracksSectionType))
					{
						// "song.mp3" gives the entry name "song". FileName, however, takes its
						// extension from the generated temp path, not from fileName.
						string entryName = Path.GetFileNameWithoutExtension(fileName);
						string tempPath = MediaLibraryHelper.GenerateTempFileName(fileName, tracksSectionType);
						entry = new MediaEntry(entryName, tempPath);
						// The chained constructor set Unknown. This replaces it with the section
						// type found above, the same one used for the exclusion and extension
						// checks.
						entry.SectionType = tracksSectionType;
						// Set directly on the field because Parent has no setter.
						entry.parent = parentFolder;
						DeviceServiceException folderNode = parentFolder as DeviceServiceException;
						NamedItem playlistNode = parentFolder as NamedItem;
						SecondaryStoreException albumNode = parentFolder as SecondaryStoreException;
						PrimaryStoreException artistNode = parentFolder as PrimaryStoreException;
						ParsedDeviceException trackNode = parentFolder as ParsedDeviceException;
						// Only the first matching parent kind is used, in the order track, folder,
						// playlist, album, artist. Each kind puts its name in a different field:
						// folder to Title, playlist to ArtistName, album to AlbumName, artist to
						// GenreName. A parent of none of these kinds leaves the tag fields empty,
						// and the entry is still added to the storage.
						if (trackNode != null)
						{
							// The track node's Source becomes the subtitle, its Detail the title
							// and its Code the track number, all in one UpdateMetadata call.
							entry.UpdateMetadata(trackNode.Source, trackNode.Detail, trackNode.Code);
							entry.IsManaged = trackNode.HasFiles;
							entry.Track = trackNode;
						}
						else
						{
							if (folderNode != null)
							{
								entry.Title = folderNode.Name;
								entry.IsManaged = folderNode.HasFiles;
								entry.Folder = folderNode;
							}
							else
							{
								if (playlistNode != null)
								{
									entry.ArtistName = playlistNode.Name;
									entry.Playlist = playlistNode;
								}
								else
								{
									if (albumNode != null)
									{
										entry.AlbumName = albumNode.Name;
										entry.Album = albumNode;
									}
									else
									{
										if (artistNode != null)
										{
											entry.GenreName = artistNode.Name;
											entry.Artist = artistNode;
										}
									}
								}
							}
						}
						// Every field and link is set before this call, so the storage receives an
						// entry that is already filled and filed.
						storage.AddFile(entry);
					}
					else
					{
						entry = null;
					}
				}
				else
				{
					entry = null;
				}
			}
			catch
			{
				entry = null;
			}
			return entry;
		}

		private FolderNode parent;
		private TrackInfo record;

		/// <summary>
		/// The folder the entry was loaded under.
		/// </summary>
		public FolderNode Parent
		{
			get
			{
				return this.parent;
			}
		}

		internal TrackInfo Record
		{
			get
			{
				return this.record;
			}
		}

		/// <summary>
		/// Reads the entry's tag record (from its stream while it is open); a later call without a
		/// record keeps the one read before.
		/// </summary>
		public void CreateTrackContext()
		{
			this.record = this.ReadTagRecord() ?? this.record;
		}

		/// <summary>
		/// Takes the read record's values into the entry, which refiles it in its section.
		/// </summary>
		public void ProgressTrackFilled()
		{
			this.ApplyRecord(this.record != null, this.record);
		}

		/// <summary>
		/// Acts only on deleted entries. It raises Closed, then closes and disposes the stream and
		/// clears the field, and returns true even when there was no stream. A live entry keeps its
		/// stream, and the method returns false.
		/// </summary>
		internal bool ReleaseStream()
		{
			bool released;
			if (this.isDeleted)
			{
				this.OnClosed();
				if (this.stream != null)
				{
					this.stream.Close();
					// An exception from Dispose is swallowed so that the field is still cleared.
					try
					{
						FileStream openStream = this.stream;
						openStream.Dispose();
					}
					catch
					{
					}
					if (this.stream != null)
					{
						this.stream.Close();
					}
					this.stream = null;
				}
				released = true;
			}
			else
			{
				released = false;
			}
			return released;
		}

		/// <summary>
		/// Only a detached entry yields a record; an attached one gets null, which
		/// CreateTrackContext treats as keeping the previous record. The fallback record maps
		/// fields as follows: Name goes to Title, title to Album, artistName to Performer, subtitle
		/// to AlbumArtist, albumName to Genre, genreName to Composer, trackNumber to Year and
		/// duration to ByteSize. ApplyRecord reads them back the same way, so a round trip restores
		/// each field.
		/// </summary>
		internal TrackInfo ReadTagRecord()
		{
			TrackInfo result;
			if (this.IsDetached)
			{
				// Closed is raised before any reading, on every detached call, whether or not a
				// stream is set.
				this.OnClosed();
				TrackInfo record = new TrackInfo();
				record.Title = this.name;
				record.Album = this.title;
				record.Performer = this.artistName;
				record.AlbumArtist = this.subtitle;
				record.Genre = this.albumName;
				record.Composer = this.genreName;
				record.Year = this.trackNumber;
				record.SectionType = this.sectionType;
				TrackInfo extensionTarget = record;
				string extension = (this.filePath != null) ? Path.GetExtension(this.filePath) : null;
				extensionTarget.Extension = extension;
				record.ByteSize = this.duration;
				record.TvShowName = this.TvShowName;
				record.TvShowSeason = this.TvShowSeason;
				record.TvShowSeries = this.TvShowSeries;
				TrackInfo fallback = record;
				// Without a stream, the method skips tag parsing and returns the fallback after
				// filling missing sort names and refreshing its media info.
				FileStream fileStream = this.stream;
				if (fileStream != null)
				{
					FileStream openStream = fileStream;
					Stream baseStream = openStream;
					if (baseStream != null)
					{
						TagLib.File tagFile = null;
						StreamFileAbstraction abstraction = null;
						try
						{
							abstraction = new StreamFileAbstraction(fileStream.Name, baseStream);
							tagFile = TagLib.File.Create(abstraction);
							// The parsed record is built from the fallback and the TagLib file
							// together.
							result = new TrackInfo(fallback, tagFile);
							// With a linked track whose name was not generated, the entry's own
							// values win over the file's tags. A non-empty title replaces the
							// album, a non-empty subtitle replaces both the album artist and the
							// performer, and the year always becomes trackNumber.
							if (this.track != null && !this.track.IsNameGenerated)
							{
								if (!string.IsNullOrEmpty(this.title))
								{
									result.SetAlbum(this.title);
								}
								if (!string.IsNullOrEmpty(this.subtitle))
								{
									result.SetAlbumArtist(this.subtitle);
									result.SetPerformer(this.subtitle);
								}
								result.Year = this.trackNumber;
							}
						}
						catch
						{
							// If opening or parsing the tags fails, the fallback built from the
							// fields is returned instead, finished the same way as in the
							// no-stream case.
							fallback.FillMissingSortNames();
							fallback.RefreshMediaInfo();
							result = fallback;
						}
						finally
						{
							// The stream is closed on both the success and the failure path, and
							// the field is set to null. Each open stream is therefore read at most
							// once, and a second call takes the no-stream path.
							if (abstraction != null)
							{
								abstraction.CloseStream(baseStream);
							}
							if (fileStream != null)
							{
								fileStream.Close();
							}
							if (this.stream != null)
							{
								this.stream.Close();
							}
							fileStream.Close();
							this.stream.Close();
							fileStream = null;
							this.stream = null;
							baseStream.Close();
							baseStream.Dispose();
						}
						return result;
					}
				}
				fallback.FillMissingSortNames();
				fallback.RefreshMediaInfo();
				result = fallback;
				return result;
			}
			result = null;
			return result;
		}

		/// <summary>
		/// Returns a record only while a RenameTo override is pending. That record holds just the
		/// overridden name as Title, plus the sort names it fills in; every other tag is left
		/// unset. Closed is raised only in that case.
		/// </summary>
		internal TrackInfo CreatePlaceholderRecord()
		{
			TrackInfo result;
			if (this.isNameOverridden)
			{
				this.OnClosed();
				TrackInfo record = new TrackInfo();
				record.Title = this.name;
				result = record;
				result.FillMissingSortNames();
			}
			else
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Raises Saved and changes no state; compare CancelNameOverride and ApplyRecord, which
		/// change state only on success.
		/// </summary>
		internal void CompleteSave(bool succeeded)
		{
			this.OnSaved(succeeded);
		}

		/// <summary>
		/// On success, copies the record's values back into the entry through the setters, so each
		/// real change raises its own event, and then clears isModified. A successful call with a
		/// null record still clears isModified. On failure nothing changes. In every case
		/// Saved(succeeded) is raised last.
		/// </summary>
		internal void ApplyRecord(bool succeeded, TrackInfo record)
		{
			if (succeeded)
			{
				if (record != null)
				{
					this.Name = record.Title;
					// AlbumArtist goes to the subtitle, Album to the title and Year to the track
					// number. This is the reverse of the ReadTagRecord mapping.
					this.UpdateMetadata(record.AlbumArtist, record.Album, record.Year);
					this.ArtistName = record.Performer;
					this.GenreName = record.Composer;
					this.AlbumName = record.Genre;
					this.SectionType = record.SectionType;
				}
				this.isModified = false;
			}
			this.OnSaved(succeeded);
		}

		/// <summary>
		/// On success, ends the name override so CreatePlaceholderRecord returns null again; either
		/// way it raises Saved.
		/// </summary>
		internal void CancelNameOverride(bool succeeded)
		{
			if (succeeded)
			{
				this.isNameOverridden = false;
			}
			this.OnSaved(succeeded);
		}

		/// <summary>
		/// The add and remove accessors are lock-free. Each reads the current delegate, builds the
		/// combined or reduced one, and swaps it in with compare-exchange. If another thread
		/// changed the field in the meantime, the swap fails and the loop retries with the fresh
		/// value. Every event below follows this pattern.
		/// </summary>
		internal event Action<MediaEntry> Closed
		{
			add
			{
				Action<MediaEntry> current = this.closedHandler;
				while (true)
				{
					Action<MediaEntry> previous = current;
					Action<MediaEntry> updated = (Action<MediaEntry>)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange<Action<MediaEntry>>(ref this.closedHandler, updated, previous);
					if ((object)current == (object)previous)
					{
						break;
					}
				}
			}
			remove
			{
				Action<MediaEntry> current = this.closedHandler;
				while (true)
				{
					Action<MediaEntry> previous = current;
					Action<MediaEntry> updated = (Action<MediaEntry>)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange<Action<MediaEntry>>(ref this.closedHandler, updated, previous);
					if ((object)current == (object)previous)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// The handler is read into a local first, so a concurrent remove that sets the field to
		/// null cannot cause a null call between the check and the invocation.
		/// </summary>
		private void OnClosed()
		{
			Action<MediaEntry> action = this.closedHandler;
			if (action != null)
			{
				action(this);
			}
		}

		internal event Common.Core.Action<MediaEntry, bool> Saved
		{
			add
			{
				Common.Core.Action<MediaEntry, bool> current = this.savedHandler;
				while (true)
				{
					Common.Core.Action<MediaEntry, bool> previous = current;
					Common.Core.Action<MediaEntry, bool> updated = (Common.Core.Action<MediaEntry, bool>)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange<Common.Core.Action<MediaEntry, bool>>(ref this.savedHandler, updated, previous);
					if ((object)current == (object)previous)
					{
						break;
					}
				}
			}
			remove
			{
				Common.Core.Action<MediaEntry, bool> current = this.savedHandler;
				while (true)
				{
					Common.Core.Action<MediaEntry, bool> previous = current;
					Common.Core.Action<MediaEntry, bool> updated = (Common.Core.Action<MediaEntry, bool>)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange<Common.Core.Action<MediaEntry, bool>>(ref this.savedHandler, updated, previous);
					if ((object)current == (object)previous)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Raised by CompleteSave, ApplyRecord and CancelNameOverride, with the caller's success
		/// flag passed through.
		/// </summary>
		private void OnSaved(bool succeeded)
		{
			Common.Core.Action<MediaEntry, bool> action = this.savedHandler;
			if (action != null)
			{
				action(this, succeeded);
			}
		}

		internal event Common.Core.Action<MediaEntry, long, long> DurationChanged
		{
			add
			{
				Common.Core.Action<MediaEntry, long, long> current = this.durationChangedHandler;
				while (true)
				{
					Common.Core.Action<MediaEntry, long, long> previous = current;
					Common.Core.Action<MediaEntry, long, long> updated = (Common.Core.Action<MediaEntry, long, long>)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange<Common.Core.Action<MediaEntry, long, long>>(ref this.durationChangedHandler, updated, previous);
					if ((object)current == (object)previous)
					{
						break;
					}
				}
			}
			remove
			{
				Common.Core.Action<MediaEntry, long, long> current = this.durationChangedHandler;
				while (true)
				{
					Common.Core.Action<MediaEntry, long, long> previous = current;
					Common.Core.Action<MediaEntry, long, long> updated = (Common.Core.Action<MediaEntry, long, long>)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange<Common.Core.Action<MediaEntry, long, long>>(ref this.durationChangedHandler, updated, previous);
					if ((object)current == (object)previous)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Raised only by the Duration setter, before it calls Touch, so handlers run while
		/// isModified still holds its earlier value.
		/// </summary>
		private void OnDurationChanged(long newValue, long oldValue)
		{
			Common.Core.Action<MediaEntry, long, long> action = this.durationChangedHandler;
			if (action != null)
			{
				action(this, newValue, oldValue);
			}
		}

		internal event Common.Core.Action<MediaEntry, string, string> TitleChanged
		{
			add
			{
				Common.Core.Action<MediaEntry, string, string> current = this.titleChangedHandler;
				while (true)
				{
					Common.Core.Action<MediaEntry, string, string> previous = current;
					Common.Core.Action<MediaEntry, string, string> updated = (Common.Core.Action<MediaEntry, string, string>)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange<Common.Core.Action<MediaEntry, string, string>>(ref this.titleChangedHandler, updated, previous);
					if ((object)current == (object)previous)
					{
						break;
					}
				}
			}
			remove
			{
				Common.Core.Action<MediaEntry, string, string> current = this.titleChangedHandler;
				while (true)
				{
					Common.Core.Action<MediaEntry, string, string> previous = current;
					Common.Core.Action<MediaEntry, string, string> updated = (Common.Core.Action<MediaEntry, string, string>)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange<Common.Core.Action<MediaEntry, string, string>>(ref this.titleChangedHandler, updated, previous);
					if ((object)current == (object)previous)
					{
						break;
					}
				}
			}
		}

		private void OnTitleChanged(string newValue, string oldValue)
		{
			Common.Core.Action<MediaEntry, string, string> action = this.titleChangedHandler;
			if (action != null)
			{
				action(this, newValue, oldValue);
			}
		}

		internal event Common.Core.Action<MediaEntry, string, string> ArtistChanged
		{
			add
			{
				Common.Core.Action<MediaEntry, string, string> current = this.artistChangedHandler;
				while (true)
				{
					Common.Core.Action<MediaEntry, string, string> previous = current;
					Common.Core.Action<MediaEntry, string, string> updated = (Common.Core.Action<MediaEntry, string, string>)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange<Common.Core.Action<MediaEntry, string, string>>(ref this.artistChangedHandler, updated, previous);
					if ((object)current == (object)previous)
					{
						break;
					}
				}
			}
			remove
			{
				Common.Core.Action<MediaEntry, string, string> current = this.artistChangedHandler;
				while (true)
				{
					Common.Core.Action<MediaEntry, string, string> previous = current;
					Common.Core.Action<MediaEntry, string, string> updated = (Common.Core.Action<MediaEntry, string, string>)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange<Common.Core.Action<MediaEntry, string, string>>(ref this.artistChangedHandler, updated, previous);
					if ((object)current == (object)previous)
					{
						break;
					}
				}
			}
		}

		private void OnArtistChanged(string newValue, string oldValue)
		{
			Common.Core.Action<MediaEntry, string, string> action = this.artistChangedHandler;
			if (action != null)
			{
				action(this, newValue, oldValue);
			}
		}

		internal event Common.Core.Action<MediaEntry, string, string> SubtitleChanged
		{
			add
			{
				Common.Core.Action<MediaEntry, string, string> current = this.subtitleChangedHandler;
				while (true)
				{
					Common.Core.Action<MediaEntry, string, string> previous = current;
					Common.Core.Action<MediaEntry, string, string> updated = (Common.Core.Action<MediaEntry, string, string>)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange<Common.Core.Action<MediaEntry, string, string>>(ref this.subtitleChangedHandler, updated, previous);
					if ((object)current == (object)previous)
					{
						break;
					}
				}
			}
			remove
			{
				Common.Core.Action<MediaEntry, string, string> current = this.subtitleChangedHandler;
				while (true)
				{
					Common.Core.Action<MediaEntry, string, string> previous = current;
					Common.Core.Action<MediaEntry, string, string> updated = (Common.Core.Action<MediaEntry, string, string>)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange<Common.Core.Action<MediaEntry, string, string>>(ref this.subtitleChangedHandler, updated, previous);
					if ((object)current == (object)previous)
					{
						break;
					}
				}
			}
		}

		private void OnSubtitleChanged(string newValue, string oldValue)
		{
			Common.Core.Action<MediaEntry, string, string> action = this.subtitleChangedHandler;
			if (action != null)
			{
				action(this, newValue, oldValue);
			}
		}

		internal event Common.Core.Action<MediaEntry, string, string> AlbumChanged
		{
			add
			{
				Common.Core.Action<MediaEntry, string, string> current = this.albumChangedHandler;
				while (true)
				{
					Common.Core.Action<MediaEntry, string, string> previous = current;
					Common.Core.Action<MediaEntry, string, string> updated = (Common.Core.Action<MediaEntry, string, string>)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange<Common.Core.Action<MediaEntry, string, string>>(ref this.albumChangedHandler, updated, previous);
					if ((object)current == (object)previous)
					{
						break;
					}
				}
			}
			remove
			{
				Common.Core.Action<MediaEntry, string, string> current = this.albumChangedHandler;
				while (true)
				{
					Common.Core.Action<MediaEntry, string, string> previous = current;
					Common.Core.Action<MediaEntry, string, string> updated = (Common.Core.Action<MediaEntry, string, string>)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange<Common.Core.Action<MediaEntry, string, string>>(ref this.albumChangedHandler, updated, previous);
					if ((object)current == (object)previous)
					{
						break;
					}
				}
			}
		}

		private void OnAlbumChanged(string newValue, string oldValue)
		{
			Common.Core.Action<MediaEntry, string, string> action = this.albumChangedHandler;
			if (action != null)
			{
				action(this, newValue, oldValue);
			}
		}

		internal event Common.Core.Action<MediaEntry, string, string> GenreChanged
		{
			add
			{
				Common.Core.Action<MediaEntry, string, string> current = this.genreChangedHandler;
				while (true)
				{
					Common.Core.Action<MediaEntry, string, string> previous = current;
					Common.Core.Action<MediaEntry, string, string> updated = (Common.Core.Action<MediaEntry, string, string>)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange<Common.Core.Action<MediaEntry, string, string>>(ref this.genreChangedHandler, updated, previous);
					if ((object)current == (object)previous)
					{
						break;
					}
				}
			}
			remove
			{
				Common.Core.Action<MediaEntry, string, string> current = this.genreChangedHandler;
				while (true)
				{
					Common.Core.Action<MediaEntry, string, string> previous = current;
					Common.Core.Action<MediaEntry, string, string> updated = (Common.Core.Action<MediaEntry, string, string>)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange<Common.Core.Action<MediaEntry, string, string>>(ref this.genreChangedHandler, updated, previous);
					if ((object)current == (object)previous)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Raised only through the GenreName setter; the constructor, Load and ApplyRecord are its
		/// only callers.
		/// </summary>
		private void OnGenreChanged(string newValue, string oldValue)
		{
			Common.Core.Action<MediaEntry, string, string> action = this.genreChangedHandler;
			if (action != null)
			{
				action(this, newValue, oldValue);
			}
		}

		internal event Common.Core.Action<MediaEntry, uint, uint> TrackNumberChanged
		{
			add
			{
				Common.Core.Action<MediaEntry, uint, uint> current = this.trackNumberChangedHandler;
				while (true)
				{
					Common.Core.Action<MediaEntry, uint, uint> previous = current;
					Common.Core.Action<MediaEntry, uint, uint> updated = (Common.Core.Action<MediaEntry, uint, uint>)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange<Common.Core.Action<MediaEntry, uint, uint>>(ref this.trackNumberChangedHandler, updated, previous);
					if ((object)current == (object)previous)
					{
						break;
					}
				}
			}
			remove
			{
				Common.Core.Action<MediaEntry, uint, uint> current = this.trackNumberChangedHandler;
				while (true)
				{
					Common.Core.Action<MediaEntry, uint, uint> previous = current;
					Common.Core.Action<MediaEntry, uint, uint> updated = (Common.Core.Action<MediaEntry, uint, uint>)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange<Common.Core.Action<MediaEntry, uint, uint>>(ref this.trackNumberChangedHandler, updated, previous);
					if ((object)current == (object)previous)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Raised by the TrackNumber setter and by UpdateMetadata, the latter always after any
		/// subtitle and title events from the same call.
		/// </summary>
		private void OnTrackNumberChanged(uint newValue, uint oldValue)
		{
			Common.Core.Action<MediaEntry, uint, uint> action = this.trackNumberChangedHandler;
			if (action != null)
			{
				action(this, newValue, oldValue);
			}
		}

		internal event Common.Core.Action<MediaEntry, AMDeviceLib.Media.TracksSectionType, AMDeviceLib.Media.TracksSectionType> SectionTypeChanged
		{
			add
			{
				Common.Core.Action<MediaEntry, AMDeviceLib.Media.TracksSectionType, AMDeviceLib.Media.TracksSectionType> current = this.sectionTypeChangedHandler;
				while (true)
				{
					Common.Core.Action<MediaEntry, AMDeviceLib.Media.TracksSectionType, AMDeviceLib.Media.TracksSectionType> previous = current;
					Common.Core.Action<MediaEntry, AMDeviceLib.Media.TracksSectionType, AMDeviceLib.Media.TracksSectionType> updated = (Common.Core.Action<MediaEntry, AMDeviceLib.Media.TracksSectionType, AMDeviceLib.Media.TracksSectionType>)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange<Common.Core.Action<MediaEntry, AMDeviceLib.Media.TracksSectionType, AMDeviceLib.Media.TracksSectionType>>(ref this.sectionTypeChangedHandler, updated, previous);
					if ((object)current == (object)previous)
					{
						break;
					}
				}
			}
			remove
			{
				Common.Core.Action<MediaEntry, AMDeviceLib.Media.TracksSectionType, AMDeviceLib.Media.TracksSectionType> current = this.sectionTypeChangedHandler;
				while (true)
				{
					Common.Core.Action<MediaEntry, AMDeviceLib.Media.TracksSectionType, AMDeviceLib.Media.TracksSectionType> previous = current;
					Common.Core.Action<MediaEntry, AMDeviceLib.Media.TracksSectionType, AMDeviceLib.Media.TracksSectionType> updated = (Common.Core.Action<MediaEntry, AMDeviceLib.Media.TracksSectionType, AMDeviceLib.Media.TracksSectionType>)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange<Common.Core.Action<MediaEntry, AMDeviceLib.Media.TracksSectionType, AMDeviceLib.Media.TracksSectionType>>(ref this.sectionTypeChangedHandler, updated, previous);
					if ((object)current == (object)previous)
					{
						break;
					}
				}
			}
		}

		private void OnSectionTypeChanged(AMDeviceLib.Media.TracksSectionType newValue, AMDeviceLib.Media.TracksSectionType oldValue)
		{
			Common.Core.Action<MediaEntry, AMDeviceLib.Media.TracksSectionType, AMDeviceLib.Media.TracksSectionType> action = this.sectionTypeChangedHandler;
			if (action != null)
			{
				action(this, newValue, oldValue);
			}
		}

		/// <summary>
		/// The platform's invalid file-name characters, read once when the class is initialised and
		/// used by UpdateFileName on every rename or path change.
		/// </summary>
		private static char[] InvalidFileNameChars = Path.GetInvalidFileNameChars();
	}
}
