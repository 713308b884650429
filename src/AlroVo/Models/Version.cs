namespace AlroVo.Models
{
    /// <summary>The first two parts of a version number.</summary>
    public class Version
    {
        public int Major { get; set; }
        public int Minor { get; set; }
    }
}
