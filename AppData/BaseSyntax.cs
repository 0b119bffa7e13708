/*
 * Models a node in a folder tree that holds media entries and keeps two running aggregates over
 * them: the sum of their Duration values and the latest LastAccessed time. AddFile and RemoveFile
 * keep both aggregates current, and each added entry's DurationChanged event is routed to
 * OnDurationChanged so later duration edits also reach the sum. The display name is kept as given
 * while a sanitized copy is stored in SafeName. Ancestor searches climb the Parent chain, and
 * DirectoryNode adds a search for the nearest TracksSection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.Core;

namespace App.Data
{
    public abstract class FolderNode
    {
        /// <summary>
        /// Passing null makes the main constructor mark the name as generated and take it from
        /// GetDefaultName.
        /// </summary>
        public FolderNode():this(null)
        {
        }

        protected List<MediaEntry> files =
            new List<MediaEntry>();

        private FolderNode parent;
        private string safeName;
        private string name;
        private bool isNameGenerated;

        private long totalSize;

        /// <summary>
        /// This fixed starting value is what a folder reports while it holds no files, and what
        /// RemoveFile falls back to when it rescans.
        /// </summary>
        private DateTime latestModified =
            new DateTime(1904, 1, 1);

        public FolderNode(string name)
        {
            if (name == null)
            {
                isNameGenerated = true;
                // GetDefaultName is virtual, so a derived override runs here before the derived
                // constructor's body has run.
                name = GetDefaultName();
            }
            // Going through the Name setter also fills SafeName, so both are set from the first
            // moment.
            Name =
                name;
        }

        private static char[] invalidNameChars =
            Path.GetInvalidFileNameChars();

        internal virtual FolderNode Parent
        {
            get
            {
                return parent;
            }

            set
            {
                parent = value;
            }
        }

        public virtual string SafeName
        {
            get
            {
                return safeName;
            }

            private set
            {
                // Each invalid file-name character is replaced with an underscore, then
                // surrounding whitespace is trimmed; for example " a/b " becomes "a_b". The value
                // must be non-null.
                var safe = value;
                for (int i = 0;
                     i <
                     invalidNameChars.Length;
                     i++)
                {
                    safe = safe
                            .Replace(invalidNameChars[i],
                            '_');
                }
                safe =
                    safe.Trim();
                safeName = safe;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }

            private set
            {
                // The assignment expression yields value itself, so name keeps the raw text while
                // SafeName holds the sanitized copy.
                name =
                    SafeName = value;
            }
        }

        public bool IsNameGenerated
        {
            get
            {
                return isNameGenerated;
            }
        }

        public IList<MediaEntry> Files
        {
            get
            {
                // The wrapper reads the live list, so callers see later AddFile and RemoveFile
                // changes but cannot change the list themselves.
                return files.AsReadOnly();
            }
        }

        public long TotalSize
        {
            get
            {
                return totalSize;
            }
        }

        public DateTime LatestModified
        {
            get
            {
                return latestModified;
            }
        }

        protected virtual string GetDefaultName()
        {
            return "";
        }

        internal virtual void AddFile(
            MediaEntry
                entry)
        {
            files.Add(
                entry);
            totalSize +=
                entry.Duration;
            // Subscribing keeps the sum right when the entry's duration changes later; adding the
            // same entry twice counts it and subscribes it twice.
            entry.DurationChanged +=
                OnDurationChanged;
            if (latestModified <
                entry.LastAccessed)
            {
                latestModified =
                    entry.LastAccessed;
            }
        }

        internal virtual bool RemoveFile(
            MediaEntry
                entry)
        {
            var removed =
                files.Remove(
                    entry);
            // When the entry is not in the list, nothing else changes and false is returned.
            if (removed)
            {
                totalSize -=
                    entry.Duration;
                entry.DurationChanged -=
                    OnDurationChanged;
                // A full rescan is needed only when the removed entry held the latest time;
                // otherwise the current maximum still stands.
                if (latestModified ==
                    entry.LastAccessed)
                {
                    DateTime latest = new DateTime(1904, 1, 1);
                    for (int i = 0;
                         i <
                         files.Count;
                         i++)
                    {
                        if (latest <
                            files[
                                i]
                                .LastAccessed)
                        {
                            latest =
                                files[
                                    i]
                                    .LastAccessed;
                        }
                    }
                    latestModified =
                        latest;
                }
            }
            return removed;
        }

        private void OnDurationChanged(
            MediaEntry
                entry,
            long newValue,
            long oldValue)
        {
            // Only the difference is applied: a duration going from 100 to 150 adds 50.
            totalSize +=
                newValue -
                oldValue;
        }

        public virtual MediaEntry FindFile(
            Predicate<MediaEntry>
                match)
        {
            return files.Find(
                match);
        }

        public virtual List<MediaEntry> FindAllFiles(
            Predicate<MediaEntry>
                match)
        {
            return files.FindAll(
                match);
        }

        internal virtual DeviceStorage FindStorageAncestor()
        {
            DeviceStorage storage;
            FolderNode node = this;
            // The check starts with this node itself and returns null once it climbs past the root
            // without finding a DeviceStorage.
            while ((storage = node as DeviceStorage) ==
                   null && node != null)
            {
                node = node.Parent;
            }
            return storage;
        }

        private static Predicate<MediaEntry> managedFilePredicate;

        public bool HasFiles
        {
            get
            {
                FolderNode folder = this;
                // The delegate is built once and cached in a static field so later reads reuse it.
                if (managedFilePredicate == null)
                {
                    managedFilePredicate = IsManagedAndPresent;
                }
                // True when at least one entry is managed and not marked deleted.
                return
                    folder.FindFile(
                        managedFilePredicate) != null;
            }
        }

        private static bool IsManagedAndPresent(
            MediaEntry entry)
        {
            if (entry.IsManaged)
            {
                return !entry.IsDeleted;
            }
            return false;
        }
    }

    public abstract class DirectoryNode : FolderNode
    {
        public DirectoryNode()
        {
        }

        public DirectoryNode(string name)
            : base(name)
        {
        }
        internal virtual TracksSection FindSectionAncestor()
        {
            TracksSection section;
            FolderNode node = this;
            // Same upward walk as FindStorageAncestor, but it stops at the first TracksSection.
            while ((section = node as TracksSection) == null && node != null)
            {
                node = node.Parent;
            }
            return section;
        }
    }
}
