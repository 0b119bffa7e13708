/*
 * Keeps a named collection of resource items together with a running total of their lengths and
 * the newest item timestamp. Add and Remove keep those aggregates in step and attach or detach
 * this cache's handlers on each item. Items then call back into the cache to fetch page data, to
 * run eviction rules, and to report when they start or finish. Those callbacks are passed on
 * through the ItemEvicted and ItemStateChanged events. The entries list itself is the lock for
 * membership changes and searches.
 */
using System;
using TagLib;
using System.Linq;
using System.Collections.Generic;


namespace App.Data
{
    public sealed class BlobCache
    {
        private string _name;
        private long _totalSize;
        private Common.Core.Func<byte[], string, uint, uint> _pageLoader;
        private readonly object _syncRoot = new object();
        private ResourceItemList _entries = new ResourceItemList();
        /// <summary>
        /// Starts at 1904-01-01. Once the last entry holding the newest timestamp is removed and
        /// none remain, Remove sets this to default(DateTime) instead.
        /// </summary>
        private DateTime _latestTime = new DateTime(1904, 01, 01);


        internal BlobCache(string name)
        {
            this._name = name;
        }


        public string Name
        {
            get { return _name; }
        }


        public ResourceItemList Entries
        {
            get { return _entries; }
        }


        public long TotalSize
        {
            get { return _totalSize; }
        }


        public DateTime LatestTime
        {
            get { return _latestTime; }
        }


        /// <summary>
        /// Adds the item's current length to the total and moves the latest time forward when the
        /// item is newer. Duplicates are not checked, so adding the same item twice counts its
        /// length twice.
        /// </summary>
        public void Add(ResourceItem item)
        {
            lock (_entries)
            {
                _entries.Add(item);
                _totalSize += item.Length;

                item.LengthChanged += OnItemLengthChanged;
                item.ChecksumProvider = LoadPage;
                item.Starting += OnItemStarting;
                item.Finished += OnItemFinished;
                item.Processor += ProcessItems;

                if (_latestTime < item.Timestamp)
                    _latestTime = item.Timestamp;
            }
        }


        private bool Remove(ResourceItem item)
        {
            lock (_entries)
            {
                var removed = _entries.Remove(item);
                if (removed)
                {
                    _totalSize -= item.Length;

                    item.LengthChanged -= OnItemLengthChanged;
                    item.ChecksumProvider = null;
                    item.Starting -= OnItemStarting;
                    item.Finished -= OnItemFinished;
                    item.Processor -= ProcessItems;

                    // A rescan is needed only when the removed item held the newest time. For
                    // example, with times 3, 5 and 5, removing one 5 still leaves 5 as the latest.
                    if (_latestTime == item.Timestamp)
                    {
                        DateTime latest = default(DateTime);
                        for (int i = 0; i < _entries.Count; i++)
                        {
                            if (latest < _entries[i].Timestamp)
                                latest = _entries[i].Timestamp;
                        }
                        _latestTime = latest;
                    }
                }
                return removed;
            }
        }


        /// <summary>
        /// Applies only the difference to the total, so a change from 100 to 150 adds 50.
        /// </summary>
        private void OnItemLengthChanged(ResourceItem item, long newLength, long oldLength)
        {
            _totalSize += newLength - oldLength;
        }


        /// <summary>
        /// Returns null whenever no PageLoader is set. Items use this as their checksum provider.
        /// </summary>
        private byte[] LoadPage(string path, uint offset, uint length)
        {
            if (_pageLoader != null)
                return _pageLoader(path, offset, length);
            return null;
        }


        public Common.Core.Func<byte[], string, uint, uint> PageLoader
        {
            get { return _pageLoader; }
            set { _pageLoader = value; }
        }


        /// <summary>
        /// Copies the metadata under the entries lock, skipping packed items and null metadata. The
        /// eviction rules then run on that copy under a separate lock, so the entries lock is not
        /// held while they run.
        /// </summary>
        private bool ProcessItems(ResourceItem sender, AfcClient client)
        {
            List<object> metadata = new List<object>();
            lock (_entries)
            {
                for (int i = 0; i < _entries.Count; i++)
                {
                    if (_entries[i].IsPacked) continue;
                    object data = _entries[i].Metadata;
                    if (data == null) continue;
                    metadata.Add(data);
                }
            }

            lock (_syncRoot)
            {
                return EvictionRules.Process(metadata.ToArray(), client);
            }
        }


        /// <summary>
        /// Removal depends on the item's own IsCancelled flag, not on the cancelled argument. The
        /// state-change event is raised even when the item is null.
        /// </summary>
        private void OnItemFinished(ResourceItem item, bool cancelled)
        {
            if (item != null)
            {
                if (item.IsCancelled)
                {
                    Remove(item);
                }
            }

            RaiseItemStateChanged(item, cancelled);
        }


        private void OnItemStarting(ResourceItem item)
        {
            RaiseItemEvicted(item);
        }


        public event Common.Core.Action<BlobCache, ResourceItem> ItemEvicted;


        private void RaiseItemEvicted(ResourceItem item)
        {
            // Copying the handler to a local first means an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            Common.Core.Action<BlobCache, ResourceItem> handler = ItemEvicted;
            if (handler != null) handler(this, item);
        }


        public event Common.Core.Action<BlobCache, ResourceItem, bool> ItemStateChanged;


        private void RaiseItemStateChanged(ResourceItem item, bool cancelled)
        {
            Common.Core.Action<BlobCache, ResourceItem, bool> handler = ItemStateChanged;
            if (handler != null) handler(this, item, cancelled);
        }


        public ResourceItem FindItem(Predicate<ResourceItem> match)
        {
            lock (_entries)
            {
                return _entries.Find(match);
            }
        }


        /// <summary>
        /// FindAll returns a new list, so callers can change it without changing the cache.
        /// </summary>
        public List<ResourceItem> FindItems(Predicate<ResourceItem> match)
        {
            lock (_entries)
            {
                return _entries.FindAll(match);
            }
        }
    }
}
