using System.Collections.Generic;
using System.Data.Common;

namespace App.Data {
    /// <summary>
    /// A row holding a name and a value.
    /// </summary>
    internal sealed class NameEntry {
        // Member Variables.
        /// <summary>
        /// The entry's name.
        /// </summary>
        private string _name;
        /// <summary>
        /// The entry's value.
        /// </summary>
        private string _value;

        // Parameterless Constructor.
        public NameEntry() { }

        // Access Modifiers.
        internal string Name {
            get {
                return _name;
            }
        }
        internal string Value {
            get {
                return _value;
            }
        }

        // Methods.
        #region Static Methods
        /// <summary>
        /// Returns a Dictionary of entries mapped to their names.
        /// </summary>
        /// <param name="pDb">The database to use to create the command.</param>
        /// <param name="cnnMusicDB">The DbConnection to the database.</param>
        /// <param name="transMusicDB">The optional DbTransaction to the database.</param>
        /// <returns>A Dictionary of entries mapped to their names.</returns>
        internal static Dictionary<string, NameEntry> LoadByName(
            SqliteDatabase pDb, DbConnection cnnMusicDB, DbTransaction transMusicDB = null) {
            // Store the return value.
            Dictionary<string, NameEntry> retValue =
                new Dictionary<string, NameEntry>();
            // Get the Command to read the table.
            using (DbCommand cmd = pDb.CreateCommand(
                "SELECT Id, Name "
                + "FROM Albums;", cnnMusicDB, transMusicDB)) {
                // Get the Reader to Read the Items.
                using DbDataReader reader = cmd.ExecuteReader();
                // Get the Column Ordinals.
                int colOrdinalId = reader.GetOrdinal("Id");
                int colOrdinalName = reader.GetOrdinal("Name");

                // Read the Items.
                while (reader.Read()) { // Only one row at a time.
                    // Create a new entry using the data from the Reader.
                    NameEntry entry = new NameEntry();
                    // The name comes from the Name column ("as string" yields null for a NULL or
                    // non-string cell rather than throwing); the value is the numeric Id as text.
                    if (colOrdinalId >= 0)
                        entry._value = System.Convert.ToString(reader.GetValue(colOrdinalId));
                    if (colOrdinalName >= 0)
                        entry._name = reader.GetValue(colOrdinalName) as string;

                    // Add it to the return Dictionary.
                    retValue[entry._name] = entry;
                }
            }
            // Return the Dictionary of entries mapped to their names.
            return retValue;
        }
        #endregion
    }

    /// <summary>
    /// A row holding a numeric id and a label.
    /// </summary>
    internal sealed class IdEntry {
        // Member Variables.
        /// <summary>
        /// The entry's id.
        /// </summary>
        private long _id;
        /// <summary>
        /// The entry's label.
        /// </summary>
        private string _label;

        // Parameterless Constructor.
        public IdEntry() { }

        // Access Modifiers.
        internal long Id {
            get {
                return _id;
            }
        }
        internal string Label {
            get {
                return _label;
            }
        }

        // Methods.
        #region Static Methods
        /// <summary>
        /// Returns a Dictionary of entries mapped to their ids.
        /// </summary>
        /// <param name="pDb">The database to use to create the command.</param>
        /// <param name="cnnMusicDB">The DbConnection to the database.</param>
        /// <param name="transMusicDB">The optional DbTransaction to the database.</param>
        /// <returns>A Dictionary of entries mapped to their ids.</returns>
        internal static Dictionary<long, IdEntry> LoadById(
            SqliteDatabase pDb, DbConnection cnnMusicDB, DbTransaction transMusicDB = null) {
            // Store the return value.
            Dictionary<long, IdEntry> retValue =
                new Dictionary<long, IdEntry>();
            // Get the Command to read the table.
            using (DbCommand cmd = pDb.CreateCommand(
                StringTable.Get(17333), cnnMusicDB, transMusicDB)) {
                // Get the Reader to Read the Items.
                using DbDataReader reader = cmd.ExecuteReader();
                // Get the Column Ordinals.
                int colOrdinalId = reader.GetOrdinal(StringTable.Get(11822));
                int colOrdinalLabel = reader.GetOrdinal(StringTable.Get(17382));

                // Read the Items.
                while (reader.Read()) { // Only one row at a time.
                    // Create a new entry using the data from the Reader.
                    IdEntry entry = new IdEntry();
                    // If an ordinal is negative the field keeps its default: 0 for the id, null
                    // for the label.
                    if (colOrdinalId >= 0)
                        entry._id = (long)reader.GetValue(colOrdinalId);
                    if (colOrdinalLabel >= 0)
                        entry._label = reader.GetValue(colOrdinalLabel) as string;

                    // Add it to the return Dictionary.
                    retValue[entry._id] = entry;
                }
            }
            // Return the Dictionary of entries mapped to their ids.
            return retValue;
        }
        #endregion
    }

