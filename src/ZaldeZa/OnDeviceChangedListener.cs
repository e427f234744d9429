namespace ZaldeZa
{
    /// <summary>
    /// 当前连接设备变化时通知页面
    /// </summary>
    public interface OnDeviceChangedListener
    {
        void OnDeviceChanged(TransformDevice newdevice);
    }
}
