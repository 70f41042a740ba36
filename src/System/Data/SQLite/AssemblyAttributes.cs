using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace System.Data.SQLite
{
    /// <summary>
    /// The source identifier for the compilation of the managed System.Data.SQLite
    /// assembly (i.e. the one that does not include the native SQLite library code).
    /// As needed, this is a raw SHA1 hash value (i.e. not a formatted string literal)
    /// for the fossil source code repository from which it was built.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false), ComVisible(false)]
    public sealed class AssemblySourceIdAttribute : Attribute
    {
        /// <summary>
        /// Stores the constructor argument as given; it is not checked or parsed.
        /// </summary>
        private string sourceId;
        public AssemblySourceIdAttribute(string value) { this.sourceId = value; }
        public string SourceId { get { return sourceId; } }
    }

    /// <summary>
    /// The timestamp for the check-in corresponding to the version of the native
    /// SQLite library being compiled into one of the System.Data.SQLite assemblies.
    /// As needed, this is a timestamp in Zulu (i.e. GMT) timezone.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false), ComVisible(false)]
    public sealed class AssemblySourceTimeStampAttribute : Attribute
    {
        /// <summary>
        /// Held as a plain string and never parsed into a date, so a malformed value goes unnoticed
        /// until a reader interprets it.
        /// </summary>
        private string sourceTimeStamp;
        public AssemblySourceTimeStampAttribute(string value) { this.sourceTimeStamp = value; }
        public string SourceTimeStamp { get { return sourceTimeStamp; } }
    }
}
