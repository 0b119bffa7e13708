/*
 * Describes a device error by its source, detail and numeric code. It can be built from those
 * three parts, in which case BuildMessage joins them into the message. It can also be built from a
 * message string, which is parsed back into the parts with a pattern taken from the string table.
 */
using System;
using System.Text.RegularExpressions;

namespace App.Data
{
    /// <summary>
    /// Исключение устройства с источником, описанием и кодом ошибки
    /// </summary>
    public sealed class ParsedDeviceException : DirectoryNode
    {
        private string detail;
        private string source;
        private uint code;

        public ParsedDeviceException()
        {
        }

        public ParsedDeviceException(string detail, string source, uint code)
            : base(ParsedDeviceException.BuildMessage(detail, source, code))
        {
            this.detail = detail;
            this.source = source;
            this.code = code;
        }

        public ParsedDeviceException(string message) : base(message)
        {
            // A null or empty message leaves source and detail null and code 0.
            if (!string.IsNullOrEmpty(message))
            {
                Regex regex = new Regex(StringTable.Get(25490));
                Match match = regex.Match(message);
                if (match.Success)
                {
                    // Group 1 fills source, group 2 detail and group 3 code, and a group that did
                    // not match leaves its field at the default. If group 3 is not a valid uint,
                    // uint.Parse throws from the constructor.
                    if (match.Groups[1].Success)
                        this.source = match.Groups[1].Value;

                    if (match.Groups[2].Success)
                        this.detail = match.Groups[2].Value;

                    if (match.Groups[3].Success)
                        this.code = uint.Parse(match.Groups[3].Value);
                }
                else
                    this.detail = message;
            }
        }
        
        public string Detail => detail;
        public string Source => source;
        public uint Code => code;
        protected override string GetDefaultName() => StringTable.Get(25384);

        internal static string BuildMessage(string detail, string source, uint code)
        {
            bool bSourceNull = source == null;
            bool bDetailNull = detail == null;
            // A code of 0 counts as no code, so no code suffix is appended.
            bool bNoCode = code == 0;
            bool bDetailEqualsSource = String.Equals(source, detail, StringComparison.OrdinalIgnoreCase);

            // If both are null the result is null whatever the code. If detail is null or equals
            // source ignoring case, for example "USB" and "usb", only source is kept.
            if (bDetailNull && bSourceNull)
                return null;
            else if (bDetailNull || bDetailEqualsSource)
                return source + (bNoCode ? "" : StringTable.Get(25475) + code + StringTable.Get(25480));
            else if (bSourceNull)
                return detail + (bNoCode ? "" : StringTable.Get(25475) + code + StringTable.Get(25480));
            else
                return source + StringTable.Get(25483) + detail + (bNoCode ? "" : StringTable.Get(25475) + code + StringTable.Get(25480));
        }
    }
}
