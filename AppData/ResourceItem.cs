/*
 * Represents one resource file with a title, id, dirty, complete and cancelled flags and optional
 * metadata, and stores it through EvictionRules on a background thread. The constructors and
 * property setters keep the derived local name and kind in step with the title, prefix flag and
 * file name. BeginLoad starts Process on a worker thread, and the busy flag lets only one run
 * happen at a time. Process removes or stores the file, refreshes the metadata, runs the
 * registered processor callbacks in order, then raises Finished and signals the cancellation
 * object. Archive contents read their entry data back through ReadData and the ChecksumProvider
 * delegate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Common.Core.Synchronization;

namespace App.Data
{
    /// <summary>
    /// Resource item.
    /// </summary>
    public class ResourceItem
    {
        /// <summary>
        /// Set to a new GUID string when none is given, and replaced by the id returned from
        /// storing in Process.
        /// </summary>
        private string id;

        private string title;

        private bool hasPrefix;

        /// <summary>
        /// Derived from the file extension whenever FileName is set, and assigned nowhere else.
        /// </summary>
        private ResourceKind kind;

        /// <summary>
        /// Derived local name, recomputed by UpdateFullPath on each change to the title, prefix
        /// flag or file name; it stays null while either the title or the file name is null.
        /// </summary>
        private string fullPath;

        private string fileName;

        private Stream contents;

        private long length;

        private DateTime timestamp;

        /// <summary>
        /// Set by a missing id, by FromFile or by Touch, and cleared only at the end of a
        /// successful Process run.
        /// </summary>
        private bool isDirty;

        private bool isComplete;

        private bool isCancelled;

        private object metadata;

        /// <summary>
        /// Invoked by ReadData with the resolved path, offset and count; while it is null, ReadData
        /// returns null.
        /// </summary>
        private Common.Core.Func<byte[], string, uint, uint> checksumProvider;

        /// <summary>
        /// Holds 0 when idle and 1 while a Process run is pending or active; it is changed only
        /// with Interlocked.Exchange.
        /// </summary>
        private int busy;

        /// <summary>
        /// Callbacks added through the Processor event, run in registration order at the end of
        /// Process.
        /// </summary>
        private List<Common.Core.Func<bool, ResourceItem, AfcClient>> processors = new List<Common.Core.Func<bool, ResourceItem, AfcClient>> ();

        /// <summary>
        /// Creates a resource item.
        /// </summary>
        protected ResourceItem (string title, string id,
                                bool hasPrefix,
                                string fileName,
                                long length,
                                DateTime? timestamp,
                                object metadata)
        {
            // Title is set before FileName, so its UpdateFullPath call sees a null file name and
            // leaves the path null; the FileName assignment below then computes both the path and
            // the kind.
            Title = title;
            // A missing or empty id gets a fresh GUID and the item starts dirty, so the next
            // Process run will store it.
            if (String.IsNullOrEmpty (id)) {
                this.id = Guid.NewGuid ().ToString ();
                this.isDirty = true;
            } else {
                this.id = id;
            }
            HasPrefix = hasPrefix;
            FileName = fileName;
            this.length = length;
            if (timestamp.HasValue) {
                this.timestamp = timestamp.Value;
            } else {
                this.timestamp = DateTime.Now;
            }
            this.metadata = metadata;
        }

        /// <summary>
        /// Passes the dictionary on as a plain object; UpdateMetadata later reuses it in place
        /// because it is a Dictionary&lt;object, object&gt;.
        /// </summary>
        internal ResourceItem (string title, string id,
                               bool hasPrefix,
                               string fileName,
                               long length,
                               DateTime? timestamp,
                               Dictionary<object, object> metadata)
            : this (title, id, hasPrefix,
                    fileName, length, timestamp,
                    (object)metadata)
        {
        }

        /// <summary>
        /// Computed once for all instances; each of these characters is replaced with '_' in the
        /// title when FullPath is built.
        /// </summary>
        private static char[] invalidChars = Path.GetInvalidFileNameChars ();

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        public string Id
        {
            get { return id; }
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        public string Title
        {
            get { return title; }
            private set {
                title = value;
                UpdateFullPath ();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the local name has a prefix.
        /// </summary>
        public bool HasPrefix
        {
            get { return hasPrefix; }
            private set {
                hasPrefix = value;
                UpdateFullPath ();
            }
        }

        /// <summary>
        /// Gets the kind.
        /// </summary>
        public ResourceKind Kind
        {
            get { return kind; }
        }

        /// <summary>
        /// Gets the local path.
        /// </summary>
        public string FullPath
        {
            get { return fullPath; }
        }

        /// <summary>
        /// Gets the full pathname of the file.
        /// </summary>
        public string FileName
        {
            get { return fileName; }
            private set {
                fileName = value;
                UpdateFullPath ();
                // The kind is read from fullPath, whose extension is taken from fileName, so it
                // matches the file name's extension; a null file name gives Unknown.
                kind = GetFileKind (fullPath);
            }
        }

        /// <summary>
        /// Gets or sets the stream.
        /// </summary>
        public Stream Contents
        {
            get { return contents; }
            set {
                // The previous ZipArchiveStream is detached from ReadData and the new one
                // attached, so only the current contents read through this item; assigning the
                // same stream does nothing.
                if (contents != value) {
                    var archive = contents as ZipArchiveStream;
                    if (archive != null) {
                        archive.DataReader = null;
                    }
                    archive = value as ZipArchiveStream;
                    if (archive != null) {
                        archive.DataReader = ReadData;
                    }
                    contents = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the length.
        /// </summary>
        public long Length
        {
            get {
                return length;
            }
            set {
                // Only a real change raises LengthChanged, with the new value before the old one,
                // and marks the item dirty; for example, changing 0 to 100 raises (100, 0).
                if (length != value) {
                    long oldLength = length;
                    length = value;
                    OnLengthChanged (value, oldLength);
                    Touch ();
                }
            }
        }

        /// <summary>
        /// Gets the last update time.
        /// </summary>
        public DateTime Timestamp
        {
            get { return timestamp; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is changed.
        /// </summary>
        public bool IsDirty
        {
            get { return isDirty; }
        }

        /// <summary>
        /// Mark the item as changed.
        /// </summary>
        public void Touch () {
            isDirty = true;
            timestamp = DateTime.Now;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is complete.
        /// </summary>
        public bool IsComplete
        {
            get { return isComplete; }
        }

        /// <summary>
        /// Changes the title.
        /// </summary>
        public void Rename (string newTitle) {
            Title = newTitle;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is cancelled.
        /// </summary>
        public bool IsCancelled
        {
            get { return isCancelled; }
        }

        /// <summary>
        /// Mark the item as cancelled.
        /// </summary>
        public void Cancel () {
            // Takes effect at the next Process run, which then removes the stored file instead of
            // storing it.
            isCancelled = true;
        }

        internal object Metadata
        {
            get { return metadata; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is packed.
        /// </summary>
        public virtual bool IsPacked
        {
            get {
                return false;
            }
        }

        /// <summary>
        /// For title "a/b", prefix on and file name "x.fm", the '/' is replaced to give "__a_b.fm";
        /// the extension always comes from the file name, not the title.
        /// </summary>
        private void UpdateFullPath () {
            if ((this.title == null) || (fileName == null)) {
                fullPath = null;
                return;
            }
            string title = this.title;
            for (int i = 0; i < invalidChars.Length; i++) {
                title = title.Replace(invalidChars[i], '_');
            }
            fullPath = (this.hasPrefix ? "__" : "") + title + Path.GetExtension(fileName);
        }

        /// <summary>
        /// Creates an item for the specified path.
        /// </summary>
        public static ResourceItem FromFile (string path) {
            // Any exception, and any extension other than .fc or .fm, yields null.
            try {
                ResourceKind kind = GetFileKind(path);
                if (kind != ResourceKind.Unknown) {
                    var title = Path.GetFileNameWithoutExtension (path);
                    // The stored file name is the path returned by EvictionRules.ResolvePath,
                    // while the title comes from the original path without its extension.
                    var resolvedPath = EvictionRules.ResolvePath (path, kind);
                    var item = new ResourceItem (title, null, false, resolvedPath, 0, null, null);
                    item.isDirty = true;
                    if (kind == ResourceKind.Archive) {
                        // Archives start with an empty stream; setting the field directly skips
                        // the reader hookup done by the Contents setter.
                        item.contents = new MemoryStream ();
                    }
                    return item;
                }
            } catch {
            }
            return null;
        }

        /// <summary>
        /// Gets the kind of the specified file.
        /// </summary>
        public static ResourceKind GetFileKind (string path) {
            if (string.IsNullOrEmpty(path)) {
                return ResourceKind.Unknown;
            }
            string extension = Path.GetExtension(path);
            // Extension matching ignores case, so "deck.FM" counts as an Archive.
            if (string.Equals(extension, ".fc", StringComparison.OrdinalIgnoreCase)) {
                return ResourceKind.Plain;
            }
            if (string.Equals(extension, ".fm", StringComparison.OrdinalIgnoreCase)) {
                return ResourceKind.Archive;
            }
            return ResourceKind.Unknown;
        }

        private byte[] ReadData (string entryName, uint offset, uint count) {
            // For archives, the entry name is appended after the file name plus ".fc/"; plain
            // items use the file name alone and ignore the entry name.
            string path = (kind == ResourceKind.Archive) ? this.fileName + ".fc/" + entryName : this.fileName;
            if (checksumProvider != null) {
                return checksumProvider.Invoke(path, offset, count);
            }
            return null;
        }

        internal Common.Core.Func<byte[], string, uint, uint> ChecksumProvider
        {
            get { return checksumProvider; }
            set { checksumProvider = value; }
        }

        /// <summary>
        /// Subscribers go into the processors list rather than a delegate field, so Process can
        /// call them one at a time and stop at the first false result.
        /// </summary>
        internal event Common.Core.Func<bool, ResourceItem, AfcClient> Processor {
            add { processors.Add(value); }
            remove { processors.Remove(value); }
        }

        /// <summary>
        /// Starts processing the item on a background thread.
        /// </summary>
        public void BeginLoad (AfcClient processor, CancelationObject cancellation) {
            // Exchange returns the old flag, so only the caller that turns 0 into 1 starts a
            // worker; a call made while a run is active signals its cancellation finished at once,
            // without processing.
            if (Interlocked.Exchange(ref busy, 1) == 0) {
                var worker = new Thread(() =>
                        Process(processor, cancellation));
                worker.IsBackground = true;
                worker.Name = "AMDeviceLib.Upload";
                var thread = worker;
                thread.Start();
            } else {
                cancellation.SetFinished();
            }
        }

        void Process (AfcClient processor, CancelationObject cancellation) {
            OnStarting ();

            bool ok;

            // A cancelled item is removed through EvictionRules and its metadata and contents are
            // dropped; this path counts as success, so the processors still run.
            if (isCancelled) {
                EvictionRules.Remove (fileName, processor, cancellation.CreateNested ());
                metadata = null;
                if (contents != null) {
                    contents.Close ();
                    contents = null;
                }
                ok = true;
            } else {
                ok = true;
                if (isDirty) {
                    string newId;
                    if (kind == ResourceKind.Archive) {
                        Stream packed;
                        // Archives are stored from their contents stream; on success the packed
                        // stream replaces the contents and its length is copied, which raises
                        // LengthChanged and, through Touch, marks the item dirty again until the
                        // end of this run.
                        ok = EvictionRules.StoreArchive (
                                    contents,
                                    fileName,
                                    processor,
                                    cancellation.CreateNested (),
                                    out newId,
                                    out packed);
                        if (ok) {
                            Contents = packed;
                            Length = packed.Length;
                        }
                    } else {
                        // A null id returned from Store means the store failed.
                        newId = EvictionRules.Store (
                                   fileName,
                                   processor,
                                   cancellation.CreateNested ());
                        ok = newId != null;
                    }
                    // The id changes only after a successful store, so a failed run keeps the
                    // previous one.
                    if (ok) {
                        id = newId;
                    }
                }
                if (ok) {
                    UpdateMetadata ();
                }
            }
            // Processors are skipped once any step has failed, and the first one that returns
            // false stops the rest.
            for (int i = 0; i < processors.Count; i++) {
                if (!ok) {
                    break;
                }
                ok = processors[i](this, processor);
            }
            // The dirty flag is cleared and the item marked complete only when every step
            // succeeded, so a failed item stays dirty and is stored again on the next run.
            if (ok) {
                isDirty = false;
                isComplete = true;
            }

            // Finished and SetFinished run before busy is released, so a new BeginLoad cannot
            // start a run while their handlers are still executing.
            OnFinished (ok);
            cancellation.SetFinished ();

            Interlocked.Exchange (ref busy, 0);
        }

        void UpdateMetadata () {
            // An existing dictionary is updated in place; any other metadata, including null, is
            // replaced by a new dictionary whose description entry is true.
            Dictionary<object, object> existing = metadata as Dictionary<object, object>;
            Dictionary<object, object> values;
            if (existing != null) {
                values = existing;
            } else {
                values = new Dictionary<object, object> ();
                values ["description"] = true;
            }
            values ["name"] = title;
            values ["id"] = id;
            // The name, id and thumb_200 entries are overwritten on each successful run, so they
            // follow renames and new ids.
            values ["thumb_200"] = EvictionRules.GetThumbnail (fileName);
            metadata = values;
        }

        internal event System.Action<ResourceItem> Starting;

        void OnStarting () {
            // Copying the delegate to a local before the null check keeps a concurrent unsubscribe
            // from clearing it between the check and the call; Starting is raised on the worker
            // thread before any other step.
            var handler = Starting;
            if (handler != null) {
                handler (this);
            }
        }

        internal event Common.Core.Action<ResourceItem, bool> Finished;

        void OnFinished (bool succeeded) {
            var handler = Finished;
            if (handler != null) {
                handler (this, succeeded);
            }
        }

        internal event Common.Core.Action<ResourceItem, long, long> LengthChanged;

        /// <summary>
        /// Raised from the Length setter, including when Process copies the packed length, so
        /// handlers may run on the worker thread.
        /// </summary>
        void OnLengthChanged (long newLength, long oldLength) {
            Common.Core.Action<ResourceItem, long, long> handler = LengthChanged;
            if (handler != null) {
                handler (this, newLength, oldLength);
            }
        }
    }
}
