using System;
using System.Collections.Generic;
using System.IO;

namespace App.Data
{
    /// <summary>
    /// Class representing an item in the device library.
    /// This is a placeholder object only, that only contains descriptions and filenames.
    /// </summary>
    public sealed class SyncItem
    {
        /// <summary>
        /// The class only stores what it is given; no setter validates or copies, so null is
        /// accepted everywhere.
        /// </summary>
        private MediaEntry m_track;
        private long m_trackId;


        private string m_PathInLibrary;
        private string m_FilePathOnDevice;

        /// <summary>
        /// Entry containing this item
        /// </summary>
        public MediaEntry Track
        {
            get
            {
                return m_track;
            }
            set
            {
                m_track = value;
            }
        } // end Track


        /// <summary>
        /// Unique ID of the track
        /// </summary>
        public long Id
        {
            get
            {
                return m_trackId;
            }
            set
            {
                m_trackId = value;
            }
        } // end ID


        /// <summary>
        /// Path of the item in the library
        /// </summary>
        public string PathInLibrary
        {
            get
            {
                return m_PathInLibrary;
            }
            set
            {
                m_PathInLibrary = value;
            }
        } // end PathInLibrary


        /// <summary>
        /// Relative path to physical track file on the device.
        /// </summary>
        public string FilePathOnDevice
        {
            get
            {
                return m_FilePathOnDevice;
            }
            set
            {
                m_FilePathOnDevice = value;
            }
        } // end FilePathOnDevice


        private SyncEntity m_DataClass;
        /// <summary>
        /// Our data Object for this item
        /// </summary>
        public SyncEntity DataClass
        {
            get
            {
                return m_DataClass;
            }
            set
            {
                m_DataClass = value;
            }
        } // end DataClass


        /// <summary>
        /// The class never opens, rewinds or disposes this stream, so whoever assigns it keeps
        /// ownership and must keep it open while the item is in use.
        /// </summary>
        private Stream m_ArtworkStream;
        /// <summary>
        /// The Actual Artwork for the track
        /// </summary>
        public Stream Artwork
        {
            get
            {
                return m_ArtworkStream;
            }
            set
            {
                m_ArtworkStream = value;
            }
        } // end ArtworkStream


        private TrackInfo m_IPodTrack;
        /// <summary>
        /// Metadata of the track
        /// </summary>
        public TrackInfo Metadata
        {
            get
            {
                return m_IPodTrack;
            }
            set
            {
                m_IPodTrack = value;
            }
        } // end Metadata


        /// <summary>
        /// Null until assigned. The getter returns the same dictionary instance, so a change made
        /// through one reference shows through every other.
        /// </summary>
        private Dictionary<string, object> m_Operation;
        /// <summary>
        /// Operation data attached to this item
        /// </summary>
        public Dictionary<string, object> Operation
        {
            get
            {
                return m_Operation;
            }
            set
            {
                m_Operation = value;
            }
        } // end Operation


        /// <summary>
        /// Defaults to 0 until assigned, like Id.
        /// </summary>
        private long m_ArtworkID;

        /// <summary>
        /// Artwork ID associated to the song.
        /// </summary>
        public long ArtworkId
        {
            get
            {
                return m_ArtworkID;
            }
            set
            {
                m_ArtworkID = value;
            }
        } // end ArtworkId


    } // end class SyncItem
} // end the namespace
