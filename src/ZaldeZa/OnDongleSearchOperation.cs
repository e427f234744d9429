namespace ZaldeZa
{
    /// <summary>
    /// 设备搜索页的操作
    /// </summary>
    public interface OnDongleSearchOperation
    {
    }
}
