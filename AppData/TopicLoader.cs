/*
 * Reads four tables from a SQLite database in one transaction and presents each CachedPage as an
 * ICacheEntry through TopicView. Open returns a loader only after Load succeeds. GetEntries skips
 * pages whose OptionalNumber8 is 257 and wraps the rest. At construction, each view resolves its
 * PrimaryRecord through OptionalNumber11 and its documents through the link list; the getters then
 * read only those results.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
namespace App.Data {
internal sealed class TopicLoader : ICacheProvider {
   private SqliteDatabase database;
   
   private Dictionary<long, CachedPage> records = new Dictionary<long, CachedPage>();
   
   private Dictionary<long, PrimaryRecord> details = new Dictionary<long, PrimaryRecord>();
   
   private Dictionary<long, DocumentRecord3> documents = new Dictionary<long, DocumentRecord3>();
   
   private List<LinkRecord3> links = new List<LinkRecord3>();
   private TopicLoader(SqliteDatabase database) {
      this.database = database;
   }
   /// <summary>
   /// Returns null for a null path or a failed Load.
   /// </summary>
   internal static TopicLoader Open(string path) {
      if (path != null) {
         TopicLoader loader = new TopicLoader(new SqliteDatabase(path));
         if (loader.Load()) {
            return loader;
         }
      }
      return null;
   }
   /// <summary>
   /// Any exception from a loader rolls back the transaction and returns false. The connection is
   /// closed either way, because the catch does not rethrow.
   /// </summary>
   private bool Load() {
      bool result = false;
      DbConnection connection = database.OpenConnection();
      if (connection != null) {
         DbTransaction transaction = connection.BeginTransaction();
         try {
            records = CachedPage.LoadAll(database, connection, transaction);
            details = PrimaryRecord.LoadAll(database, connection, transaction);
            // ResolveDocuments looks documents up here by a link's FirstKey and rekeys them by
            // their Id.
            documents = DocumentRecord3.LoadById(database, connection, transaction);
            links = LinkRecord3.LoadAll(database, connection, transaction);
            transaction.Commit();
            result = true;
         } catch {
            transaction.Rollback();
         } finally {
            if (transaction != null) {
               transaction.Dispose();
            }
         }
         connection.Close();
      }
      return result;
   }
   /// <summary>
   /// Creates new views on each call; a later page with the same Id replaces an earlier one.
   /// </summary>
   Dictionary<long, ICacheEntry> ICacheProvider.GetEntries() {
      Dictionary<long, ICacheEntry> result = new Dictionary<long, ICacheEntry>();
      List<CachedPage> tracks = new List<CachedPage>(records.Values);
      for (int i=0; i<tracks.Count; i++) {
         if (tracks[i].OptionalNumber8 != 257L) {
            result[tracks[i].Id] = new TopicView(this, tracks[i]);
         }
      }
      return result;
   }
   private sealed class TopicView : ICacheEntry {
      private TopicLoader owner;
      private CachedPage record;
      private PrimaryRecord detail;
      private Dictionary<long, DocumentRecord3> linkedDocuments;
      public TopicView(TopicLoader owner, CachedPage record) {
         this.owner = owner;
         this.record = record;
         ResolveDetail();
         ResolveDocuments();
      }
      /// <summary>
      /// With OptionalNumber11 null, detail keeps its default null. With no matching row,
      /// TryGetValue also leaves it null, so GetUserId returns 0.
      /// </summary>
      private void ResolveDetail() {
         if (record.OptionalNumber11 != null && !owner.details.TryGetValue(record.OptionalNumber11.Value, out detail)) {
            detail = null;
         }
      }
      private static List<long> allowedKinds = new List<long>(){1000L, 1500L, 1501L, 1503L, 1552L, 1600L, 1601L, 1602L, 3571L, 3572L, 3573L};
      private void ResolveDocuments() {
         // Keeps only links whose SecondKey equals this page's Id; each view scans all links.
         var links = owner.links.FindAll((LinkRecord3 link) => {return link.SecondKey == record.Id;});
         Dictionary<long, DocumentRecord3> documents = new Dictionary<long, DocumentRecord3>();
         for(int i=0; i<links.Count; i++) {
            DocumentRecord3 document;
            if(owner.documents.TryGetValue(links[i].FirstKey, out document)) {
               // Several links to one document collapse into one entry and so one tag.
               documents[document.Id] = document;
            }
         }
         linkedDocuments = documents;
      }
      public long GetId() {
         return record.Id;
      }
      /// <summary>
      /// Text1 may be empty but not null, and Text2 must be non-empty; otherwise null is returned.
      /// For example, Text1 "a" and Text2 "b" give "a", then the table string, then "b".
      /// </summary>
      public string GetDisplayName() {
         if (record.Text1 != null && !string.IsNullOrEmpty(record.Text2)) {
            return (record.Text1 + StringTable.Get(6743) + record.Text2);
         }
         return null;
      }
      /// <summary>
      /// A null Text3 concatenates as empty. For Id 42, the result ends with the table string
      /// followed by "42".
      /// </summary>
      public string GetQualifiedName() {
         return (record.Text3 + (StringTable.Get(17488) + record.Id));
      }
      public long GetUserId() {
         long userId;
         if (detail != null && detail.MarkId != null) {
            userId = detail.MarkId.Value;
         } else {
            userId = 0;
         }
         return userId;
      }
      /// <summary>
      /// Seconds count from 2001-01-01 with unspecified kind, and Measure2 wins over Measure1.
      /// Measure2 3600 gives 01:00 on that day whatever Measure1 holds. Measure2 null with Measure1
      /// 90 gives 00:01:30. With both null, the base date is returned.
      /// </summary>
      public DateTime GetCreatedAt() {
         DateTime result = new DateTime(2001, 1, 1);
         if (record.Measure2 != null) {
            result = (result.AddSeconds(record.Measure2.Value));
         } else if (record.Measure1 != null) {
            result = (result.AddSeconds(record.Measure1.Value));
         }
         return result;
      }
      /// <summary>
      /// Tags follow the enumeration order of linkedDocuments. MediaKind 1000 and 1500 map to fixed
      /// table strings, and other listed kinds use Title.
      /// </summary>
      public List<string> GetTags() {
         List<string> tags = new List<string>();
         List<DocumentRecord3> documents = new List<DocumentRecord3>(linkedDocuments.Values);
         for(int i=0; i<documents.Count; i++) {
            DocumentRecord3 document = documents[i];
            if (document != null) {
               // A document with no MediaKind is kept with its Title; a MediaKind not in allowedKinds
               // is skipped.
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
