/*
 * Groups a device section's media entries into five keyed collections of folder nodes, and keeps
 * each entry pointing at the nodes that match its fields. AddFile attaches an entry to one node
 * per collection through Attach and subscribes to the entry's change events. Each handler reruns
 * Attach for the field that changed, and RemoveFile unsubscribes and clears the entry's
 * references. Within this class, Attach is the only method that adds nodes: it reuses a node whose
 * SafeName matches, or the node found by FindFirstGeneratedName when a field is null. Detach takes
 * a node out and marks and locks its files.
 */
namespace App.Data {
    using System;

    public sealed class TracksSection : 
        DirectoryNode {
        
        // Fields
        protected AMDeviceLib.Media.TracksSectionType SectionKind;
        /// <summary>
        /// Each collection holds nodes shared by entries with equal keys. This one is filled from
        /// entry titles and feeds entry.Folder; the other four follow AddFile in the same way.
        /// </summary>
        private CaseInsensitiveKeyedCollection<DeviceServiceException> 
            _artists = new CaseInsensitiveKeyedCollection<DeviceServiceException>();
        private CaseInsensitiveKeyedCollection<NamedItem> _albums = new CaseInsensitiveKeyedCollection<NamedItem>();
        private CaseInsensitiveKeyedCollection<SecondaryStoreException> _genres = new CaseInsensitiveKeyedCollection<SecondaryStoreException>();
        private CaseInsensitiveKeyedCollection<PrimaryStoreException> _playlists = new CaseInsensitiveKeyedCollection<PrimaryStoreException>();
        private CaseInsensitiveKeyedCollection<ParsedDeviceException> _tracks = new CaseInsensitiveKeyedCollection<ParsedDeviceException>();

        // Methods
        public TracksSection(AMDeviceLib.Media.TracksSectionType sectionType) : 
            base((TracksSection.GetSectionTypeName(sectionType, 
                false)))
        {
            // The base name comes from GetSectionTypeName without fallback, so a type outside its
            // switch, such as Unknown or Playlist, passes null to the base constructor.
            this.SectionKind = sectionType;
        }

        public AMDeviceLib.Media.TracksSectionType SectionType
        {
            get { return this.SectionKind; }
        }

        /// <summary>
        /// True when the storage above the section excludes its type, so no file may be put there.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                // A section with no storage above it is never locked.
                DeviceStorage storage = this.FindStorageAncestor();
                return storage != null && storage.ExcludedSectionTypes.Contains(this.SectionKind);
            }
        }

        public CaseInsensitiveKeyedCollection<DeviceServiceException> Artists
        {
            get { return this._artists; }
        }

        public CaseInsensitiveKeyedCollection<NamedItem> Albums
        {
            get { return this._albums; }
        }

        public CaseInsensitiveKeyedCollection<SecondaryStoreException> Genres
        {
            get { return this._genres; }
        }

        public CaseInsensitiveKeyedCollection<PrimaryStoreException> Playlists
        {
            get { return this._playlists; }
        }

        public CaseInsensitiveKeyedCollection<ParsedDeviceException> Tracks
        {
            get { return this._tracks; }
        }

        /// <summary>
        /// Returns the same string that GetSectionTypeName returns for unmapped types when
        /// useFallback is true.
        /// </summary>
        protected override string GetDefaultName()
        {
            return TracksSection.GetFallbackName();
        }

        private static string GetFallbackName()
        {
            return StringTable.GetString(0x6a25);
        }

        internal override void AddFile(MediaEntry entry)
        {
            // The base class registers the file first; the attachments below then point the entry
            // at one node per collection.
            base.AddFile(entry);
            // The entry's current node is passed so that, when no node matches the new name, an
            // entry that already holds a node in this collection keeps it instead of getting a new
            // one.
            entry.Folder = this.Attach<DeviceServiceException>(_artists, ((entry.Title == null) ? null : new DeviceServiceException(entry.Title)), entry.Folder);
            entry.Playlist = this.Attach<NamedItem>(_albums, ((entry.ArtistName == null) ? null : new NamedItem(entry.ArtistName)), entry.Playlist);
            entry.Album = this.Attach<SecondaryStoreException>(_genres, ((entry.AlbumName == null) ? null : new SecondaryStoreException(entry.AlbumName)), entry.Album);
            entry.Artist = this.Attach<PrimaryStoreException>(_playlists, ((entry.GenreName == null) ? null : new PrimaryStoreException(entry.GenreName)), entry.Artist);
            // A track node is made when either the title or the subtitle is set. It also carries
            // the track number, which is why TrackNumberChanged is among the handlers below.
            entry.Track = this.Attach<ParsedDeviceException>(_tracks, (((entry.Title != null) || (entry.Subtitle != null)) ? new ParsedDeviceException(entry.Title, entry.Subtitle, entry.TrackNumber) : null), entry.Track);
            // These subscriptions keep the links current: each handler reruns Attach for the field
            // that changed.
            entry.TitleChanged += new Common.Core.Action<MediaEntry, string, string>(this.OnTitleChanged);
            entry.ArtistChanged += new Common.Core.Action<MediaEntry, string, string>(this.OnArtistChanged);
            entry.SubtitleChanged += new Common.Core.Action<MediaEntry, string, string>(this.OnSubtitleChanged);
            entry.AlbumChanged += new Common.Core.Action<MediaEntry, string, string>(this.OnAlbumChanged);
            entry.GenreChanged += new Common.Core.Action<MediaEntry, string, string>(this.OnGenreChanged);
            entry.TrackNumberChanged += new Common.Core.Action<MediaEntry, uint, uint>(this.OnTrackNumberChanged);
        }

        internal override bool RemoveFile(MediaEntry entry)
        {
            bool removed = base.RemoveFile(entry);
            // When the base class did not remove the entry, its handlers stay subscribed and its
            // links stay set.
            if (removed)
            {
                // Removing with a new delegate works because delegates compare equal by target and
                // method. Without these lines, the section would keep reattaching a removed entry
                // on every change.
                entry.TitleChanged -= new Common.Core.Action<MediaEntry, string, string>(this.OnTitleChanged);
                entry.ArtistChanged -= new Common.Core.Action<MediaEntry, string, string>(this.OnArtistChanged);
                entry.SubtitleChanged -= new Common.Core.Action<MediaEntry, string, string>(this.OnSubtitleChanged);
                entry.AlbumChanged -= new Common.Core.Action<MediaEntry, string, string>(this.OnAlbumChanged);
                entry.GenreChanged -= new Common.Core.Action<MediaEntry, string, string>(this.OnGenreChanged);
                entry.TrackNumberChanged -= new Common.Core.Action<MediaEntry, uint, uint>(this.OnTrackNumberChanged);
                // Only the entry's references are cleared; the nodes stay in their collections
                // even if no entry uses them now.
                entry.Folder = null;
                entry.Playlist = null;
                entry.Album = null;
                entry.Artist = null;
                entry.Track = null;
            }
            return removed;
        }

        /// <summary>
        /// Picks the node an entry should point at, in this order: the fallback node for a null
        /// candidate or one named like the fallback; an existing node with the candidate's key; the
        /// given current node if it is still in the collection; otherwise the candidate itself.
        /// Only a fallback made here or a new candidate gets added.
        /// </summary>
        private T Attach<T>(CaseInsensitiveKeyedCollection<T> 
            collection, T candidate, 
            T current = null) where T 
            : FolderNode, new()
        {
            T result;
            // The node from FindFirstGeneratedName stands for entries whose field is null. When
            // there is none, a fresh T is built, and it is added only if the first branch is
            // taken.
            T fallback = (T) collection.FindFirstGeneratedName();
            bool isNew = fallback == null;
            if (isNew)
            {
                fallback = Activator.CreateInstance<T>();
            }
            // For example, a candidate named "Abc" with an existing node "Abc" in the collection
            // returns that node and adds nothing, while a null candidate always returns the
            // fallback.
            if ((candidate == null) || collection.Comparer.Equals(candidate.SafeName, fallback.SafeName))
            {
                result = fallback;
            }
            else if (collection.TryGetValue(candidate.SafeName, out result))
            {
                isNew = false;
            }
            else if ((current != null) && collection.Contains(current))
            {
                // Reached only when the name matches nothing and current is still in the
                // collection. The change handlers pass null here, so a renamed field always moves
                // the entry to a matching or a new node.
                result = current;
                isNew = false;
            }
            else
            {
                // A candidate with an unseen name becomes a new node; any fallback built above in
                // this case is dropped.
                result = candidate;
                isNew = true;
            }
            if (isNew)
            {
                // New nodes get this section as their parent before they go into the collection.
                result.Parent = this;
                collection.Add(result);
            }
            return result;
        }

        /// <summary>
        /// Returns false for a null item or for one not in the collection, leaving it untouched.
        /// Otherwise every file under the node is marked deleted and locked, and the node loses its
        /// parent.
        /// </summary>
        private bool Detach<T>(CaseInsensitiveKeyedCollection<T> 
            collection, T item) 
            where T : FolderNode
        {
            bool removed = false;
            if (item == null)
            {
                return removed;
            }
            if (!(removed = collection.Remove(item)))
            {
                return removed;
            }
            int index = 0;
            while (index < item.Files.Count)
            {
                item.Files[index].MarkDeleted();
                item.Files[index].Lock();
                index++;
            }
            item.Parent = null;
            return removed;
        }

        private void OnTitleChanged(MediaEntry entry, 
            string newValue, string oldValue)
        {
            // Passing null as current means a new title never keeps the old node. The title feeds
            // both the Folder node and, together with the subtitle and number, the Track node.
            entry.Folder = 
                this.Attach<DeviceServiceException>(
                    _artists, 
                    ((newValue == null) ? null : new DeviceServiceException(newValue)), null);
            entry.Track = 
                this.Attach<ParsedDeviceException>(_tracks, (((newValue != null) || (entry.Subtitle != null)) 
                    ? new ParsedDeviceException(newValue, entry.Subtitle, entry.TrackNumber) 
                    : null), null);
        }

        private void OnSubtitleChanged(MediaEntry entry, 
            string newValue, string oldValue)
        {
            entry.Track = 
                this.Attach<ParsedDeviceException>(_tracks, ((entry.Title != null) || (newValue != null) 
                    ? new ParsedDeviceException(entry.Title, newValue, entry.TrackNumber) 
                    : null), null);
        }

        private void OnArtistChanged(MediaEntry entry, 
            string newValue, string oldValue)
        {
            entry.Playlist = 
                this.Attach<NamedItem>(_albums, ((newValue == null) ? null : new NamedItem(newValue)), null);
        }

        private void OnAlbumChanged(MediaEntry entry, 
            string newValue, string oldValue)
        {
            entry.Album = 
                this.Attach<SecondaryStoreException>(_genres, ((newValue == null) ? null : new SecondaryStoreException(newValue)), null);
        }

        private void OnGenreChanged(MediaEntry entry, 
            string newValue, string oldValue)
        {
            entry.Artist = 
                this.Attach<PrimaryStoreException>(_playlists, ((newValue == null) ? null : new PrimaryStoreException(newValue)), null);
        }

        private void OnTrackNumberChanged(MediaEntry entry, 
            uint newValue, uint oldValue)
        {
            // A track number alone cannot make a track node: with both title and subtitle null,
            // the entry gets the fallback node.
            entry.Track = 
                this.Attach<ParsedDeviceException>(_tracks, (((entry.Title != null) || 
                    (entry.Subtitle != null)) ? new ParsedDeviceException(entry.Title, entry.Subtitle, newValue) 
                    : null), null);
        }

        internal override TracksSection FindSectionAncestor()
        {
            // A section is its own section ancestor, so an upward search started here stops at
            // once.
            return this;
        }

        public static string GetSectionTypeName(AMDeviceLib.Media.TracksSectionType sectionType, 
            bool useFallback = false)
        {
            // Alias members share values with the kinds they name, so, for example, Music reaches
            // the Audio case and TunesMUSIC reaches the Podcast case.
            switch (sectionType)
            {
                case AMDeviceLib.Media.TracksSectionType.Audio:
                    return StringTable.GetString(0x6a34);

                case AMDeviceLib.Media.TracksSectionType.Video:
                    return StringTable.GetString(0x6a3f);

                case AMDeviceLib.Media.TracksSectionType.AudioAndVideo:
                    return StringTable.GetString(0x6a4c);

                case AMDeviceLib.Media.TracksSectionType.Podcast:
                    return StringTable.GetString(0x6a65);

                case AMDeviceLib.Media.TracksSectionType.VideoPodcast:
                    return StringTable.GetString(0x6a76);

                case AMDeviceLib.Media.TracksSectionType.TVShow:
                    return StringTable.GetString(0x6a93);

                case AMDeviceLib.Media.TracksSectionType.Book:
                    return StringTable.GetString(0x603a);

                case AMDeviceLib.Media.TracksSectionType.Audiobook:
                    return StringTable.GetString(0x6aa4);

                case AMDeviceLib.Media.TracksSectionType.Ringtone:
                    return StringTable.GetString(0x6ab9);

                case AMDeviceLib.Media.TracksSectionType.ItunesU:
                    return StringTable.GetString(0x6acc);

                case AMDeviceLib.Media.TracksSectionType.VoiceMemo:
                    return StringTable.GetString(0x6add);
            }
            // Unknown, Playlist, Radio, SpokenContentMedia and the values from ePlaylists to
            // ePhotos fall through to here; they yield null unless useFallback is set.
            if (!useFallback)
            {
                return null;
            }
            return TracksSection.GetFallbackName();
        }

        #region Delegated

        /// <summary>
        /// The name always gives a non-null candidate, so the result is the fallback node only when
        /// the name matches its SafeName. Otherwise an existing node with the same key, or a new
        /// one, is returned.
        /// </summary>
        public FolderNode GetOrAddArtist(string name)
        {
            return this.Attach<DeviceServiceException>(_artists, new DeviceServiceException(name), null);
        }

        public FolderNode GetOrAddAlbum(string name)
        {
            return this.Attach<NamedItem>(_albums, new NamedItem(name), null);
        }

        public FolderNode GetOrAddGenre(string name)
        {
            return this.Attach<SecondaryStoreException>(_genres, new SecondaryStoreException(name), null);
        }

        public FolderNode GetOrAddPlaylist(string name)
        {
            return this.Attach<PrimaryStoreException>(_playlists, new PrimaryStoreException(name), null);
        }

        public FolderNode GetOrAddTrack(string name)
        {
            return this.Attach<ParsedDeviceException>(_tracks, new ParsedDeviceException(name), null);
        }

        /// <summary>
        /// Each Remove method hands off to Detach, so removing a node also marks and locks every
        /// file under it.
        /// </summary>
        public bool RemoveArtist(DeviceServiceException item)
        {
            return this.Detach<DeviceServiceException>(_artists, item);
        }

        public bool RemoveAlbum(NamedItem item)
        {
            return this.Detach<NamedItem>(_albums, item);
        }

        public bool RemoveGenre(SecondaryStoreException item)
        {
            return this.Detach<SecondaryStoreException>(_genres, item);
        }

        public bool RemovePlaylist(PrimaryStoreException item)
        {
            return this.Detach<PrimaryStoreException>(_playlists, item);
        }

        public bool RemoveTrack(ParsedDeviceException item)
        {
            return this.Detach<ParsedDeviceException>(_tracks, item);
        }

        #endregion
    }
}
