/*
 * Shows a fixed hint text centered horizontally at the bottom with a margin of 10, and turns hit
 * testing off so mouse input passes through.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZaldeZa
{
    /// <summary>
    /// 无剧集时的引导封面，不挡住页面上的按钮
    /// </summary>
    public class OnlineMedia_Cover : UserControl
    {
        public OnlineMedia_Cover()
        {
            IsHitTestVisible = false;
            Content = new TextBlock
            {
                Text = "在浏览器中打开视频网站，播放视频时点击插件按钮，剧集即显示在这里",
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(10),
            };
        }
    }
}
