using System.Collections.Generic;
using AlroVo.Models.Entities;

namespace AlroVo.Models
{
    /// <summary>
    /// One program version as the update server's version file describes it; XmlHelper reads a
    /// list of these with XmlSerializer.
    /// </summary>
    public class VersionHistory
    {
        public Version Version { get; set; }
        public Revision Revision { get; set; }
        public bool IsActive { get; set; }
        /// <summary>Where ProgramUpdater downloads the version from.</summary>
        public string Url { get; set; }
        /// <summary>Extra arguments handed to ProgramUpdater.</summary>
        public string Arguments { get; set; }
        public List<VersionHistoryDetail> VersionHistoryDetails { get; set; } = new List<VersionHistoryDetail>();
    }
}
