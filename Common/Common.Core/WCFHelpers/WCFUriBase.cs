namespace Common.Core.WCFHelpers
{
    /// <summary>
    /// The address of a program's local single-instance channel: one per domain, program, user, service and
    /// suffix. The channel is a named pipe (.NET has no WCF host); <see cref="PipeName"/> is its name.
    /// </summary>
    public abstract class WCFUriBase
    {
        public abstract string Domain { get; set; }

        public abstract string BaseUriStaticPart { get; set; }

        public string UserName { get; set; }

        public string ServiceAddr { get; set; }

        public string Suffix { get; set; }

        /// <summary>The pipe name: the parts of the address joined by dots.</summary>
        public string PipeName
        {
            get { return string.Join(".", Domain, BaseUriStaticPart, UserName, ServiceAddr, Suffix); }
        }

        public override string ToString()
        {
            return string.Format("net.pipe://localhost/{0}/{1}/{2}/{3}/{4}", Domain, BaseUriStaticPart, UserName, ServiceAddr, Suffix);
        }
    }
}
