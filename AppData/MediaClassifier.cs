/*
 * Sorts media by its metadata. GetSectionType takes a file extension and returns a
 * TracksSectionType, and reports through two out parameters whether the file must be converted
 * before playback and whether it counts as audio. Classify takes kind, genre and detail strings
 * and returns a MediaGroup. It fills GenreIndex and KindIndex in MediaClassifierTables separately,
 * each the first time its own stage runs, so a call that returns at the genre stage leaves
 * KindIndex unset. The two methods share no state, need no call order, and only Classify touches
 * the static tables.
 */
using System;
using System.Collections.Generic;
using AMDeviceLib.Media;

namespace App.Data
{
    /// <summary>
    /// Maps a track's tags to one MediaGroup group. The lookup tables are built on first use
    /// and kept in static fields on MediaClassifierTables, so every later call reuses them.
    /// </summary>
    public static class MediaClassifier
    {
        /// <summary>
        /// Determines the type of track
        /// </summary>
        /// <param name="fileExtension">File extension</param>
        /// <param name="needTranscode">true for the formats that the phone plays only after conversion</param>
        /// <param name="isAudio">true for audio, audiobooks and ringtones</param>
        public static TracksSectionType GetSectionType(string fileExtension, out bool needTranscode, out bool isAudio)
        {
            // The extension is lowercased before any test, so a null argument throws
            // NullReferenceException here rather than ending at Unknown. The tests compare whole
            // strings, so the extension must include its leading dot: "mp3" without a dot equals
            // none of the literals and returns Unknown.
            fileExtension = fileExtension.ToLower();
            // The groups are tested top to bottom and the first match returns, so an extension
            // present in two groups takes the earlier group's result. Example: ".MP3" becomes
            // ".mp3", equals the first literal, and yields Audio with needTranscode false and
            // isAudio true.
            if (String.Equals(fileExtension, ".mp3", StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, ".m4a", StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, ".aac", StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, ".ogg", StringComparison.OrdinalIgnoreCase))
            {
                // Both out parameters are assigned before every return in this method, as C#
                // requires, so callers always get defined flags even for Unknown.
                needTranscode = false;
                isAudio = true;
                return TracksSectionType.Audio;
            }

            // These eleven extensions come from StringTable and are looked up again on every call,
            // then compared with OrdinalIgnoreCase. A match still lands in the Audio section, but
            // needTranscode is true, which tells the caller to convert the file before the phone
            // can play it.
            if (String.Equals(fileExtension, StringTable.Get(26626), StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, StringTable.Get(26637), StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, StringTable.Get(26646), StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, StringTable.Get(26657), StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, StringTable.Get(26666), StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, StringTable.Get(26675), StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, StringTable.Get(26684), StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, StringTable.Get(26693), StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, StringTable.Get(26702), StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, StringTable.Get(26711), StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, StringTable.Get(26718), StringComparison.OrdinalIgnoreCase))
            {
                // Same section as the plain audio group above; only the transcode flag differs, so
                // callers that ignore needTranscode cannot tell the two groups apart.
                needTranscode = true;
                isAudio = true;
                return TracksSectionType.Audio;
            }

            // Video that plays as is: section Video with both flags false. Example: ".M4V"
            // lowercases to ".m4v" and matches here.
            if (String.Equals(fileExtension, ".mp4", StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, ".m4v", StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, ".wmv", StringComparison.OrdinalIgnoreCase))
            {
                needTranscode = false;
                isAudio = false;
                return TracksSectionType.Video;
            }

            // Twelve StringTable extensions that are video needing conversion. As with the audio
            // list, they are compared case-insensitively and only reached when none of the literal
            // audio, converted-audio or video checks matched first.
            if (String.Equals(fileExtension, StringTable.Get(26754), StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, StringTable.Get(26763), StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, StringTable.Get(26772), StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, StringTable.Get(26781), StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, StringTable.Get(26790), StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, StringTable.Get(26801), StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, StringTable.Get(26808), StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, StringTable.Get(26817), StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, StringTable.Get(26824), StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, StringTable.Get(26833), StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, StringTable.Get(26844), StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, StringTable.Get(26855), StringComparison.OrdinalIgnoreCase))
            {
                needTranscode = true;
                isAudio = false;
                return TracksSectionType.Video;
            }

            // ".m4b" gets its own Audiobook section rather than Audio, yet isAudio stays true,
            // matching the parameter's description that audiobooks count as audio.
            if (String.Equals(fileExtension, ".m4b", StringComparison.OrdinalIgnoreCase))
            {
                needTranscode = false;
                isAudio = true;
                return TracksSectionType.Audiobook;
            }

            // ".m4r" gives the Ringtone section, also with isAudio true and no conversion.
            if (String.Equals(fileExtension, ".m4r", StringComparison.OrdinalIgnoreCase))
            {
                needTranscode = false;
                isAudio = true;
                return TracksSectionType.Ringtone;
            }

            // Documents: ".pdf" and ".epub" give the Book section with both flags false, so
            // isAudio alone cannot separate books from unknown files.
            if (String.Equals(fileExtension, ".pdf", StringComparison.OrdinalIgnoreCase) ||
                String.Equals(fileExtension, ".epub", StringComparison.OrdinalIgnoreCase))
            {
                needTranscode = false;
                isAudio = false;
                return TracksSectionType.Book;
            }

            // Fallback for any extension not listed above, including an empty string: Unknown with
            // both flags false.
            needTranscode = false;
            isAudio = false;
            return TracksSectionType.Unknown;
        }

