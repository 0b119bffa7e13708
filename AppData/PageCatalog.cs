/*
 * Loads track, list, collection and membership rows from a SQLite file in one transaction, then
 * serves each track as a cache entry. Open builds the catalog and runs UnpackDb, which fills four
 * in-memory tables that PageView later reads through its back reference. GetEntries wraps each
 * kept track in a PageView, whose constructor resolves the track's list and collections at once,
 * so later accessors only read that snapshot. Open must succeed before any entry exists, because a
 * failed load returns no catalog.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace App.Data
{
    /// <summary>
    /// Holds the loaded tables for the lifetime of the catalog; nothing here writes back to the
    /// database.
    /// </summary>
    internal sealed class PageCatalog : ICacheProvider
    {
        SqliteDatabase _DataSource;
        Dictionary<long, DetailRecord2> _Tracks = new Dictionary<long, DetailRecord2>();
        Dictionary<long, DetailedRecord> _Lists = new Dictionary<long, DetailedRecord>();
        Dictionary<long, FullRecord> _Collections = new Dictionary<long, FullRecord>();
        /// <summary>
        /// Membership rows linking tracks to collections; each PageView scans this whole list, so
        /// building entries costs tracks times rows.
        /// </summary>
        List<CounterRow> _CollectionItems = new List<CounterRow>();

        /// <summary>
        /// Returns null for a null path, a connection that does not open, or any exception while
        /// loading.
        /// </summary>
        internal static PageCatalog Open(string iTunesLibraryPath)
        {
            //
            if (iTunesLibraryPath == null) return null;
            //
            PageCatalog library = new PageCatalog(new SqliteDatabase(iTunesLibraryPath));
            if (!library.UnpackDb()) library = null;
            return library;
        }
      
        private PageCatalog(SqliteDatabase dataSource)
        {
            _DataSource = dataSource;
        }
        /// <summary>
        /// Reads the four tables on one connection inside one transaction, so they come from one
        /// consistent state. Any exception in a loader rolls back and yields false instead of
        /// propagating.
        /// </summary>
        private bool UnpackDb()
        {
            bool rc = false;
            //
            DbConnection connection = _DataSource.OpenConnection();
            if (connection != null)
            {
                DbTransaction trans = connection.BeginTransaction();
                try
                {
                    _Tracks = DetailRecord2.LoadDetails(_DataSource, connection, trans);
                    _Lists = DetailedRecord.LoadAll(_DataSource, connection, trans);
                    _Collections = FullRecord.LoadAll(_DataSource, connection, trans);
                    _CollectionItems = CounterRow.LoadCounters(_DataSource, connection, trans);
                    //
                    trans.Commit();
                    rc = true;
                }
                catch
                {
                    trans.Rollback();
                }
                finally
                {
                    // The transaction is disposed whether loading committed or failed; the
                    // connection is closed afterwards in both cases.
                    if (trans != null) trans.Dispose();
                }
                connection.Close();
            }
            return rc;
        }
        /// <summary>
        /// Builds a fresh map on every call, so each call creates new PageView objects that reflect
        /// the tables as loaded.
        /// </summary>
        Dictionary<long, ICacheEntry> ICacheProvider.GetEntries()
        {
            Dictionary<long, ICacheEntry> tracks = new Dictionary<long, ICacheEntry>();
            //
            List<DetailRecord2> trackList = new List<DetailRecord2>(_Tracks.Values);
            for (int i = 0; i < trackList.Count; i++)
            {
                // Tracks whose Revision is 257 get no entry at all.
                if (trackList[i].Revision == 257) continue;

                // Keyed by RecordId, so a later track with the same id replaces an earlier one.
                tracks[trackList[i].RecordId] = new PageView(this, trackList[i]);
            }
            //
            return tracks;
        }

        private sealed class PageView : ICacheEntry
        {
            PageCatalog _Base;
            DetailRecord2 _Track;
            DetailedRecord _List = null;
            Dictionary<long, FullRecord> _Collections;

            /// <summary>
            /// Lookups run here, not in the accessors; a missing list or collection simply leaves
            /// that part empty.
            /// </summary>
            public PageView(PageCatalog cBase, DetailRecord2 track) 
            {
                _Base = cBase;
                _Track = track;
                GetListFromTrack(track);
                LoadCollections();
            }
            private void GetListFromTrack(DetailRecord2 track)
            {
                if (track.Version != null)
                {
                    // Version is the key into the list table; a null Version or an absent key both
                    // leave _List null.
                    if (!_Base._Lists.TryGetValue(track.Version.Value, out _List))
                        _List = null;
                }
                else _List = null;
            }
            private void LoadCollections()
            {
                // Membership rows match when ItemCount equals this track's RecordId, and ItemId
                // names the collection.
                List<CounterRow> items = _Base._CollectionItems.FindAll(IsTrackItem);
                Dictionary<long, FullRecord> collections = new Dictionary<long, FullRecord>();
                for (int i = 0; i < items.Count; i++)
                {
                    FullRecord collection;
                    if (_Base._Collections.TryGetValue(items[i].ItemId, out collection))
                        collections[collection.Id] = collection;
                }
                _Collections = collections;
            }
            private bool IsTrackItem(CounterRow item)
            {
                return item.ItemCount == _Track.RecordId;
            }

            #region ICacheEntry Members
            
            public long GetId()
            {
                return _Track.RecordId;
            }
            /// <summary>
            /// Returns null unless Title is non-null and Subtitle is non-empty; Title "A" with
            /// Subtitle "B" gives "A/B".
            /// </summary>
            public string GetPath()
            {
                string relPath = null;
                if (_Track.Title != null && !string.IsNullOrEmpty(_Track.Subtitle))
                    relPath = _Track.Title + "/" + _Track.Subtitle;
                return relPath;
            }
            public string GetDisplayName()
            {
                // The record id comes before the extension: Summary "a" with id 42 gives
                // "a42.mp3". A null Summary yields "42.mp3".
                return string.Concat(_Track.Summary, _Track.RecordId, ".mp3");
            }
            /// <summary>
            /// Falls back to 0 when the track has no resolved list or the list's Number08 is null.
            /// </summary>
            public long GetParentFolderId()
            {
                long id = 0;

                if (_List != null && _List.Number08 != null)
                    id = _List.Number08.Value;

                return id;
            }

            /// <summary>
            /// The stored value counts seconds from 2001-01-01, and Weight wins over Ratio; a
            /// Weight of 90 gives 2001-01-01 00:01:30. With neither set the base date itself is
            /// returned.
            /// </summary>
            public DateTime GetModifiedDate()
            {
                DateTime dt = new DateTime(2001, 1, 1);

                if (_Track.Weight != null)
                    dt = dt.AddSeconds(_Track.Weight.Value);
                else if (_Track.Ratio != null)
                    dt = dt.AddSeconds(_Track.Ratio.Value);
                
                return dt;
            }
            /// <summary>
            /// Text order follows the collection dictionary's enumeration, and a collection with a
            /// null Label adds a null text.
            /// </summary>
            public List<string> GetNodeTexts()
            {
                List<string> tags = new List<string>();
                List<FullRecord> lists = new List<FullRecord>(_Collections.Values);

                int i = 0;
                for (; i < lists.Count; ++i)
                {
                    if (lists[i] == null)
                        continue;

                    // Collections whose MediaKind is in excludedMediaKinds produce no text. 1000
                    // and 1500 are replaced by fixed labels, and all others use their own Label.
                    if (lists[i].MediaKind != null && excludedMediaKinds.Contains(lists[i].MediaKind.Value))
                        continue;

                    string tag = lists[i].Label;

                    if (lists[i].MediaKind != null)
                    {
                        if (lists[i].MediaKind.Value == 1000)
                            tag = DataExInfo.TagsLabel;
                        else if (lists[i].MediaKind.Value == 1500)
                            tag = DataExInfo.PlaylistLabel;
                    }
                    tags.Add(tag);
                }

                return tags;
            }

            /// <summary>
            /// Shared by every PageView; Contains scans this list linearly for each collection.
            /// </summary>
            static List<long> excludedMediaKinds = new List<long>()
                                                                { 1501,
                                                                        1503,
                                                                        1552,
                                                                        1600,
                                                                        1601,
                                                                        1602,
                                                                        3571,
                                                                        3572,
                                                                        3573
                                                                    };
            #endregion

        }
    }
}
