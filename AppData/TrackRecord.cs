 /*
  * Models one track chunk: a fixed-layout binary header of counts, dates, numbers, flags and
  * opaque byte blocks, followed by a list of DataAtom children. ReadHeaderFields decodes the
  * header in a fixed order and WriteHeaderFields encodes it in the same order, so the two must
  * change together. Read then loads ChildCount children through HeaderChunk.ReadChild. Write
  * serializes the children into a memory buffer first, so the total length (children plus header
  * size) is known before base.Write, and then appends the buffered bytes. Unparsed blocks and the
  * raw kind number are kept, so fields that are only read go back out unchanged.
  */
 using System;
 using System.Collections.Generic;
 using System.Linq;
 using System.IO;
 namespace App.Data
{
     internal sealed class TrackRecord : HeaderChunk {
        /// <summary>
        /// Set from the header on read and recomputed from entries on write. It has no public
        /// accessor.
        /// </summary>
        protected int ChildCount = 0;
        protected int SequenceNumber = 0;
        /// <summary>
        /// A record that is never read keeps Version 1, and Write sends whatever value it holds.
        /// </summary>
        protected int Version = 1;
        protected string TypeCode = null;
        /// <summary>
        /// Of these four flag bytes only tertiaryFlag has a setter. The rest, like attribute10,
        /// attribute11, attribute14, attribute22 and attribute25, change only by reading a stream.
        /// </summary>
        private byte primaryFlag;
        private byte secondaryFlag;
        private byte tertiaryFlag;
        private byte quaternaryFlag;
        /// <summary>
        /// The default is year 1, which lies before the 1904 epoch used on write.
        /// </summary>
        protected DateTime CreatedDate = new DateTime();
        private uint fileSize = 0;
        private uint durationMilliseconds = 0;
        private uint trackNumber = 0;
        private uint trackCount = 0;
        private uint year = 0;
        private uint attribute6 = 0;
        /// <summary>
        /// Holds only the upper 16 bits of the stored 32-bit word. See the shifts in
        /// ReadHeaderFields and WriteHeaderFields.
        /// </summary>
        private uint sampleRate = 0;
        /// <summary>
        /// Data28, Data38, Data30 and Data76 hold unparsed blocks of 28, 38, 30 and 76 bytes that
        /// are copied back unchanged. Each stays null until read and is replaced by a zero-filled
        /// block of its size if it is still null when written.
        /// </summary>
        protected byte[] Data28 = null;
        private uint discNumber = 0;
        private uint discCount = 0;
        private int attribute10 = 0;
        private DateTime modifiedDate = new DateTime();
        private uint attribute11 = 0;
        private long uniqueId = 0;
        private byte attribute13;
        private byte attribute14 = 0;
        private UInt16 attribute15 = 0;
        private UInt16 hasArtwork = 0;
        protected byte[] Data38 = null;
        private byte attribute17;
        private byte attribute18;
        private byte attribute19 = 0;
        private byte isPodcast = 0;
        private long attribute21 = 0;
        private byte attribute22;
        private byte isVideo = 0;
        protected byte[] Data30 = null;
        /// <summary>
        /// The raw kind number as stored. It is kept even when it matches no TrackType, so it can
        /// be written back.
        /// </summary>
        private int kindValue = 0;
        /// <summary>
        /// A record that was never read defaults to AudioAndVideo (0), not Unknown.
        /// </summary>
        private TrackType kind;
        protected byte[] Data76 = null;
        private int attribute24 = 0;
        private int attribute25 = 0;
        private int attribute26 = 0;
        /// <summary>
        /// Entries returns this live list, so adding to it changes both what Write emits and the
        /// ChildCount it writes.
        /// </summary>
        private List<DataAtom> entries = new List<DataAtom>();
        public override string Tag {
            get {
                return StringTable.Get(9697);
            }
        }
        public int Sequence {
            get {
                return this.SequenceNumber;
            }
            set {
                this.SequenceNumber = value;
            }
        }
        public string FourCharCode {
            get {
                return this.TypeCode;
            }
            set {
                this.TypeCode = value;
            }
        }
        protected byte PrimaryFlag {
            get {
                return this.primaryFlag;
            }
        }
        public byte SecondaryFlag {
            get {
                return this.secondaryFlag;
            }
        }
        public byte TertiaryFlag {
            get {
                return this.tertiaryFlag;
            }
            set {
                this.tertiaryFlag = value;
            }
        }
        public byte QuaternaryFlag {
            get {
                return this.quaternaryFlag;
            }
        }
        public DateTime Created {
            get {
                return this.CreatedDate;
            }
            set {
                this.CreatedDate = value;
            }
        }
        public uint FileSize {
            get {
                return this.fileSize;
            }
            set {
                this.fileSize = value;
            }
        }
        public uint DurationMilliseconds {
            get {
                return this.durationMilliseconds;
            }
            set {
                this.durationMilliseconds = value;
            }
        }
        public uint TrackNumber {
            get {
                return this.trackNumber;
            }
            set {
                this.trackNumber = value;
            }
        }
        public uint TrackCount {
            get {
                return this.trackCount;
            }
            set {
                this.trackCount = value;
            }
        }
        public uint Year {
            get {
                return this.year;
            }
            set {
                this.year = value;
            }
        }
        public uint Attribute6 {
            get {
                return this.attribute6;
            }
            set {
                this.attribute6 = value;
            }
        }
        public uint SampleRate {
            get {
                return this.sampleRate;
            }
            set {
                this.sampleRate = value;
            }
        }
        public uint DiscNumber {
            get {
                return this.discNumber;
            }
            set {
                this.discNumber = value;
            }
        }
        public uint DiscCount {
            get {
                return this.discCount;
            }
            set {
                this.discCount = value;
            }
        }
        public int Attribute10 {
            get {
                return this.attribute10;
            }
        }
        public DateTime Modified {
            get {
                return this.modifiedDate;
            }
            set {
                this.modifiedDate = value;
            }
        }
        public uint Attribute11 {
            get {
                return this.attribute11;
            }
        }
        public long UniqueId {
            get {
                return this.uniqueId;
            }
            set {
                this.uniqueId = value;
            }
        }
        public byte Attribute13 {
            get {
                return this.attribute13;
            }
            set {
                this.attribute13 = value;
            }
        }
        public UInt16 Attribute15 {
            get {
                return this.attribute15;
            }
            set {
                this.attribute15 = value;
            }
        }
        public UInt16 HasArtwork {
            get {
                return this.hasArtwork;
            }
            set {
                this.hasArtwork = value;
            }
        }
        public byte Attribute17 {
            get {
                return this.attribute17;
            }
            set {
                this.attribute17 = value;
            }
        }
        public byte Attribute18 {
            get {
                return this.attribute18;
            }
            set {
                this.attribute18 = value;
            }
        }
        public byte Attribute19 {
            get {
                return this.attribute19;
            }
            set {
                this.attribute19 = value;
            }
        }
        public byte IsPodcast {
            get {
                return this.isPodcast;
            }
            set {
                this.isPodcast = value;
            }
        }
        public long Attribute21 {
            get {
                return this.attribute21;
            }
            set {
                this.attribute21 = value;
            }
        }
        public byte Attribute22 {
            get {
                return this.attribute22;
            }
        }
        public byte IsVideo {
            get {
                return this.isVideo;
            }
            set {
                this.isVideo = value;
            }
        }
        public TrackType Kind {
            get {
                return this.kind;
            }
            set {
                this.kind = value;
            }
        }
        public int Attribute24 {
            get {
                return this.attribute24;
            }
            set {
                this.attribute24 = value;
            }
        }
        public int Attribute26 {
            get {
                return this.attribute26;
            }
            set {
                this.attribute26 = value;
            }
        }
        public List<DataAtom> Entries {
            get {
                return this.entries;
            }
        }
        /// <summary>
        /// The loop relies on ChildCount filled in by ReadHeaderFields. Children that are not
        /// DataAtom are dropped, leaving entries shorter than ChildCount.
        /// </summary>
        protected override void Read(BinaryReader reader) {
             base.Read(reader) ;
             for (int i = 0; i < this.ChildCount; ++i) {
                DataAtom child = HeaderChunk.ReadChild(reader) as DataAtom;
                if (child != null)
                    this.entries.Add(child) ;
                }
            }
        /// <summary>
        /// Field order and widths must match WriteHeaderFields byte for byte. A single shifted
        /// field misaligns every later field and the children.
        /// </summary>
        protected override void ReadHeaderFields(BinaryReader reader) {
             base.ReadHeaderFields(reader) ;
             this.ChildCount = reader.ReadInt32() ;
             this.SequenceNumber = reader.ReadInt32() ;
             this.Version = reader.ReadInt32() ;
             // The four-character code is stored reversed, so stored "dcba" reads as "abcd".
             // WriteHeaderFields reverses it again.
             char[] chars = reader.ReadChars(4) ;
             Array.Reverse(chars) ;
             this.TypeCode = new string(chars) ;
             this.primaryFlag = reader.ReadByte() ;
             this.secondaryFlag = reader.ReadByte() ;
             this.tertiaryFlag = reader.ReadByte() ;
             this.quaternaryFlag = reader.ReadByte() ;
             uint createdSeconds = reader.ReadUInt32() ;
             // Seconds are added to the fixed 1904 epoch, so 86400 lands one day after it. The
             // unsigned read means a stored date cannot fall before the epoch.
             this.CreatedDate = new DateTime(1904, 1, 1).AddSeconds(createdSeconds) ;
             this.fileSize = reader.ReadUInt32() ;
             this.durationMilliseconds = reader.ReadUInt32() ;
             this.trackNumber = reader.ReadUInt32() ;
             this.trackCount = reader.ReadUInt32() ;
             this.year = reader.ReadUInt32() ;
             this.attribute6 = reader.ReadUInt32() ;
             // The rate sits in the upper 16 bits of the stored word. A raw 0xAC440000 shifted
             // right by 16 gives 0xAC44, which is 44100. The lower 16 bits are discarded and
             // written back as zero.
             this.sampleRate = reader.ReadUInt32() >> 0x10;
             this.Data28 = reader.ReadBytes(0x1c);
             this.discNumber = reader.ReadUInt32() ;
             this.discCount = reader.ReadUInt32() ;
             this.attribute10 = reader.ReadInt32() ;
             uint modifiedSeconds = reader.ReadUInt32() ;
             this.modifiedDate = new DateTime(1904, 1, 1).AddSeconds(modifiedSeconds) ;
             this.attribute11 = reader.ReadUInt32() ;
             this.uniqueId = reader.ReadInt64();
             this.attribute13 = reader.ReadByte() ;
             this.attribute14 = reader.ReadByte() ;
             this.attribute15 = reader.ReadUInt16() ;
             this.hasArtwork = reader.ReadUInt16() ;
             this.Data38 = reader.ReadBytes(0x26);
             this.attribute17 = reader.ReadByte() ;
             this.attribute18 = reader.ReadByte() ;
             this.attribute19 = reader.ReadByte() ;
             this.isPodcast = reader.ReadByte() ;
             this.attribute21 = reader.ReadInt64();
             this.attribute22 = reader.ReadByte() ;
             this.isVideo = reader.ReadByte() ;
             this.Data30 = reader.ReadBytes(0x1e);
             this.kindValue = reader.ReadInt32() ;
             // TrackType is not a flags enum, so Enum.IsDefined accepts only listed values. 0x6
             // maps to VideoPodcast, but 0x3 becomes Unknown while kindValue still holds 3.
             if (Enum.IsDefined(typeof(TrackRecord.TrackType), this.kindValue) == true) 
                this.kind = (TrackRecord.TrackType)this.kindValue;
            else 
                this.kind = TrackType.Unknown;
            this.Data76 = reader.ReadBytes(0x4c);
            this.attribute24 = reader.ReadInt32() ;
             this.attribute25 = reader.ReadInt32() ;
             this.attribute26 = reader.ReadInt32() ;
        }
        /// <summary>
        /// Children are serialized first so their byte length is known before the header is
        /// written.
        /// </summary>
        protected override void Write(BinaryWriter writer) {
             using(var buffer = new BinaryWriter(new MemoryStream())) {
                for (int i = 0; i < this.entries.Count; ++i) {
                   buffer.Write(HeaderChunk.SerializeChunk(this.entries[i]));
                }
                // An unset header size falls back to 0x248, which is 584 bytes.
                if (headerLength <= 0) {
                    headerLength = 0x248;
                }
                // Total length covers the header plus the children. For example, two children of
                // 100 and 60 bytes with the default header give 160 + 584 = 744. It is assigned
                // before base.Write is called.
                this.totalLength = (int)buffer.BaseStream.Length + headerLength;
                base.Write(writer) ;
                writer.Write(((MemoryStream)buffer.BaseStream).ToArray()) ;
            } 
        }
        protected override void WriteHeaderFields(BinaryWriter writer) {
             base.WriteHeaderFields(writer) ;
             // ChildCount follows the current entries, so a later Read loops the right number of
             // times.
             this.ChildCount = this.entries.Count ;
             // A null code becomes four spaces, and any code is forced to exactly four characters:
             // "ab" becomes "ab  " and "abcdef" becomes "abcd". The adjusted value also replaces
             // TypeCode, so FourCharCode returns it afterwards.
             if (this.TypeCode == null) 
             this.TypeCode = "" ;
             this.TypeCode = this.TypeCode.PadRight(4).Substring(0, 4) ;
             char[] chars = this.TypeCode.ToCharArray();
             // Reversing puts the characters back in stored order, which ReadHeaderFields undoes.
             Array.Reverse(chars);
             TimeSpan createdSpan = this.CreatedDate - new DateTime(1904, 1, 1);
             // The cast drops fractional seconds. A date before 1904 (e.g. never set) is written as 0.
             uint createdSeconds = (uint)Math.Max(0, createdSpan.TotalSeconds);
             // Null blocks become zero-filled arrays of their exact size, so every later field
             // keeps its offset.
             if (this.Data28 == null) 
             this.Data28 = new byte[0x1c] ;
             // The same pre-epoch clamp and truncation apply here as for the created date.
             uint modifiedSeconds = (uint)Math.Max(0, (this.modifiedDate - new DateTime(1904, 1, 1)).TotalSeconds);
             if (this.Data38 == null) 
             this.Data38 = new byte[0x26] ;
             if (this.Data30 == null) 
             this.Data30 = new byte[0x1e] ;
             // When kind is Unknown, kindValue is left as read, so an unrecognized number survives
             // a round trip. Setting Kind to Unknown on a record whose kindValue is 0x20 still
             // writes 0x20.
             if (this.kind != TrackType.Unknown) 
             this.kindValue = (int)this.kind;
             if (this.Data76 == null) 
             this.Data76 = new byte[0x4c] ;
             // From here the write order mirrors ReadHeaderFields exactly.
             writer.Write(this.ChildCount) ;
             writer.Write(this.SequenceNumber) ;
             writer.Write(this.Version) ;
             // The reversed chars are written, not TypeCode, so the bytes land in stored order.
             writer.Write(chars) ;
             writer.Write(this.primaryFlag) ;
             writer.Write(this.secondaryFlag) ;
             writer.Write(this.tertiaryFlag) ;
             writer.Write(this.quaternaryFlag) ;
             writer.Write(createdSeconds) ;
             writer.Write(this.fileSize) ;
             writer.Write(this.durationMilliseconds) ;
             writer.Write(this.trackNumber) ;
             writer.Write(this.trackCount) ;
             writer.Write(this.year) ;
             writer.Write(this.attribute6) ;
             // Shifting back restores the upper-16-bit position. Bits above 0xFFFF in sampleRate
             // are lost.
             writer.Write(this.sampleRate << 0x10) ;
             writer.Write(this.Data28);
             writer.Write(this.discNumber) ;
             writer.Write(this.discCount) ;
             writer.Write(this.attribute10) ;
             writer.Write(modifiedSeconds) ;
             writer.Write(this.attribute11) ;
             writer.Write(this.uniqueId);
             writer.Write(this.attribute13) ;
             writer.Write(this.attribute14) ;
             writer.Write(this.attribute15) ;
             writer.Write(this.hasArtwork) ;
             writer.Write(this.Data38);
             writer.Write(this.attribute17) ;
             writer.Write(this.attribute18) ;
             writer.Write(this.attribute19) ;
             writer.Write(this.isPodcast) ;
             writer.Write(this.attribute21);
             writer.Write(this.attribute22) ;
             writer.Write(this.isVideo) ;
             writer.Write(this.Data30) ;
             writer.Write(this.kindValue);
             writer.Write(this.Data76) ;
             writer.Write(this.attribute24) ;
             writer.Write(this.attribute25) ;
             writer.Write(this.attribute26) ;
        }
        /// <summary>
        /// Members are exact codes matched by Enum.IsDefined and are not combined at run time. Some
        /// equal the OR of others, for example VideoPodcast 0x6 = Video 0x2 | Podcast 0x4 and
        /// ITunesU 0x200001 = ITunesUGroup | Audio.
        /// </summary>
        public enum TrackType
          {
             /// <summary>
             /// ReadHeaderFields assigns Unknown to any number not listed. WriteHeaderFields then
             /// sends kindValue as it stands rather than converting Unknown.
             /// </summary>
             Unknown = -1,
             AudioAndVideo = 0x0,
             Audio = 0x1,
             Video = 0x2,
             Podcast = 0x4,
             VideoPodcast = 0x6,
             Audiobook = 0x8,
             MusicVideo = 0x20,
             TVShow = 0x40,
             TVShowAndMusic = 0x60,
             Ringtone = 0x4000,
             EpubBook = 0x400000,
             PdfBook = 0x800000,
             ITunesUGroup = 0x200000,
             ITunesU = 0x200001,
             ITunesUVideo = 0x200002,
             VoiceMemo = 0x100001,
          }
     }
}
