/*
 * Turns clicks on a panel of remote-control buttons into text commands for a TV. Each button hands
 * a command name to the shared sender returned by TvCommandSender.GetInstance. SetCurrentDevice
 * points that sender at a device's IP and WeiXinType, so later commands go to the chosen TV.
 */
using Coocaa;
using ZaldeZa;
using System.Windows;
using System.Windows.Controls;

namespace LocalMedia
{
    /// <summary>
    /// TvController.xaml 的交互逻辑
    /// </summary>
    public partial class TvController : UserControl
    {
        /// <summary>
        /// Shared sender fetched once in the constructor; every button hands its command to it
        /// through AddCommand instead of sending it here.
        /// </summary>
        private AbsCommandSender CmdService;

        public TvController()
        {
            InitializeComponent();

            CmdService = TvCommandSender.GetInstance();

            #region 各种按钮的响应

            this.left.Click += (s, e) =>
            {
                SendCmd(TvCmd.Left);
            };

            this.right.Click += (s, e) =>
            {
                SendCmd(TvCmd.Right);
            };
            this.up.Click += (s, e) =>
            {
                SendCmd(TvCmd.Up);
            };
            this.down.Click += (s, e) =>
            {
                SendCmd(TvCmd.Down);
            };

            this.ok.Click += (s, e) =>
            {
                SendCmd(TvCmd.Ok);
            };
            this.back.Click += (s, e) =>
            {
                // Back is sent as the literal text "return" rather than as the name of a TvCmd
                // member.
                SendCmd("return");
            };
            this.menu.Click += (s, e) =>
            {
                SendCmd(TvCmd.Menu);
            };
            this.home.Click += (s, e) =>
            {
                SendCmd(TvCmd.Home);
            };
            this.add.Click += (s, e) =>
            {
                SendCmd(TvCmd.VolumeIncrease);
            };
            this.minus.Click += (s, e) =>
            {
                SendCmd(TvCmd.VolumeDecrease);
            };
            #endregion

            this.Loaded += (s, e) =>
            {
            };
        }



        private void SendCmd(string cmd)
        {
            CmdService.AddCommand(cmd);
        }

        /// <summary>
        /// The enum member's name becomes the command text, so TvCmd.Left is sent as "Left";
        /// renaming a member changes what goes out.
        /// </summary>
        private void SendCmd(TvCmd tvCmd)
        {
            SendCmd(tvCmd.ToString());
        }



        public void SetCurrentDevice(TransformDevice newdevice)
        {
            // A null device is ignored, so the sender keeps its previous IP and type.
            if (newdevice != null)
            {
                CmdService.IP = newdevice.IP;
                CmdService.WinXinType = newdevice.WeiXinType;
            }
        }
    }
}