        /// <summary>
        /// Tries three stages in a fixed order, and the first match wins. First an exact genre
        /// lookup, then kind together with detail, then words inside kind. Input that matches
        /// nothing, including all-null input, ends at MediaGroup.Unknown. Moving a stage
        /// changes the result for tags that would match more than one stage.
        /// </summary>
        public static MediaGroup Classify(string kind, string genre, string detail)
        {
            // A null or empty genre skips this stage entirely. A genre that is present but not in
            // the table also falls through instead of returning Unknown, so kind and detail still
            // get their chance.
            if (!string.IsNullOrEmpty(genre))
            {
                string genreKey = genre;
                if (genreKey != null)
                {
                    // The genre table is built only when this stage first runs with a non-empty
                    // genre. The map is filled in a local and stored in the static field only
                    // after all entries are added, so, from this thread, the field is either null
                    // or holds the complete map.
                    if (MediaClassifierTables.GenreIndex == null)
                    {
                        // The capacity of 165 equals the entry count, indices 0 through 164. The
                        // dictionary uses the default string comparer, so a genre must match a key
                        // exactly, with the same letter case, unlike the case-insensitive
                        // extension checks above. Add throws ArgumentException on a repeated key,
                        // so every StringTable text used here must be distinct.
                        var map = new Dictionary<string, int>(165);
                        map.Add(StringTable.Get(7448), 0);
                        map.Add(StringTable.Get(7459), 1);
                        map.Add(StringTable.Get(7470), 2);
                        map.Add(StringTable.Get(7481), 3);
                        map.Add(StringTable.Get(7492), 4);
                        map.Add(StringTable.Get(7503), 5);
                        map.Add(StringTable.Get(7514), 6);
                        map.Add(StringTable.Get(7525), 7);
                        map.Add(StringTable.Get(7536), 8);
                        map.Add(StringTable.Get(7547), 9);
                        map.Add(StringTable.Get(7558), 10);
                        map.Add(StringTable.Get(7569), 11);
                        map.Add(StringTable.Get(7580), 12);
                        map.Add(StringTable.Get(7591), 13);
                        map.Add(StringTable.Get(7602), 14);
                        map.Add(StringTable.Get(7613), 15);
                        map.Add(StringTable.Get(7624), 16);
                        map.Add(StringTable.Get(7635), 17);
                        map.Add(StringTable.Get(7646), 18);
                        map.Add(StringTable.Get(7657), 19);
                        map.Add(StringTable.Get(7668), 20);
                        map.Add(StringTable.Get(7679), 21);
                        map.Add(StringTable.Get(7690), 22);
                        map.Add(StringTable.Get(7701), 23);
                        map.Add(StringTable.Get(7712), 24);
                        map.Add(StringTable.Get(7723), 25);
                        map.Add(StringTable.Get(7734), 26);
                        map.Add(StringTable.Get(7745), 27);
                        map.Add(StringTable.Get(7756), 28);
                        map.Add(StringTable.Get(7767), 29);
                        map.Add(StringTable.Get(7778), 30);
                        map.Add(StringTable.Get(7789), 31);
                        map.Add(StringTable.Get(7800), 32);
                        map.Add(StringTable.Get(7811), 33);
                        map.Add(StringTable.Get(7822), 34);
                        map.Add(StringTable.Get(7833), 35);
                        map.Add(StringTable.Get(7844), 36);
                        map.Add(StringTable.Get(7855), 37);
                        map.Add(StringTable.Get(7866), 38);
                        map.Add(StringTable.Get(7877), 39);
                        map.Add(StringTable.Get(7888), 40);
                        map.Add(StringTable.Get(7899), 41);
                        map.Add(StringTable.Get(7910), 42);
                        map.Add(StringTable.Get(7921), 43);
                        map.Add(StringTable.Get(7932), 44);
                        map.Add(StringTable.Get(7943), 45);
                        map.Add(StringTable.Get(7954), 46);
                        map.Add(StringTable.Get(7965), 47);
                        map.Add(StringTable.Get(7976), 48);
                        map.Add(StringTable.Get(7987), 49);
                        map.Add(StringTable.Get(7998), 50);
                        map.Add(StringTable.Get(8009), 51);
                        map.Add(StringTable.Get(8020), 52);
                        map.Add(StringTable.Get(8031), 53);
                        map.Add(StringTable.Get(8042), 54);
                        map.Add(StringTable.Get(8053), 55);
                        map.Add(StringTable.Get(8064), 56);
                        map.Add(StringTable.Get(8075), 57);
                        map.Add(StringTable.Get(8086), 58);
                        map.Add(StringTable.Get(8097), 59);
                        map.Add(StringTable.Get(8108), 60);
                        map.Add(StringTable.Get(8119), 61);
                        map.Add(StringTable.Get(8130), 62);
                        map.Add(StringTable.Get(8141), 63);
                        map.Add(StringTable.Get(8152), 64);
                        map.Add(StringTable.Get(8163), 65);
                        map.Add(StringTable.Get(8174), 66);
                        map.Add(StringTable.Get(8185), 67);
                        map.Add(StringTable.Get(8196), 68);
                        map.Add(StringTable.Get(8207), 69);
                        map.Add(StringTable.Get(8218), 70);
                        map.Add(StringTable.Get(8229), 71);
                        map.Add(StringTable.Get(8240), 72);
                        map.Add(StringTable.Get(8251), 73);
                        map.Add(StringTable.Get(8262), 74);
                        map.Add(StringTable.Get(8273), 75);
                        map.Add(StringTable.Get(8284), 76);
                        map.Add(StringTable.Get(8295), 77);
                        map.Add(StringTable.Get(8306), 78);
                        map.Add(StringTable.Get(8317), 79);
                        map.Add(StringTable.Get(8328), 80);
                        map.Add(StringTable.Get(8339), 81);
                        map.Add(StringTable.Get(8350), 82);
                        map.Add(StringTable.Get(8361), 83);
                        map.Add(StringTable.Get(8372), 84);
                        map.Add(StringTable.Get(8383), 85);
                        map.Add(StringTable.Get(8394), 86);
                        map.Add(StringTable.Get(8405), 87);
                        map.Add(StringTable.Get(8416), 88);
                        map.Add(StringTable.Get(8427), 89);
                        map.Add(StringTable.Get(8438), 90);
                        map.Add(StringTable.Get(8449), 91);
                        map.Add(StringTable.Get(8460), 92);
                        map.Add(StringTable.Get(8471), 93);
                        map.Add(StringTable.Get(8482), 94);
                        map.Add(StringTable.Get(8493), 95);
                        map.Add(StringTable.Get(8504), 96);
                        map.Add(StringTable.Get(8515), 97);
                        map.Add(StringTable.Get(8526), 98);
                        map.Add(StringTable.Get(8537), 99);
                        map.Add(StringTable.Get(8548), 100);
                        map.Add(StringTable.Get(8559), 101);
                        map.Add(StringTable.Get(8570), 102);
                        map.Add(StringTable.Get(8581), 103);
                        map.Add(StringTable.Get(8592), 104);
                        map.Add(StringTable.Get(8603), 105);
                        map.Add(StringTable.Get(8614), 106);
                        map.Add(StringTable.Get(8625), 107);
                        map.Add(StringTable.Get(8636), 108);
                        map.Add(StringTable.Get(8647), 109);
                        map.Add(StringTable.Get(8658), 110);
                        map.Add(StringTable.Get(8669), 111);
                        map.Add(StringTable.Get(8680), 112);
                        map.Add(StringTable.Get(8691), 113);
                        map.Add(StringTable.Get(8702), 114);
                        map.Add(StringTable.Get(8713), 115);
                        map.Add(StringTable.Get(8724), 116);
                        map.Add(StringTable.Get(8735), 117);
                        map.Add(StringTable.Get(8746), 118);
                        map.Add(StringTable.Get(8757), 119);
                        map.Add(StringTable.Get(8768), 120);
                        map.Add(StringTable.Get(8779), 121);
                        map.Add(StringTable.Get(8790), 122);
                        map.Add(StringTable.Get(8801), 123);
                        map.Add(StringTable.Get(8812), 124);
                        map.Add(StringTable.Get(8823), 125);
                        map.Add(StringTable.Get(8834), 126);
                        map.Add(StringTable.Get(8845), 127);
                        map.Add(StringTable.Get(8856), 128);
                        map.Add(StringTable.Get(8867), 129);
                        map.Add(StringTable.Get(8878), 130);
                        map.Add(StringTable.Get(8889), 131);
                        map.Add(StringTable.Get(8900), 132);
                        map.Add(StringTable.Get(8911), 133);
                        map.Add(StringTable.Get(8922), 134);
                        map.Add(StringTable.Get(8933), 135);
                        map.Add(StringTable.Get(8944), 136);
                        map.Add(StringTable.Get(8955), 137);
                        map.Add(StringTable.Get(8966), 138);
                        map.Add(StringTable.Get(8977), 139);
                        map.Add(StringTable.Get(8988), 140);
                        map.Add(StringTable.Get(8999), 141);
                        map.Add(StringTable.Get(9010), 142);
                        map.Add(StringTable.Get(9021), 143);
                        map.Add(StringTable.Get(9032), 144);
                        map.Add(StringTable.Get(9043), 145);
                        map.Add(StringTable.Get(9054), 146);
                        map.Add(StringTable.Get(9065), 147);
                        map.Add(StringTable.Get(9076), 148);
                        map.Add(StringTable.Get(9087), 149);
                        map.Add(StringTable.Get(9098), 150);
                        map.Add(StringTable.Get(9109), 151);
                        map.Add(StringTable.Get(9120), 152);
                        map.Add(StringTable.Get(9131), 153);
                        map.Add(StringTable.Get(9142), 154);
                        map.Add(StringTable.Get(9153), 155);
                        map.Add(StringTable.Get(9164), 156);
                        map.Add(StringTable.Get(9175), 157);
                        map.Add(StringTable.Get(9186), 158);
                        map.Add(StringTable.Get(9197), 159);
                        map.Add(StringTable.Get(9208), 160);
                        map.Add(StringTable.Get(9219), 161);
                        map.Add(StringTable.Get(9230), 162);
                        map.Add(StringTable.Get(9241), 163);
                        map.Add(StringTable.Get(9252), 164);
                        MediaClassifierTables.GenreIndex = map;
                    }

                    int genreIndex;
                    // When the genre is not a key, genreIndex is not used and control drops to the
                    // kind stage below.
                    if (MediaClassifierTables.GenreIndex.TryGetValue(genreKey, out genreIndex))
                    {
                        // Indices were assigned in consecutive blocks, and each block of case
                        // labels returns one group. Example: a genre stored at index 20 falls in
                        // block 16–25 and returns Group02, index 100 returns Group10, and index
                        // 164 returns Group21. Neighbouring blocks 6–15 and 16–25, 95–97 and
                        // 98–102, and 145–148 and 149–152 give the same group. Every index from 0
                        // to 164 has a case, so a genre found in the map always returns here.
                        switch (genreIndex)
                        {
                        case 0:
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                            return MediaGroup.Group01;
                        case 6:
                        case 7:
                        case 8:
                        case 9:
                        case 10:
                        case 11:
                        case 12:
                        case 13:
                        case 14:
                        case 15:
                            return MediaGroup.Group02;
                        case 16:
                        case 17:
                        case 18:
                        case 19:
                        case 20:
                        case 21:
                        case 22:
                        case 23:
                        case 24:
                        case 25:
                            return MediaGroup.Group02;
                        case 26:
                        case 27:
                        case 28:
                        case 29:
                        case 30:
                        case 31:
                        case 32:
                        case 33:
                        case 34:
                            return MediaGroup.Group03;
                        case 35:
                        case 36:
                        case 37:
                        case 38:
                        case 39:
                        case 40:
                        case 41:
                        case 42:
                        case 43:
                            return MediaGroup.Group04;
                        case 44:
                        case 45:
                        case 46:
                        case 47:
                        case 48:
                        case 49:
                        case 50:
                        case 51:
                        case 52:
                        case 53:
                        case 54:
                        case 55:
                            return MediaGroup.Group05;
                        case 56:
                        case 57:
                        case 58:
                        case 59:
                        case 60:
                        case 61:
                        case 62:
                        case 63:
                        case 64:
                        case 65:
                        case 66:
                        case 67:
                            return MediaGroup.Group06;
                        case 68:
                        case 69:
                        case 70:
                        case 71:
                        case 72:
                        case 73:
                        case 74:
                        case 75:
                        case 76:
                        case 77:
                        case 78:
                        case 79:
                            return MediaGroup.Group07;
                        case 80:
                        case 81:
                        case 82:
                        case 83:
                        case 84:
                        case 85:
                        case 86:
                        case 87:
                        case 88:
                        case 89:
                        case 90:
                        case 91:
                            return MediaGroup.Group08;
                        case 92:
                        case 93:
                        case 94:
                            return MediaGroup.Group09;
                        case 95:
                        case 96:
                        case 97:
                            return MediaGroup.Group10;
                        case 98:
                        case 99:
                        case 100:
                        case 101:
                        case 102:
                            return MediaGroup.Group10;
                        case 103:
                        case 104:
                        case 105:
                        case 106:
                        case 107:
                        case 108:
                        case 109:
                        case 110:
                        case 111:
                            return MediaGroup.Group11;
                        case 112:
                        case 113:
                        case 114:
                        case 115:
                        case 116:
                        case 117:
                        case 118:
                        case 119:
                        case 120:
                            return MediaGroup.Group12;
                        case 121:
                        case 122:
                        case 123:
                        case 124:
                        case 125:
                        case 126:
                        case 127:
                        case 128:
                        case 129:
                        case 130:
                        case 131:
                        case 132:
                            return MediaGroup.Group13;
                        case 133:
                        case 134:
                        case 135:
                        case 136:
                        case 137:
                        case 138:
                        case 139:
                        case 140:
                        case 141:
                        case 142:
                        case 143:
                        case 144:
                            return MediaGroup.Group14;
                        case 145:
                        case 146:
                        case 147:
                        case 148:
                            return MediaGroup.Group15;
                        case 149:
                        case 150:
                        case 151:
                        case 152:
                            return MediaGroup.Group15;
                        case 153:
                        case 154:
                            return MediaGroup.Group16;
                        case 155:
                        case 156:
                            return MediaGroup.Group17;
                        case 157:
                        case 158:
                            return MediaGroup.Group18;
                        case 159:
                        case 160:
                            return MediaGroup.Group19;
                        case 161:
                        case 162:
                            return MediaGroup.Group20;
                        case 163:
                        case 164:
                            return MediaGroup.Group21;
                        }
                    }
                }
            }

            // Stage two needs both kind and detail to be non-empty. If either is missing, only the
            // substring tests on kind below remain. A missing genre and an unmatched genre both
            // arrive here the same way.
            if (!string.IsNullOrEmpty(kind) && !string.IsNullOrEmpty(detail))
            {
                var kindKey = kind;
                if (kindKey != null)
                {
                    // Built lazily like the genre table and stored only after all 21 entries are
                    // added. A call that returned during the genre stage never creates it.
                    if (MediaClassifierTables.KindIndex == null)
                    {
                        // Indices 0 through 20 match the capacity of 21. As with genres, the kind
                        // must equal a key exactly, with the same letter case.
                        var map = new Dictionary<string, int>(21);
                        map.Add(StringTable.Get(9263), 0);
                        map.Add(StringTable.Get(9278), 1);
                        map.Add(StringTable.Get(9293), 2);
                        map.Add(StringTable.Get(9308), 3);
                        map.Add(StringTable.Get(9323), 4);
                        map.Add(StringTable.Get(9338), 5);
                        map.Add(StringTable.Get(9353), 6);
                        map.Add(StringTable.Get(9368), 7);
                        map.Add(StringTable.Get(9383), 8);
                        map.Add(StringTable.Get(9398), 9);
                        map.Add(StringTable.Get(9413), 10);
                        map.Add(StringTable.Get(9432), 11);
                        map.Add(StringTable.Get(9451), 12);
                        map.Add(StringTable.Get(9470), 13);
                        map.Add(StringTable.Get(9489), 14);
                        map.Add(StringTable.Get(9508), 15);
                        map.Add(StringTable.Get(9527), 16);
                        map.Add(StringTable.Get(9546), 17);
                        map.Add(StringTable.Get(9565), 18);
                        map.Add(StringTable.Get(9580), 19);
                        map.Add(StringTable.Get(9595), 20);
                        MediaClassifierTables.KindIndex = map;
                    }

                    int kindIndex;
                    // Every index from 0 to 20 has a returning case, so a kind found here always
                    // ends the method. Only a kind missing from this table goes on to the
                    // substring tests.
                    if (MediaClassifierTables.KindIndex.TryGetValue(kindKey, out kindIndex))
                    {
                        switch (kindIndex)
                        {
                        // Kinds at index 0 and 1 both return Group01 without reading detail.
                        case 0:
                            return MediaGroup.Group01;
                        case 1:
                            return MediaGroup.Group01;
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                        case 6:
                        case 7:
                        case 8:
                            // For indices 2 through 8, detail must equal the StringTable.Get(9610)
                            // text. String == is ordinal and case-sensitive, so any other casing
                            // or surrounding text gives Group22 instead of Group02.
                            if (detail == StringTable.Get(9610))
                                return MediaGroup.Group02;
                            else
                                return MediaGroup.Group22;
                        case 9:
                            // Index 9 uses a looser test than 2–8: detail is lowercased and
                            // searched for the same text anywhere inside it, using IndexOf with
                            // its default culture-sensitive comparison. Example: a detail holding
                            // that text inside a longer phrase gives Group07 here, where indices
                            // 2–8 would give Group22.
                            if (detail.ToLower().IndexOf(StringTable.Get(9610)) > -1)
                                return MediaGroup.Group07;
                            else
                                return MediaGroup.Group08;
                        // Indices 10, 11 and 12 return fixed groups and ignore detail.
                        case 10:
                            return MediaGroup.Group09;
                        case 11:
                            return MediaGroup.Group10;
                        case 12:
                            return MediaGroup.Group23;
                        case 13:
                            // Indices 13 and 14 share one mapping: an exact, case-sensitive
                            // equality on detail gives Group11, and anything else gives Group12.
                            if (detail == StringTable.Get(9610))
                                return MediaGroup.Group11;
                            else
                                return MediaGroup.Group12;
                        case 14:
                            if (detail == StringTable.Get(9610))
                                return MediaGroup.Group11;
                            else
                                return MediaGroup.Group12;
                        case 15:
                            // Index 15 uses the same exact test but returns the pair Group13 and
                            // Group14.
                            if (detail == StringTable.Get(9610))
                                return MediaGroup.Group13;
                            else
                                return MediaGroup.Group14;
                        case 16:
                        case 17:
                            // Indices 16 and 17 use the lowercase substring test, like index 9:
                            // found gives Group24, otherwise Group25.
                            if (detail.ToLower().IndexOf(StringTable.Get(9610)) > -1)
                                return MediaGroup.Group24;
                            else
                                return MediaGroup.Group25;
                        // Indices 18, 19 and 20 return fixed groups without reading detail.
                        case 18:
                            return MediaGroup.Group26;
                        case 19:
                            return MediaGroup.Group27;
                        case 20:
                            return MediaGroup.Group28;
                        }
                    }
                }
            }

            // Runs for any non-null kind, including one that stage two skipped because detail was
            // empty and one not found in KindIndex. The kind is lowercased for each test and the
            // three texts are tried in order, so a kind containing both the first and second text
            // returns Group05.
            if (kind != null)
            {
                if (kind.ToLower().IndexOf(StringTable.Get(9621)) > -1)
                    return MediaGroup.Group05;
                else if (kind.ToLower().IndexOf(StringTable.Get(9630)) > -1)
                    return MediaGroup.Group24;
                else if (kind.ToLower().IndexOf(StringTable.Get(9643)) > -1)
                    return MediaGroup.Group16;
            }
            // Reached when no genre or kind-table match returned, and kind is null or contains
            // none of the three texts. Example: a genre missing from GenreIndex, a kind missing
            // from KindIndex, and no substring hit all end here.
            return MediaGroup.Unknown;
        }
    }
}
