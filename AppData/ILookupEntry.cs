using System;
using AMDeviceLib.Media;

namespace App.Data
{
    /// <summary>
    /// A track of the phone's library as a MediaEntry reads it.
    /// </summary>
    internal interface ILookupEntry
    {
        long GetLength();
        long GetDuration();
        DateTime GetLastAccessed();
        TracksSectionType GetSectionType();
        string GetCustomName();
        string GetName();
        string GetCustomTitle();
        string GetTitle();
        string GetCustomArtist();
        string GetArtist();
        string GetCustomSubtitle();
        string GetSubtitle();
        string GetAlbum();
        string GetCustomGenre();
        string GetGenre();
        int GetTrackNumber();
        bool GetIsManaged();
    }
}
