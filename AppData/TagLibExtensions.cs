using System;
using TagLib;

namespace App.Data
{
    /// <summary>
    /// The two TagLib members TrackInfo reads that the TagLibSharp package lacks.
    /// </summary>
    internal static class TagLibExtensions
    {
        extension(Tag tag)
        {
            // TrackInfo passes it on to CleanTagString, which does not use it.
            public StringType StringsEncoding
            {
                get { return StringType.UTF16; }
            }
        }

        extension(ByteVector)
        {
            /// <summary>
            /// The share of letters and digits in the text, in percent (0 for empty text);
            /// with countWhiteSpace, white space counts as alphanumeric too.
            /// </summary>
            public static double GetAlphaNumericPercentage(string text, bool countWhiteSpace)
            {
                if (string.IsNullOrEmpty(text))
                    return 0;
                int count = 0;
                foreach (char c in text)
                {
                    if (char.IsLetterOrDigit(c) || (countWhiteSpace && char.IsWhiteSpace(c)))
                        count++;
                }
                return count * 100.0 / text.Length;
            }
        }
    }
}
