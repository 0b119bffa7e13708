/*
 * Reads four tables from a SQLite database in one transaction and exposes each loaded record as an
 * ICacheEntry. Open builds the loader and returns it only after Load succeeds, so a caller never
 * receives a half-loaded instance. GetEntries wraps each kept record in a ForumView. At
 * construction, the view looks up its detail row through TrackId2 and collects its documents
 * through the link list. The getters then read only those cached lookups and the record itself.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
namespace App.Data {
internal sealed class ForumLoader : ICacheProvider {
   /// <summary>
   /// Read only by Load; the views work from the in-memory tables below.
   /// </summary>
   private SqliteDatabase database;
   
   /// <summary>
   /// GetEntries walks only the values and keys its result by each record's Id.
   /// </summary>
   private Dictionary<long, ExtendedRecord> records = new Dictionary<long, ExtendedRecord>();
   
   /// <summary>
   /// ForumView looks rows up here through a record's TrackId2.
   /// </summary>
   private Dictionary<long, RecordDetail> details = new Dictionary<long, RecordDetail>();
   
   /// <summary>
   /// ForumView looks documents up here by a link's FirstKey.
   /// </summary>
   private Dictionary<long, DocumentRecord> documents = new Dictionary<long, DocumentRecord>();
   
   /// <summary>
   /// Join rows: SecondKey matches a record Id and FirstKey a document key.
   /// </summary>
   private List<ForumPostLink> links = new List<ForumPostLink>();
   private ForumLoader(SqliteDatabase database) {
      this.database = database;
   }
   /// <summary>
   /// Returns null for a null path or when Load fails, so callers must check the result before use.
   /// </summary>
   internal static ForumLoader Open(string path) {
      if (path != null) {
         ForumLoader loader = new ForumLoader(new SqliteDatabase(path));
         if (loader.Load()) {
            return loader;
         }
      }
      return null;
   }
   /// <summary>
   /// Loads all four tables under one transaction. Any exception from a loader is swallowed, the
   /// transaction is rolled back and false is returned. Fields assigned before the failure keep
   /// their new values, but Open then discards the loader.
   /// </summary>
   private bool Load() {
      bool result = false;
      DbConnection connection = database.OpenConnection();
      if (connection != null) {
         DbTransaction transaction = connection.BeginTransaction();
         try {
            records = ExtendedRecord.LoadAll(database, connection, transaction);
            details = RecordDetail.LoadAll(database, connection, transaction);
            documents = DocumentRecord.LoadAll(database, connection, transaction);
            links = ForumPostLink.LoadAll(database, connection, transaction);
            transaction.Commit();
            result = true;
         } catch {
            transaction.Rollback();
         } finally {
            if (transaction != null) {
               transaction.Dispose();
            }
         }
         // Runs on both outcomes, since the catch does not rethrow.
         connection.Close();
      }
      return result;
   }
   /// <summary>
   /// Builds a fresh set of views on every call, so each call repeats the detail and link lookups.
   /// If two records share an Id, only the later view is kept.
   /// </summary>
   Dictionary<long, ICacheEntry> ICacheProvider.GetEntries() {
      Dictionary<long, ICacheEntry> result = new Dictionary<long, ICacheEntry>();
      List<ExtendedRecord> tracks = new List<ExtendedRecord>(records.Values);
      for (int i=0; i<tracks.Count; i++) {
         // Items whose HostPlaylistPersistentId is 257 get no entry.
         if (tracks[i].HostPlaylistPersistentId != 257L) {
            result[tracks[i].Id] = new ForumView(this, tracks[i]);
         }
      }
      return result;
   }
   private sealed class ForumView : ICacheEntry {
      private ForumLoader owner;
      private ExtendedRecord record;
      private RecordDetail detail;
      private Dictionary<long, DocumentRecord> linkedDocuments;
      /// <summary>
      /// The lookups run once here; the getters reuse detail and linkedDocuments.
      /// </summary>
      public ForumView(ForumLoader owner, ExtendedRecord record) {
         this.owner = owner;
         this.record = record;
         ResolveDetail();
         ResolveDocuments();
      }
      private void ResolveDetail() {
         // With no TrackId2, or no detail row for it, detail stays null and GetUserId falls back
         // to 0.
         if (record.TrackId2 != null && !owner.details.TryGetValue(record.TrackId2.Value, out detail)) {
            detail = null;
         }
      }
      /// <summary>
      /// Shared by every view. GetTags skips documents whose MediaKind is set but not in this list.
      /// </summary>
      private static List<long> allowedKinds = new List<long>(){1000L, 1500L, 1501L, 1503L, 1552L, 1600L, 1601L, 1602L, 3571L, 3572L, 3573L};
      private void ResolveDocuments() {
         // Each view scans the whole link list, so building all views costs records times links
         // comparisons.
         var links = owner.links.FindAll((ForumPostLink link) => {return link.SecondKey == record.Id;});
         Dictionary<long, DocumentRecord> documents = new Dictionary<long, DocumentRecord>();
         for(int i=0; i<links.Count; i++) {
            DocumentRecord document;
            if(owner.documents.TryGetValue(links[i].FirstKey, out document)) {
               // Keyed by document Key, so several links to the same document yield one entry and
               // one tag.
               documents[document.Key] = document;
            }
         }
         linkedDocuments = documents;
      }
      public long GetId() {
         return record.Id;
      }
      public string GetDisplayName() {
         // Title may be empty but not null, and TitleSortOrder must be non-empty; otherwise there is no
         // display name.
         if (record.Title != null && !string.IsNullOrEmpty(record.TitleSortOrder)) {
            return (record.Title + StringTable.Get(6743) + record.TitleSortOrder);
         }
         return null;
      }
      public string GetQualifiedName() {
         // A null AllTitlesSortOrder concatenates as empty, so the result still holds the separator and the
         // Id.
         return (record.AllTitlesSortOrder + (StringTable.Get(17488) + record.Id));
      }
      public long GetUserId() {
         long userId;
         if (detail != null && detail.Offset != null) {
            userId = detail.Offset.Value;
         } else {
            userId = 0;
         }
         return userId;
      }
      public DateTime GetCreatedAt() {
         // Seconds count from 2001-01-01 with unspecified kind, and HostTrackId2 takes precedence over
         // HostTrackId. For example, 86400 gives 2001-01-02 00:00, and with both null the base date
         // itself is returned.
         DateTime result = new DateTime(2001, 1, 1);
         if (record.HostTrackId2 != null) {
            result = (result.AddSeconds(record.HostTrackId2.Value));
         } else if (record.HostTrackId != null) {
            result = (result.AddSeconds(record.HostTrackId.Value));
         }
         return result;
      }
      /// <summary>
      /// Tag order follows the enumeration order of linkedDocuments. For example, kinds 1000 and
      /// 1500 get fixed table strings in place of the title, kind 1601 keeps its Title, and kind 42
      /// is dropped.
      /// </summary>
      public List<string> GetTags() {
         List<string> tags = new List<string>();
         List<DocumentRecord> documents = new List<DocumentRecord>(linkedDocuments.Values);
         for(int i=0; i<documents.Count; i++) {
            DocumentRecord document = documents[i];
            if (document != null) {
               // A document with no MediaKind passes this test and keeps its Title.
               if (document.MediaKind != null && !allowedKinds.Contains(document.MediaKind.Value)) continue;
               string tag = document.Title;
               if (document.MediaKind != null) {
                  if (document.MediaKind.Value == 1000L) {
                     tag = StringTable.Get(17491);
                  } else if (document.MediaKind.Value == 1500L) {
                     tag = StringTable.Get(17514);
                  }
               }
               tags.Add(tag);
            }
         }
         return tags;
      }
   }
}
}
