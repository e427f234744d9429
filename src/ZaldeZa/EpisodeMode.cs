namespace ZaldeZa
{
    /// <summary>
    /// 历史记录项
    /// </summary>
    public class EpisodeMode
    {
        public string Name { get; set; }
    }
}
