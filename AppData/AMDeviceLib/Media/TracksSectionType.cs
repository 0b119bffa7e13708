namespace AMDeviceLib.Media
{
    /// <summary>
    /// The kind of a track, which decides the section of the phone's library it is filed under.
    /// The program's parts name the same kinds in three vocabularies; the other names are aliases
    /// of the kind they stand for, so that a kind read under one name counts under the others.
    /// </summary>
    public enum TracksSectionType
    {
        Unknown = 0,
        Audio = 1,
        Video = 2,
        AudioAndVideo = 3,
        Podcast = 4,
        VideoPodcast = 5,
        TVShow = 6,
        Book = 7,
        Audiobook = 8,
        Ringtone = 9,
        ItunesU = 10,
        VoiceMemo = 11,
        Playlist = 12,
        Radio = 13,
        SpokenContentMedia = 14,
        ePlaylists = 15,
        eAlbums = 16,
        eChapters = 17,
        ePlaylist2s = 18,
        ePodcastChapters = 19,
        ePhotos = 20,

        Music = Audio,
        Movie = Video,
        Memo = VoiceMemo,
        eTracks = Audio,
        eMusicVideos = Video,
        ePodcasts = Podcast,
        TunesAUDIO = Audio,
        TunesMUSIC = Podcast,
        TunesVOICEMEMO = VoiceMemo,
        TunesAUDIOBOOK = Audiobook,
        TunesVIDEO = Video,
        TunesTVSHOW = TVShow,
        TunesMUSICVIDEO = VideoPodcast,
        TunesMOVIE = ItunesU,
        TunesTONE = Ringtone
    }
}
