using System.Windows.Controls;

namespace ZaldeZa
{
    /// <summary>
    /// 设备搜索页
    /// </summary>
    public partial class DonglesearchItem : UserControl
    {
        public DonglesearchItem()
        {
            InitializeComponent();
        }
    }
}