    /// <summary>
    /// Combines several lookup sources into one.
    /// </summary>
    internal sealed class CompositeLookup : IDevice {
        // Member Variables.
        /// <summary>
        /// Array of the combined sources.
        /// </summary>
        private IDevice[] _sources = new IDevice[0];
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="pSources">The optional sources to combine.</param>
        public CompositeLookup(params IDevice[] pSources) {
            // A null params array keeps the empty array, so every member loops zero times. Null
            // elements are not filtered and must not be passed.
            if (pSources != null)
                _sources = pSources;
        }

        /// <summary>
        /// Merges every source's map into one keyed by id. An id held by one source maps to that
        /// source's item. An id held by several maps to a ResolverNode wrapping all their items.
        /// For example, A{1,2} and B{2,3} give 1→A's item, 2→ResolverNode(2, [A's, B's]) and 3→B's
        /// item. No sources give an empty map.
        /// </summary>
        public Dictionary<long, LibraryTrackItem> MergeAll() {
            Dictionary<long, LibraryTrackItem> retValue =
                new Dictionary<long, LibraryTrackItem>();
            List<Dictionary<long, LibraryTrackItem>> tempList =
                new List<Dictionary<long, LibraryTrackItem>>();
            for (int i = 0; i < _sources.Length; i++) {
                tempList.Add(_sources[i].MergeAll());
            }
            for (int i = 0; i < tempList.Count; i++) {
                List<long> keys = new List<long>(tempList[i].Keys);
                for (int j = 0; j < keys.Count; j++) {
                    long id = keys[j];
                    if (retValue.ContainsKey(id))
                        continue;
                    List<LibraryTrackItem> items = new List<LibraryTrackItem>();
                    // Scanning only from source i onward is enough: any id held by an earlier
                    // source was already added while that source was processed, so the ContainsKey
                    // check above skips it. Item order follows source order.
                    for (int k = i; k < tempList.Count; k++) {
                        LibraryTrackItem item;
                        if (tempList[k].TryGetValue(id, out item)) {
                            items.Add(item);
                        }
                    }
                    if (items.Count > 1) {
                        retValue.Add(id, new ResolverNode(id, items.ToArray()));
                    } else if (items.Count == 1) {
                        retValue.Add(id, items[0]);
                    }
                }
            }
            return retValue;
        }
        /// <summary>
        /// Asks every source, not just the first. Several hits are wrapped in a ResolverNode, one
        /// hit is returned as is, and none gives null.
        /// </summary>
        public LibraryTrackItem Find(long pId) {
            LibraryTrackItem retValue;
            List<LibraryTrackItem> tempValues = new List<LibraryTrackItem>();
            for (int i = 0; i < _sources.Length; i++) {
                LibraryTrackItem val = _sources[i].Find(pId);
                if (val != null)
                    tempValues.Add(val);
            }
            if (tempValues.Count > 1)
                retValue = new ResolverNode(pId, tempValues.ToArray());
            else if (tempValues.Count == 1)
                retValue = tempValues[0];
            else
                retValue = null;
            return retValue;
        }
        /// <summary>
        /// -1 means unset. The first source in constructor order with a value other than -1 wins,
        /// and with no such source the result is -1.
        /// </summary>
        public long FirstStart {
            get {
                long retValue = -1;
                for (int i = 0; i < _sources.Length; i++) {
                    long newRetValue = _sources[i].FirstStart;
                    if (newRetValue != -1) {
                        retValue = newRetValue;
                        break;
                    }
                }
                return retValue;
            }
        }
        /// <summary>
        /// Same first-set-source rule as FirstStart, with -1 as unset.
        /// </summary>
        public long FirstEnd {
            get {
                long retValue = -1;
                for (int i = 0; i < _sources.Length; i++) {
                    long newRetValue = _sources[i].FirstEnd;
                    if (newRetValue != -1) {
                        retValue = newRetValue;
                        break;
                    }
                }
                return retValue;
            }
        }
        /// <summary>
        /// Same first-set-source rule as FirstStart, with -1 as unset.
        /// </summary>
        public long FirstStep {
            get {
                long retValue = -1;
                for (int i = 0; i < _sources.Length; i++) {
                    long newRetValue = _sources[i].FirstStep;
                    if (newRetValue != -1) {
                        retValue = newRetValue;
                        break;
                    }
                }
                return retValue;
            }
        }
        /// <summary>
        /// Returns the first non-null result in source order, or null when every source gives null
        /// or there are none.
        /// </summary>
        public TrackDatabase FirstResult() {
            TrackDatabase retValue = null;
            for (int i = 0; i < _sources.Length; i++) {
                TrackDatabase val = _sources[i].FirstResult();
                if (val != null) {
                    retValue = val;
                    break;
                }
            }
            return retValue;
        }
        /// <summary>
        /// True as soon as any source holds the id. False for no sources.
        /// </summary>
        public bool ContainsKey(long id) {
            bool retValue = false;
            for (int i = 0; i < _sources.Length; i++) {
                retValue = _sources[i].ContainsKey(id);
                if (retValue)
                    break;
            }
            return retValue;
        }
    }
}
