namespace App
{
    /// <summary>
    /// Event data with an unsigned byte count and a file name; the class and both properties are
    /// internal, so code outside this assembly cannot read them even through a public event.
    /// </summary>
    internal sealed class UploadProgressEventArgs : System.EventArgs
    {
        private ulong writedBytesPortion;
        private string processedFileName;
        public UploadProgressEventArgs() : base()
        {
        }
        internal ulong WritedBytesPortion
        {
            get
            {
                return writedBytesPortion;
            }
            set
            {
                writedBytesPortion = value;
            }
        }
        internal string ProcessedFileName
        {
            get
            {
                return processedFileName;
            }
            set
            {
                processedFileName = value;
            }
        }
    }
}
