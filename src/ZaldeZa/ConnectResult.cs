namespace ZaldeZa
{
    /// <summary>
    /// 连接结果
    /// </summary>
    public enum ConnectResult
    {
        init,
        success,
        failed,
        nopassword,
        notfound,
        error,
        timeout
    }
}
