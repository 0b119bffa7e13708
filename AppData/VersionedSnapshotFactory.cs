using System;
using System.Linq;

namespace App.Data
{
    /// <summary>
    /// Creates snapshots from the data format matching a version.
    ///  </summary>
    public sealed class VersionedSnapshotFactory
    {
        /// <summary>
        /// Opens the data at the path with the reader for the version and wraps it in a snapshot
        /// </summary>
        /// <param name="path">Location of the data</param>
        /// <param name="version">Version of the data format</param>
        /// <param name="name">Name of the snapshot</param>
        /// <returns>The snapshot, or null if the data could not be opened</returns>
        internal static VersionedSnapshot Create(string path, Version version, string name)
        {
            ICacheProvider cache;
            // A null path skips every reader and yields null.
            if (path != null)
            {
                try
                {
                    // Version compares component by component, so each reader takes a whole major
                    // version: 5.10 and 5.9.1 go to the major-5 reader. Nine and later give null.
                    if (version < new Version(5, 0))
                    {
                        cache = ReferenceDataCache.Open(path);
                    }
                    else if (version >= new Version(5, 0) && version < new Version(6, 0))
                    {
                        cache = PageCatalog.Open(path);
                    }
                    else if (version >= new Version(6, 0) && version < new Version(7, 0))
                    {
                        cache = CacheLoader.Open(path);
                    }
                    else if (version >= new Version(7, 0) && version < new Version(8, 0))
                    {
                        cache = ForumLoader.Open(path);
                    }
                    else if (version >= new Version(8, 0) && version < new Version(9, 0))
                    {
                        cache = TopicLoader.Open(path);
                    }
                    else
                    {
                        cache = null;
                    }
                }
                catch
                {
                    cache = null;
                }
            }
            else
            {
                cache = null;
            }

            VersionedSnapshot snapshot;
            if (cache != null)
            {
                // Snapshot construction is outside the try, so an exception from GetAllEntries
                // reaches the caller.
                snapshot = new VersionedSnapshot(name, cache);
            }
            else
            {
                snapshot = null;
            }
            return snapshot;
        } // end Create
    }
}
