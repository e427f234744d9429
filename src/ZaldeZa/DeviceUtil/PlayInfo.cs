namespace ZaldeZa.DeviceUtil
{
    /// <summary>
    /// 设备播放状态
    /// </summary>
    public class PlayInfo
    {
        public int CurrentTime { get; set; }
        public int Duration { get; set; }
        public int Volume { get; set; }
        public bool IsPlaying { get; set; }
        public bool IsPaused { get; set; }
        public byte MediaType { get; set; }
    }

    public delegate void OnPlayerNotifyInfo(PlayInfo info);

    public delegate void OnConnectNotifyInfo(TransformDevice dev, string info, bool isConnected);

    public delegate void OnPlayerNotifyCurrentInfo(int current, int duration);

    public delegate void OnQualityNotifyInfo(int currentHD, int sourcecount, int[] supported);

    public delegate void OnResourceNotifyInfo(int currentseries, int totalseries, string url);

    public delegate void OnExpansionNotifyInfo();
}
