/*
 * String labels naming the two push targets: main screen and extended screen.
 */
namespace ZaldeZa.Utils
{
    public class UserTransformScreenType
    {
        public const string MainScreen          = "推送主屏";
        public const string ExtendScreen        = "推送扩展屏";
    }
}
