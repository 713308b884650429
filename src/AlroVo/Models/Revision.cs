namespace AlroVo.Models
{
    /// <summary>The last two parts of a version number.</summary>
    public class Revision
    {
        public int Major { get; set; }
        public int Minor { get; set; }
    }
}
