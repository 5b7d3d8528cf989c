/*
 * Describes one release: its date, which defaults to when the object was made, a growing text of
 * changes, and a version number that alone forms the string form.
 */
using System;
using System.Text;

namespace WellaVia.Utilities.Tools
{
    public sealed class PrirelinVersionInfo
    {
        public DateTime ReleaseDate { get; set; } = DateTime.Now;

        public StringBuilder UpdateDetails { get; set; } = new StringBuilder();

        public PrirelinSystemVersion VersionNum { get; set; } = new PrirelinSystemVersion(1, 0, 0);

        public override string ToString()
        {
            return this.VersionNum.ToString();
        }
    }
}   
