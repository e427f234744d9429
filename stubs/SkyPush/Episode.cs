// Stand-in for the online parse service's episode record (SkyPush.Episode): one playable item of a parsed list.
namespace SkyPush
{
    public class Episode
    {
        public string url { get; set; }
        public string name { get; set; }
        public string episodename { get; set; }
    }
}
