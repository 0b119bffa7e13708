using System.Globalization;

namespace Common.Core.ConverterPrimitives
{
    /// <summary>
    /// The unit names a program shows byte counts with.
    /// </summary>
    public interface IBytesCountResources
    {
        string Gb { get; }
        string GbFull { get; }
        string Mb { get; }
        string MbFull { get; }
        string Kb { get; }
        string KbFull { get; }
        string B { get; }
        string BFull { get; }
        string ZeroBytesCount { get; }
        string ZeroBytesCountFull { get; }
    }

    public static class BytesCountToStringConverterPrimitive
    {
        /// <summary>
        /// A byte count as text in the largest unit that fits (1 KB = 1024 B), e.g. "1.5 GB"; short or full unit
        /// names; wholeNumbers drops the fraction; a count of zero or less gives the zero text.
        /// </summary>
        public static string SafeConvert(long bytesCount, IBytesCountResources resources, bool shortNames, bool wholeNumbers)
        {
            if (bytesCount <= 0)
                return shortNames ? resources.ZeroBytesCount : resources.ZeroBytesCountFull;
            string[] units = shortNames
                ? new[] { resources.B, resources.Kb, resources.Mb, resources.Gb }
                : new[] { resources.BFull, resources.KbFull, resources.MbFull, resources.GbFull };
            double value = bytesCount;
            int unit = 0;
            while (value >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            string number = value.ToString(wholeNumbers || unit == 0 ? "0" : "0.#", CultureInfo.CurrentCulture);
            return number + " " + units[unit];
        }
    }
}
