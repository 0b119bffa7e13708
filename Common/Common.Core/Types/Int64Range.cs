using System;

namespace Common.Core.Types
{
    /// <summary>
    /// A half-open range of positions, [From, To).
    /// </summary>
    public struct Int64Range
    {
        public Int64Range(long from, long to)
        {
            From = from;
            To = to;
        }

        public long From { get; }
        public long To { get; }
        public long Length { get { return To - From; } }

        public static Int64Range FromRange(Int64Range range)
        {
            return new Int64Range(range.From, range.To);
        }

        public bool Contains(long position)
        {
            return position >= From && position < To;
        }

        public bool Overlaps(Int64Range other)
        {
            return From < other.To && other.From < To;
        }

        public bool OverlapsOrIsTangential(Int64Range other)
        {
            return From <= other.To && other.From <= To;
        }

        public Int64Range Union(Int64Range other)
        {
            return new Int64Range(Math.Min(From, other.From), Math.Max(To, other.To));
        }

        /// <summary>
        /// The parts of the range before and from <paramref name="position"/>; only one part when it lies outside.
        /// </summary>
        public Int64Range[] Split(long position)
        {
            if (position <= From || position >= To)
            {
                return new[] { this };
            }
            return new[] { new Int64Range(From, position), new Int64Range(position, To) };
        }
    }
}
