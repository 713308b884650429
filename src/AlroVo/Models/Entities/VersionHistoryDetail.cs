namespace AlroVo.Models.Entities
{
    /// <summary>One line of what is new in a version, such as "Fixed: ...".</summary>
    public class VersionHistoryDetail
    {
        public string RevisionType { get; set; }
        public string Description { get; set; }
    }
}
