 /*
  * Holds an ordered list of TrackRecord children and reads or writes them as one group chunk. The
  * group's totalLength field carries the number of tracks here, not a byte count.
  */
 using System.Collections.Generic;
 using System.Linq;
 using System.IO;
 namespace App.Data
{
     internal sealed class TrackListRecord : GroupBase {
        protected List<TrackRecord> TrackList = new List<TrackRecord>();
        public override string Tag {
            get {
                return StringTable.Get(9661);
            }
        }
        public List<TrackRecord> Tracks {
            get {
                return this.TrackList;
            }
        }
        protected override void Read(BinaryReader reader) {
             base.Read(reader) ;
             // totalLength serves as the child count. A child that is not a TrackRecord is not
             // kept.
             for (int i = 0; i < this.totalLength; ++i) {
                TrackRecord child = HeaderChunk.ReadChild(reader) as TrackRecord;
                if (child != null)
                    this.TrackList.Add(child) ;
                }
            }
        protected override void Write(BinaryWriter writer) {
             using(var buffer = new BinaryWriter(new MemoryStream())) {
                for (int i = 0; i < this.TrackList.Count; ++i) {
                   buffer.Write(HeaderChunk.SerializeChunk(this.TrackList[i]));
                }
                // An unset header size falls back to 0x5c. totalLength is then set to the track
                // count to match Read, both before base.Write runs, and the buffered child bytes
                // are written after it.
                if (headerLength <= 0) {
                    headerLength = 0x5c;
                }
                this.totalLength = this.TrackList.Count;
                base.Write(writer) ;
                writer.Write(((MemoryStream)buffer.BaseStream).ToArray()) ;
            } 
        }
     }
}
