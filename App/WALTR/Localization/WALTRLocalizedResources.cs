/*
 * Supplies fixed English unit labels for byte-count formatting through IBytesCountResources, with
 * a short and a full form for GB, MB, KB and B plus a zero-size text. Current is one shared
 * instance created when the type initializes. The constructor is public, so other instances can be
 * made, but they behave identically because every value is a constant literal.
 */
namespace WALTR.Localization
{
    public sealed class WALTRLocalizedResources : Common.Core.ConverterPrimitives.IBytesCountResources
    {
        private static readonly WALTRLocalizedResources _current = new WALTRLocalizedResources();
        public static WALTRLocalizedResources Current
        {
            get
            {
                return _current;
            }
        }
        public WALTRLocalizedResources()
        {
        }
        public string Gb
        {
            get
            {
                // These are literal strings and are not looked up per culture.
                return "GB";
            }
        }
        public string GbFull
        {
            get
            {
                return "Gigabytes";
            }
        }
        public string Mb
        {
            get
            {
                return "MB";
            }
        }
        public string MbFull
        {
            get
            {
                return "Megabytes";
            }
        }
        public string Kb
        {
            get
            {
                return "KB";
            }
        }
        public string KbFull
        {
            get
            {
                return "Kilobytes";
            }
        }
        public string B
        {
            get
            {
                return "B";
            }
        }
        public string BFull
        {
            get
            {
                return "Bytes";
            }
        }
        public string ZeroBytesCount
        {
            get
            {
                // A zero size is shown in megabytes rather than bytes, matching the full form "0
                // Megabytes" below.
                return "0 MB";
            }
        }
        public string ZeroBytesCountFull
        {
            get
            {
                return "0 Megabytes";
            }
        }
    }
}
