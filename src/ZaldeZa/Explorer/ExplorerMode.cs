using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Threading;

namespace ZaldeZa.Explorer
{
    /// <summary>
    /// 已安装的浏览器列表与当前浏览器
    /// </summary>
    public class ExplorerMode
    {
        private readonly Dispatcher dispatcher;

        public ObservableCollection<AbsExplorer> Explorers { get; private set; }

        public AbsExplorer Current { get; set; }

        public ExplorerMode(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
            Explorers = new ObservableCollection<AbsExplorer>();
            new Thread(Check) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 检查各浏览器，已安装的加入列表；当前浏览器为保存的 "Browser"，未保存时为最先找到的
        /// </summary>
        private void Check()
        {
            string saved = new ZaldeZa.DB.Config().get("Browser");
            AbsExplorer[] all = { new ExplorerIE(), new Explorer360(), new Explorer360Chrome(), new ExplorerLieBao() };
            foreach (AbsExplorer explorer in all)
            {
                explorer.Check(found => dispatcher.BeginInvoke(new System.Action(() =>
                {
                    Explorers.Add(found);
                    if (Current == null || found.Key == saved)
                    {
                        Current = found;
                    }
                })));
            }
        }

        public void Broswer(string url)
        {
            if (Current != null)
            {
                Current.Browser(url);
            }
        }
    }
}
