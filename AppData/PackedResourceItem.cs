using System;

namespace App.Data
{
    /// <summary>
    /// Packed resource item.
    /// </summary>
    public sealed class PackedResourceItem : ResourceItem
    {
        /// <summary>
        /// Never prefixed. The MediaEntry is kept as metadata until UpdateMetadata replaces it with
        /// a new dictionary.
        /// </summary>
        internal PackedResourceItem (string title, string id, string fileName, long length, DateTime? timestamp, MediaEntry entry)
            : base (title, id, false, fileName, length, timestamp, entry)
        {
        }

        /// <summary>
        /// Gets a value indicating that this instance is packed.
        /// </summary>
        public override bool IsPacked {
            get {
                return true;
            }
        }
    }
}
