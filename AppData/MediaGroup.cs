using System.Collections.Generic;

namespace App.Data
{
    /// <summary>
    /// The group that MediaClassifier.Classify puts a track's tags in.
    /// </summary>
    public enum MediaGroup
    {
        Unknown,
        Group01,
        Group02,
        Group03,
        Group04,
        Group05,
        Group06,
        Group07,
        Group08,
        Group09,
        Group10,
        Group11,
        Group12,
        Group13,
        Group14,
        Group15,
        Group16,
        Group17,
        Group18,
        Group19,
        Group20,
        Group21,
        Group22,
        Group23,
        Group24,
        Group25,
        Group26,
        Group27,
        Group28
    }

    /// <summary>
    /// The lookup tables of MediaClassifier, built on first use.
    /// </summary>
    internal static class MediaClassifierTables
    {
        public static Dictionary<string, int> GenreIndex { get; set; }

        public static Dictionary<string, int> KindIndex { get; set; }
    }
}
