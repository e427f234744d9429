/*
 * A WPF control that takes a video page URL, turns it into an episode list, and pushes the chosen
 * episode to the connected device while showing that device's playback state. OnNewUrl hands the
 * URL to a UrlParseThread. Its callback saves the list to the history database, binds it to
 * episodeListBox and pushes the current episode. When the device is not a TV, events from the
 * SkyControl singleton report play state, position, quality and current resource, and UI changes
 * from them are posted to the dispatcher. Database and device calls run on short-lived threads so
 * the UI thread never waits on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SkyPush;
using System.Threading;
using System.Diagnostics;
using Newtonsoft.Json;
using System.Windows.Data;
using ZaldeZa.Explorer;
using System.Collections.ObjectModel;
using USBClassLibrary;

namespace ZaldeZa
{
    /// <summary>
    /// OnlineMedia.xaml 的交互逻辑
    /// </summary>
    public partial class OnlineMedia : UserControl, OnDeviceChangedListener
    {
        #region members

        /// <summary>
        /// Holds the title and episode items bound to episodeListBox. It stays null until
        /// InitEpisodeViewMode runs, either from Loaded or from restoring the latest history record
        /// in OnNewUrl.
        /// </summary>
        private EpisodeViewMode episodeViewMode;
        /// <summary>
        /// Backing field for MediaPlayingType. It starts at 0 and is later set from the media type
        /// in player notifications.
        /// </summary>
        byte _MediaPlayingType = 0;
        /// <summary>
        /// The setter acts only on a real change and then re-evaluates the control bar, so repeated
        /// notifications with the same type cost nothing.
        /// </summary>
        private byte MediaPlayingType
        {
            get
            {
                return _MediaPlayingType;
            }
            set
            {
                if (_MediaPlayingType != value)
                { _MediaPlayingType = value; ControlBarVisibilityChange(); }
            }
        }

        /// <summary>
        /// The audio/video bar shows only while IsPlaying is true and the type is 48 or 52, and the
        /// slider is seekable only for 48. For example, playing with type 52 shows the bar with a
        /// disabled slider, and any other type hides the bar.
        /// </summary>
        private void ControlBarVisibilityChange()
        {
            if (IsPlaying && (48 == MediaPlayingType || 52 == MediaPlayingType))
            {
                Audio_Video_Control.Visibility = System.Windows.Visibility.Visible;
                this.progress.IsEnabled = (48 == MediaPlayingType);
            }
            else
            {
                Audio_Video_Control.Visibility = System.Windows.Visibility.Hidden;
            }
        }


        bool isPlaying = false;

        /// <summary>
        /// A change swaps the play button to the pause style while playing, enables the slider and
        /// resets it to 0. The enable step comes before ControlBarVisibilityChange so that the
        /// type-based IsEnabled set there wins while the bar is visible.
        /// </summary>
        bool IsPlaying
        {
            get
            {
                return isPlaying;
            }
            set
            {
                if (isPlaying != value)
                {
                    isPlaying = value;
                    System.Windows.Style style = (isPlaying ? this.Resources["pause"] : this.Resources["play"]) as System.Windows.Style;
                    play.Style = style;
                    progress.IsEnabled = isPlaying;
                    progress.Value = 0;
                    ControlBarVisibilityChange();
                }
            }
        }

        bool isPaused = false;
        /// <summary>
        /// Puts the play style back while paused and the pause style otherwise. Both this setter
        /// and IsPlaying write play.Style, so whichever changed last decides the icon.
        /// </summary>
        bool IsPaused
        {
            get
            {
                return isPaused;
            }
            set
            {
                if (isPaused != value)
                {
                    isPaused = value;
                    Style style = (isPaused ? this.Resources["play"] : this.Resources["pause"]) as System.Windows.Style;
                    play.Style = style;
                }
            }
        }

        /// <summary>
        /// Set by a mouse press on HistoryList so that the next SelectionChanged knows the user
        /// picked the item and closes the history popup.
        /// </summary>
        bool isFromUser = false;
        LocalPopupViewMode localPopupViewMode;

        /// <summary>
        /// Number of upcoming position reports that SetProgress drops. A seek sets it to 3, and
        /// each dropped report lowers it by one.
        /// </summary>
        volatile int IsSeek = 0;

        /// <summary>
        /// Chooses how Start opens web pages. It is also the DataContext of ExplorerPanel.
        /// </summary>
        public ExplorerMode explorerMode { get; set; }
        #endregion

        /// <summary>
        /// Wires every UI handler and creates explorerMode. Device events are subscribed later,
        /// from Loaded or OnDeviceChanged, not here.
        /// </summary>
        public OnlineMedia()
        {
            InitializeComponent();

            this.Unloaded += new RoutedEventHandler(OnlineMedia_Unloaded);
            this.Loaded += new RoutedEventHandler(OnlineMedia_Loaded);

            episodeListBox.SelectionChanged += episodeListBox_SelectionChanged;
            episodeListBox.SourceUpdated += new EventHandler<DataTransferEventArgs>(episodeListBox_SourceUpdated);
            episodeListBox.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(episodeListBox_PreviewMouseLeftButtonDown);

            progress.ValueChanged += new RoutedPropertyChangedEventHandler<double>(progress_ValueChanged);
            volume_progress.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(volume_progress_ValueChanged);
            progress.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(progress_PreviewMouseLeftButtonUp);


            pre.Click += new RoutedEventHandler(pre_Click);
            next.Click += new RoutedEventHandler(next_Click);
            play.Click += new RoutedEventHandler(play_Click);
            stop.Click += new RoutedEventHandler(stop_Click);
            history_tab.Click += new RoutedEventHandler(history_tab_Click);
            LocalPopup.Closed += new EventHandler(LocalPopup_Closed);
            HistoryList.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(HistoryList_PreviewMouseLeftButtonDown);
            HistoryList.SelectionChanged += new SelectionChangedEventHandler(HistoryList_SelectionChanged);

            youkuBtn.Click += new RoutedEventHandler(youkuBtn_Click);
            iqiyiBtn.Click += new RoutedEventHandler(iqiyiBtn_Click);
            letvBtn.Click += new RoutedEventHandler(letvBtn_Click);
            sohuBtn.Click += new RoutedEventHandler(sohuBtn_Click);
            tudouBtn.Click += new RoutedEventHandler(tudouBtn_Click);
            tencent.Click += new RoutedEventHandler(tencent_Click);


            VideoQualitySetting.Click += new RoutedEventHandler(VideoQualitySetting_Click);
            SuperQuality.Click += new RoutedEventHandler(SuperQuality_click);
            HighQuality.Click += new RoutedEventHandler(HighQuality_Click);
            NormalQuality.Click += new RoutedEventHandler(NormalQuality_Click);


            explorerMode = new ExplorerMode(this.Dispatcher);


            this.ExplorerPanel.DataContext = explorerMode;

            // Hovering the explorer thumb opens the chooser popup instead of a plain tooltip.
            this.ExplorerThumb.ToolTipOpening += (s, e) =>
            {
                this.ExplorerPopup.IsOpen = true;
            };

            // A null selection, such as a cleared one, is ignored. Otherwise the chosen explorer
            // becomes current, the popup closes, and its Key is saved under "Browser" on a
            // background thread so the UI does not wait on the database.
            ExplorerListBox.SelectionChanged += (s, e) =>
                {
                    ZaldeZa.Explorer.AbsExplorer selected = ExplorerListBox.SelectedItem as ZaldeZa.Explorer.AbsExplorer;
                    if (selected == null)
                    {
                        return;
                    }
                    explorerMode.Current = selected;
                    ExplorerPopup.IsOpen = false;
                    new Thread(() =>
                    {
                        string key = selected.Key;
                        ZaldeZa.DB.Config db = new ZaldeZa.DB.Config();
                        db.set("Browser", key);
                    })
                    { IsBackground = true }.Start();
                };
        }

        #region 画质

        /// <summary>
        /// The integer values match those in quality notifications and those sent to ChangeSource.
        /// NONE is only the starting state and has no radio button.
        /// </summary>
        private enum VideoQuelity
        {
            标清 = 0,
            高清 = 1,
            超清 = 2,
            NONE = 3,
        }

        /// <summary>
        /// Starts at NONE so the first real quality from the device always passes the change check
        /// in the VQ setter.
        /// </summary>
        VideoQuelity _vq = VideoQuelity.NONE;
        /// <summary>
        /// On a change, the setter puts the enum name on the quality button and checks the matching
        /// radio button.
        /// </summary>
        VideoQuelity VQ
        {
            set
            {
                if (_vq != value)
                {
                    _vq = value;
                    this.VideoQualitySetting.Content = _vq.ToString();
                    SetQualityRadioChecked();
                }
            }
            get
            {
                return _vq;
            }
        }
        /// <summary>
        /// Uses a synchronous Invoke onto the UI thread. Each quality radio that is not Collapsed
        /// is first set to Hidden, and then only the qualities listed in supportedQuality are made
        /// visible; collapsed radios stay collapsed and values outside 0 to 2 are skipped. Example:
        /// supportedQuality {0,2} with currentHD 2 shows NormalQuality and SuperQuality, hides
        /// HighQuality, and checks SuperQuality through VQ.
        /// </summary>
        private void SkyControl_OnQualityNotifyInfo(int currentHD, int sourcecount, int[] supportedQuality)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (Visibility.Collapsed != SuperQuality.Visibility)
                {
                    SuperQuality.Visibility = System.Windows.Visibility.Hidden;
                }
                if (Visibility.Collapsed != NormalQuality.Visibility)
                {
                    NormalQuality.Visibility = System.Windows.Visibility.Hidden;
                }
                if (Visibility.Collapsed != HighQuality.Visibility)
                {
                    HighQuality.Visibility = System.Windows.Visibility.Hidden;
                }
                foreach (int intQuality in supportedQuality)
                {
                    switch ((VideoQuelity)intQuality)
                    {
                        case VideoQuelity.标清:
                            if (System.Windows.Visibility.Visible != NormalQuality.Visibility)
                            {
                                NormalQuality.Visibility = System.Windows.Visibility.Visible;
                            }
                            break;
                        case VideoQuelity.高清:
                            if (System.Windows.Visibility.Visible != HighQuality.Visibility)
                            {
                                HighQuality.Visibility = System.Windows.Visibility.Visible;
                            }
                            break;
                        case VideoQuelity.超清:
                            if (System.Windows.Visibility.Visible != SuperQuality.Visibility)
                            {
                                SuperQuality.Visibility = System.Windows.Visibility.Visible;
                            }
                            break;
                        default:
                            break;
                    }
                }
                this.VQ = (VideoQuelity)currentHD;
            }));
        }

        /// <summary>
        /// Checks only the radio for the current _vq and never unchecks the others. NONE or any
        /// undefined value leaves the radios unchanged.
        /// </summary>
        private void SetQualityRadioChecked()
        {
            switch (_vq)
            {
                case VideoQuelity.标清:
                    if (NormalQuality.IsChecked != true)
                    {
                        NormalQuality.IsChecked = true;
                    }
                    break;
                case VideoQuelity.高清:
                    if (HighQuality.IsChecked != true)
                    {
                        HighQuality.IsChecked = true;
                    }
                    break;
                case VideoQuelity.超清:
                    if (SuperQuality.IsChecked != true)
                    {
                        SuperQuality.IsChecked = true;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Each quality click closes the popup, records the choice in VQ and asks the device to
        /// switch source.
        /// </summary>
        void NormalQuality_Click(object sender, RoutedEventArgs e)
        {
            HideQualityPopup();
            VQ = VideoQuelity.标清;
            PushVideoQuality();
        }

        void HighQuality_Click(object sender, RoutedEventArgs e)
        {
            HideQualityPopup();
            VQ = VideoQuelity.高清;
            PushVideoQuality();

        }

        void SuperQuality_click(object sender, RoutedEventArgs e)
        {
            HideQualityPopup();
            VQ = VideoQuelity.超清;
            PushVideoQuality();
        }

        /// <summary>
        /// Runs on a foreground thread and reads VQ and IsPlaying there. ChangeSource is sent only
        /// while a SkyControl is subscribed and something is playing.
        /// </summary>
        private void PushVideoQuality()
        {
            new Thread(() =>
            {
                if (SkyControl != null && IsPlaying)
                {
                    SkyControl.ChangeSource((int)VQ);
                }
            }).Start();


        }

        /// <summary>
        /// Closes the quality popup only when it is open.
        /// </summary>
        private void HideQualityPopup()
        {
            if (true == VideoQuelityPopup.IsOpen)
            {
                VideoQuelityPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Opens the quality popup only when it is closed.
        /// </summary>
        void VideoQualitySetting_Click(object sender, RoutedEventArgs e)
        {
            if (false == VideoQuelityPopup.IsOpen)
            {
                VideoQuelityPopup.IsOpen = true;
            }
        }

        /// <summary>
        /// Saves the given quality string under the "quality" key on a background thread.
        /// </summary>
        private void UpdateQualityConfig(string quality)
        {
            new Thread(() =>
            {
                ZaldeZa.DB.Config config = new ZaldeZa.DB.Config();
                config.set("quality", quality);
            })
            {
                IsBackground = true
            }.Start();
        }

        #endregion

        #region Local


        /// <summary>
        /// Opens the selected episode's page through Start. It does nothing when nothing is
        /// selected.
        /// </summary>
        private void EpisodeName_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Episode selectItem = episodeListBox.SelectedItem as Episode;
            if (null != selectItem)
            {
                Start(selectItem.url);
            }
        }

        /// <summary>
        /// Each site button below opens a fixed home page through Start.
        /// </summary>
        void sohuBtn_Click(object sender, RoutedEventArgs e)
        {
            Start("http://tv.sohu.com/");
        }

        void letvBtn_Click(object sender, RoutedEventArgs e)
        {
            Start("http://www.letv.com/");
        }

        void iqiyiBtn_Click(object sender, RoutedEventArgs e)
        {
            Start("http://www.iqiyi.com/");
        }

        void youkuBtn_Click(object sender, RoutedEventArgs e)
        {
            Start("http://www.youku.com/");
        }

        void tencent_Click(object sender, RoutedEventArgs e)
        {
            Start("http://v.qq.com/");
        }

        void tudouBtn_Click(object sender, RoutedEventArgs e)
        {
            Start("http://www.tudou.com/");
        }

        /// <summary>
        /// Opens Internet Explorer only when explorerMode is null, which can happen only if the
        /// public setter clears it. Otherwise the current explorer opens the URL. Any exception is
        /// swallowed, so a failed open gives no feedback.
        /// </summary>
        private void Start(string url)
        {
            try
            {
                if (explorerMode == null)
                {
                    Process.Start("IEXPLORE.EXE", url);
                }
                else
                {
                    explorerMode.Broswer(url);
                }
            }
            catch (System.Exception)
            {
            }
        }
        #endregion

        #region Local History

        /// <summary>
        /// Marks the next history selection as coming from the user.
        /// </summary>
        void HistoryList_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            isFromUser = true;
        }

        /// <summary>
        /// The popup closes, and the flag resets, only for a user click while the popup is open.
        /// The selected record's episodes and saved index are then loaded by name on a worker
        /// thread and posted to the UI. Setting SelectedIndex there raises
        /// episodeListBox_SelectionChanged, which writes the index back, but it pushes nothing
        /// because pushing happens only on a mouse press in the list.
        /// </summary>
        void HistoryList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isFromUser)
            {
                if (LocalPopup.IsOpen == true)
                {
                    LocalPopup.IsOpen = false;
                    isFromUser = false;
                }
            }

            EpisodeMode item = HistoryList.SelectedItem as EpisodeMode;
            if (item == null)
            {
                return;
            }
            new Thread(() =>
            {
                int index;
                ZaldeZa.DB.HistoryDB db;
                try
                {
                    db = new ZaldeZa.DB.HistoryDB();
                    List<Episode> episodes = db.getHistoryRecordByName(item.Name, out index);

                    // The database is disposed only after this 200 ms pause; the order is kept as
                    // written.
                    Thread.Sleep(200);
                    db.Dispose();
                    if (episodes != null && episodes.Count > 0)
                    {
                        string episodname = item.Name;
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            episodeViewMode.Title = episodname;
                            episodeViewMode.AddList(episodes);
                            episodeListBox.SelectedIndex = index;
                        }));
                    }
                }
                catch (Exception ex)
                {
                    // Load errors are only logged, and the episode list keeps its previous
                    // contents.
                    GalroRixLog.Error(ex);
                }
            }).Start();
        }

        /// <summary>
        /// The button's DataContext is the history entry. It is removed from the popup list at
        /// once, and from the database on a worker thread.
        /// </summary>
        void Media_Item_Del_click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (null == btn)
            {
                return;
            }
            EpisodeMode item = btn.DataContext as EpisodeMode;
            if (item != null)
            {
                localPopupViewMode.Remove(item);
                new Thread(() =>
                {
                    ZaldeZa.DB.HistoryDB db = new ZaldeZa.DB.HistoryDB();
                    db.Remove(item);
                }).Start();
            }
        }

        /// <summary>
        /// Preview fires before the selection changes, so the episode is taken from the clicked
        /// container's DataContext rather than SelectedItem. This also lets a click on the already
        /// selected episode push it again. A click outside any item finds no container and does
        /// nothing.
        /// </summary>
        void episodeListBox_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ListBoxItem listBoxItem = ItemsControl.ContainerFromElement(episodeListBox, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (listBoxItem != null)
            {
                Episode episode = listBoxItem.DataContext as Episode;
                if (episode != null)
                {
                    PushUnparsedVideo(episode);
                }
            }
        }

        void episodeListBox_SourceUpdated(object sender, DataTransferEventArgs e)
        {
        }

        /// <summary>
        /// Unchecks the history toggle whenever the popup closes, so the toggle matches the popup
        /// state.
        /// </summary>
        void LocalPopup_Closed(object sender, EventArgs e)
        {
            if (true == history_tab.IsChecked)
            {
                history_tab.IsChecked = false;
            }
        }

        /// <summary>
        /// Opens the popup and creates its view model only once. The history records are reloaded
        /// from the database on every click and added on the UI thread; load errors are ignored.
        /// </summary>
        void history_tab_Click(object sender, RoutedEventArgs e)
        {
            if (false == LocalPopup.IsOpen)
            {
                LocalPopup.IsOpen = true;
            }

            if (localPopupViewMode == null)
            {
                localPopupViewMode = new LocalPopupViewMode();
                LocalPopup.DataContext = localPopupViewMode;
            }

            new Thread(() =>
            {
                ZaldeZa.DB.HistoryDB db = new ZaldeZa.DB.HistoryDB();
                try
                {
                    List<EpisodeMode> episodes = db.GetHistoryRecord();
                    db.Dispose();
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        localPopupViewMode.AddItems(episodes);
                    }));
                }
                catch (System.Exception)
                {
                }
            }).Start();
        }

        void history_tab_Checked(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region UI SLIDER BUTTON NEXT PRE
        /// <summary>
        /// Sends stop to the device on a worker thread. The UI state follows later through player
        /// notifications.
        /// </summary>
        void stop_Click(object sender, RoutedEventArgs e)
        {
            new Thread(() =>
            {
                SkyControl.pushStop();
            }).Start();
        }

        /// <summary>
        /// Toggles pause or resume on the device. The button style is not changed here; IsPaused
        /// updates it when the player reports back.
        /// </summary>
        void play_Click(object sender, RoutedEventArgs e)
        {
            new Thread(() =>
            {
                SkyControl.pushPauseOrResume();
            }).Start();
        }

        /// <summary>
        /// Moves to the next episode and wraps to the first. Example: with 5 items and index 4
        /// selected, 5 % 5 gives 0; with no selection, -1 + 1 gives 0.
        /// </summary>
        void next_Click(object sender, RoutedEventArgs e)
        {
            int newindex = episodeListBox.SelectedIndex + 1;
            int count = episodeListBox.Items.Count;
            if (count == 0)
            {
                return;
            }

            newindex %= count;
            episodeListBox.SelectedIndex = newindex;
            this.Control(newindex);
        }

        /// <summary>
        /// Moves to the previous episode and wraps to the last. From index 0 or no selection with 5
        /// items, it goes to 4. With an empty list the index stays -1 and Control does nothing.
        /// </summary>
        void pre_Click(object sender, RoutedEventArgs e)
        {
            int newindex = episodeListBox.SelectedIndex - 1;
            if (newindex < 0)
            {
                newindex = episodeListBox.Items.Count - 1;
            }
            episodeListBox.SelectedIndex = newindex;
            this.Control(newindex);
        }

        /// <summary>
        /// Pushes the SelectedItem set just before by the caller. The index is used only to reject
        /// -1.
        /// </summary>
        private void Control(int index)
        {
            if (index < 0)
            {
                return;
            }
            Episode episode = episodeListBox.SelectedItem as Episode;
            PushUnparsedVideo(episode);
        }

        /// <summary>
        /// Runs on mouse-up, so the volume is sent once when a drag ends, and only for mouse input.
        /// A volume of 0 checks the mute indicator.
        /// </summary>
        void volume_progress_ValueChanged(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            int volume = (int)((sender as Slider).Value);
            this.volume.IsChecked = (0 == volume);
            new Thread(() =>
            {
                SkyControl.pushSetVolume(volume);
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Saves the new index under the current title so that reopening history restores the same
        /// episode. A cleared selection (-1) is skipped. The title is read on the UI thread before
        /// the worker starts, and database errors are ignored.
        /// </summary>
        void episodeListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = episodeListBox.SelectedIndex;
            if (index < 0)
            {
                return;
            }
            string name = episodeViewMode.Title;
            new Thread(() =>
            {
                try
                {
                    ZaldeZa.DB.HistoryDB db = new ZaldeZa.DB.HistoryDB();
                    db.UpdateIndex(name, index);
                    db.Dispose();
                }
                catch (Exception)
                {
                }
            }).Start();
        }
        //根据解析后的视频url是否为空来判断解析是否成功
        private void PushUnparsedVideo(Episode episode, bool needPush = true)
        {
            // Does nothing for a null episode or when needPush is false. An empty URL shows a
            // message and starts no thread. A TV device gets the episode through the static
            // PushVideo helper using its IP and type; any other device gets it through SkyControl.
            // A failure shows a message through a synchronous Invoke.
            if (episode != null)
            {
                if (needPush)
                {
                    if (string.IsNullOrEmpty(episode.url))
                    {
                        MessageBox.Show("解析的Url 地址为空");
                        return;
                    }
                    new Thread(() =>
                    {
                        try
                        {
                            if (TransformDevice.IsTv(currentDevice))
                            {
                                Coocaa.WeiXinPush.PushVideo(this.currentDevice.IP, this.currentDevice.WeiXinType, episode.url, episode.name, false, false);
                            }
                            else
                            {
                                SkyControl.pushUnParsedVideo(episode.name, episode.url);
                            }
                        }
                        catch (System.Exception)
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                MessageBox.Show("推送失败");
                            }));
                        }
                    }).Start();
                }

            }
        }
        #endregion

        #region SkyControl Listeners

        /// <summary>
        /// On connect, current media info is requested right away on the calling thread. On
        /// disconnect, IsPlaying is cleared on the UI thread, which also hides the control bar.
        /// </summary>
        void SkyControl_OnConnectNotifyInfo(TransformDevice dev, string connectinfo, bool isconnected)
        {
            if (isconnected)
            {
                if (null != SkyControl)
                {
                    SkyControl.GetMediaInfo();
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    IsPlaying = false;
                }));
            }
        }

        /// <summary>
        /// Compares the device's current URL with the episode at the reported index. A match just
        /// selects that index, which also saves it to history. A mismatch, or an index past the
        /// list, goes to OnNewUrl with needPush false so the list is rebuilt without pushing back
        /// to the device. An empty srcUrl there restores the latest history record. Exceptions,
        /// such as from a null srcUrl, are swallowed.
        /// </summary>
        void SkyControl_OnResourceNotifyInfo(int index, int count, string srcUrl)
        {
            ObservableCollection<Episode> episodes;
            Episode episode;
            try
            {
                episodes = episodeViewMode.EpisodeItems;
                if (index < episodes.Count)
                {
                    episode = episodes[index];
                    if (srcUrl.Equals(episode.url))
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            episodeListBox.SelectedIndex = index;
                        }));
                    }
                    else
                    {
                        OnNewUrl(srcUrl, false);
                    }
                }
                else
                {
                    OnNewUrl(srcUrl, false);
                }
            }
            catch (System.Exception)
            {
            }


        }

        void SkyControl_OnPlayerNotifyInfo(ZaldeZa.DeviceUtil.PlayInfo info)
        {
            if (info != null)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // IsPlaying counts only types 48 and 52 as playing. It is assigned before
                    // MediaPlayingType, and each setter re-evaluates the control bar.
                    IsPlaying = info.IsPlaying && (48 == info.MediaType || 52 == info.MediaType);
                    MediaPlayingType = info.MediaType;
                    IsPaused = info.IsPaused;
                    // Setting the slider in code sends nothing back to the device, because volume
                    // is pushed only on mouse-up.
                    volume_progress.Value = info.Volume;
                }), System.Windows.Threading.DispatcherPriority.Normal);

            }
        }

        /// <summary>
        /// IsPlaying is read on the notifying thread. Position reports are dropped while nothing is
        /// playing.
        /// </summary>
        void SkyControl_OnPlayerNotifyCurrentInfo(int current, int duration)
        {
            Action<int, int> setProgress = new Action<int, int>(SetProgress);
            if (IsPlaying)
            {
                this.Dispatcher.BeginInvoke(setProgress, current, duration);
            }
        }

        /// <summary>
        /// One hour in milliseconds. TimeFormat uses it to decide when to add an hours field.
        /// </summary>
        int OneHour = 3600 * 1000;
        /// <summary>
        /// Drops position reports while IsSeek is above zero, so the slider stays at the user's
        /// seek point for the next three reports.
        /// </summary>
        private void SetProgress(int current, int duration)
        {
            if (IsSeek > 0)
            {
                IsSeek--;
                return;
            }
            // Maximum is set before Value so that a position past the old maximum is not clamped
            // by the slider's range coercion.
            progress.Maximum = duration;
            progress.Value = current;
        }

        void progress_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The counter is set before the value is read, so reports that arrive while the seek
            // is sent are already dropped. The position is in the same milliseconds as the slider.
            IsSeek = 3;
            int seekPos = (int)progress.Value;
            if (null != SkyControl)
            {
                new Thread(() =>
                {
                    SkyControl.pushSeek(seekPos);
                })
                {
                    IsBackground = true
                }.Start();
            }
        }

        /// <summary>
        /// Runs for both user drags and SetProgress. A change to Maximum alone raises no
        /// ValueChanged, so the total label catches up on the next value change.
        /// </summary>
        void progress_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider s = sender as Slider;
            string current = TimeFormat((int)s.Value);
            string total = TimeFormat((int)s.Maximum);
            progressStart.Text = current;
            progressText.Text = total;
        }

        /// <summary>
        /// Formats values under one hour as mm:ss and longer ones as hh:mm:ss. Example: 125,000 ms
        /// gives 02:05, and 3,725,000 ms gives 01:02:05. Only TimeSpan.Hours is used, so days are
        /// dropped.
        /// </summary>
        private string TimeFormat(int ms)
        {
            string timeFormat;
            TimeSpan duration = TimeSpan.FromMilliseconds(ms);

            if (ms < OneHour)
            {
                timeFormat = string.Format("{0:D2}:{1:D2}", duration.Minutes, duration.Seconds);
            }
            else
            {
                timeFormat = string.Format("{0:D2}:{1:D2}:{2:D2}", duration.Hours, duration.Minutes, duration.Seconds);
            }
            return timeFormat;

        }
        #endregion

        #region Controller

        /// <summary>
        /// Loaded can fire more than once, and both calls below guard against repeating their work.
        /// </summary>
        void OnlineMedia_Loaded(object sender, RoutedEventArgs e)
        {
            this.InitEpisodeViewMode();
            SkyControlListeners();
        }

        /// <summary>
        /// Creates the view model only once. It binds EpisodeName's text to Title and shows
        /// AttentionCover while the list is empty.
        /// </summary>
        private void InitEpisodeViewMode()
        {
            if (null == episodeViewMode)
            {
                episodeViewMode = new EpisodeViewMode();
                episodeViewMode.IsEpisodeEmpty += new IsEpisodeEmpty(episodeViewMode_IsEpisodeEmpty);
                episodeListBox.DataContext = episodeViewMode;
                Binding binding = new Binding()
                {
                    Source = episodeViewMode,
                    Path = new System.Windows.PropertyPath("Title"),
                };
                EpisodeName.SetBinding(TextBlock.TextProperty, binding);
            }


        }

        void episodeViewMode_IsEpisodeEmpty(bool isEmpty)
        {
            System.Windows.Visibility visibility = isEmpty ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            this.AttentionCover.Visibility = visibility;
        }

        /// <summary>
        /// Detaches from device events and clears IsPlaying. A later Loaded subscribes again.
        /// </summary>
        void OnlineMedia_Unloaded(object sender, RoutedEventArgs e)
        {
            if (null != SkyControl)
            {
                UnSkyControlListeners();
            }
            IsPlaying = false;
        }



        /// <summary>
        /// Returns early when already subscribed so handlers are never attached twice. After
        /// subscribing, media info is requested on a worker thread so the UI picks up the device's
        /// current state.
        /// </summary>
        void SkyControlListeners()
        {
            if (null != SkyControl)
            {
                return;
            }
            SkyControl = ZaldeZa.DeviceUtil.SkyMediaControl.GetInstance();
            SkyControl.OnPlayerNotifyCurrentInfo += new ZaldeZa.DeviceUtil.OnPlayerNotifyCurrentInfo(this.SkyControl_OnPlayerNotifyCurrentInfo);
            SkyControl.OnPlayerNotifyInfo += new ZaldeZa.DeviceUtil.OnPlayerNotifyInfo(this.SkyControl_OnPlayerNotifyInfo);
            SkyControl.OnQualityNotifyInfo += new ZaldeZa.DeviceUtil.OnQualityNotifyInfo(this.SkyControl_OnQualityNotifyInfo);
            SkyControl.OnResourceNotifyInfo += new ZaldeZa.DeviceUtil.OnResourceNotifyInfo(this.SkyControl_OnResourceNotifyInfo);
            SkyControl.OnConnectNotifyInfo += new ZaldeZa.DeviceUtil.OnConnectNotifyInfo(this.SkyControl_OnConnectNotifyInfo);

            new Thread(() =>
            {
                SkyControl.GetMediaInfo();
            }).Start();


        }

        /// <summary>
        /// Removing new delegate instances works because removal compares target and method.
        /// Clearing SkyControl makes the null checks elsewhere skip device calls and lets
        /// SkyControlListeners subscribe again.
        /// </summary>
        void UnSkyControlListeners()
        {
            if (null == SkyControl)
            {
                return;
            }
            SkyControl.OnPlayerNotifyCurrentInfo -= new ZaldeZa.DeviceUtil.OnPlayerNotifyCurrentInfo(this.SkyControl_OnPlayerNotifyCurrentInfo);
            SkyControl.OnPlayerNotifyInfo -= new ZaldeZa.DeviceUtil.OnPlayerNotifyInfo(this.SkyControl_OnPlayerNotifyInfo);
            SkyControl.OnQualityNotifyInfo -= new ZaldeZa.DeviceUtil.OnQualityNotifyInfo(this.SkyControl_OnQualityNotifyInfo);
            SkyControl.OnResourceNotifyInfo -= new ZaldeZa.DeviceUtil.OnResourceNotifyInfo(this.SkyControl_OnResourceNotifyInfo);
            SkyControl.OnConnectNotifyInfo -= new ZaldeZa.DeviceUtil.OnConnectNotifyInfo(this.SkyControl_OnConnectNotifyInfo);
            SkyControl = null;
        }

        private ZaldeZa.DeviceUtil.SkyMediaControl SkyControl;
        /// <summary>
        /// Created on the first non-blank URL, with its parsed callback attached once.
        /// </summary>
        UrlParseThread urlParseThread;

        /// <summary>
        /// Stores needPush in the field for the parsed callback. A null or blank Cmd restores the
        /// latest history record instead of parsing: its list, title and index are shown, or
        /// CoverImage is shown when there is no history. Any other value is parsed asynchronously,
        /// and the result arrives in urlParseThread_OnUrlParsed.
        /// </summary>
        public void OnNewUrl(string Cmd, bool needPush = true)
        {
            this.needPush = needPush;
            if (Cmd == null || "".Equals(Cmd.Trim()))
            {
                needPush = false;
                new Thread(() =>
                {
                    ZaldeZa.DB.HistoryDB history = null;
                    try
                    {
                        int index;
                        string name;
                        history = new ZaldeZa.DB.HistoryDB();
                        List<Episode> episodes = history.GetLastestRecord(out name, out index);
                        if (episodes != null && episodes.Count > 0)
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                InitEpisodeViewMode();
                                episodeViewMode.Title = name;
                                episodeViewMode.AddList(episodes);
                                episodeListBox.SelectedIndex = index;
                                if (CoverImage.Visibility != Visibility.Collapsed)
                                {
                                    this.CoverImage.Visibility = System.Windows.Visibility.Hidden;
                                }
                            }));
                        }
                        else
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                this.CoverImage.Visibility = Visibility.Visible;
                            }));
                        }

                    }
                    catch (System.Exception ex)
                    {
                        GalroRixLog.Error(ex);
                    }
                    finally
                    {
                        if (history != null)
                            history.Dispose();
                    }
                }).Start();
                return;
            }

            if (null == urlParseThread)
            {
                urlParseThread = new UrlParseThread();
                urlParseThread.OnUrlParsed += new OnUrlParsedHandler(urlParseThread_OnUrlParsed);
            }
            urlParseThread.Start(Cmd);
        }

        /// <summary>
        /// Shared by every OnNewUrl call, so the most recent call decides whether the next parsed
        /// result is pushed.
        /// </summary>
        private bool needPush = true;


        /// <summary>
        /// An empty list, or a single item without a URL, clears the view through GetUrlListFailed.
        /// A single item always uses index 0, whatever index was reported.
        /// </summary>
        void urlParseThread_OnUrlParsed(List<SkyPush.Episode> list, int currentIndex)
        {
            if (list == null || list.Count == 0)
            {
                GetUrlListFailed();
                return;
            }

            int listCount = list.Count;

            string episodname = null;

            if (listCount == 1)
            {
                currentIndex = 0;
                Episode theEpisode = list.ElementAt(0);
                if (theEpisode == null || string.IsNullOrEmpty(theEpisode.url))
                {
                    GetUrlListFailed();
                    return;
                }
            }

            // The title comes from the first item: its episodename with a trailing name removed,
            // or its name when episodename is empty.
            episodname = list.ElementAt(0).episodename;
            string name = list.ElementAt(0).name;

            if (string.IsNullOrEmpty(episodname))
            {
                episodname = name;
            }
            else
            {
                if (episodname.EndsWith(name))
                {
                    // Example: episodename "AB" with name "B" gives "A". When episodename equals
                    // name, the remainder is empty and the full episodename is kept.
                    string temp = episodname.Substring(0, (episodname.Length - name.Length));
                    if (string.IsNullOrEmpty(temp))
                    {
                        //什么都不做
                    }
                    else
                    {
                        episodname = temp;
                    }
                }
            }
            // The list is saved as JSON with its current index before the UI is updated. A save
            // error is only logged and does not stop the update.
            ZaldeZa.DB.HistoryDB history = new ZaldeZa.DB.HistoryDB();
            try
            {
                string episodesJson = JsonConvert.SerializeObject(list);
                history.AddRecord(episodname, episodesJson, currentIndex);
            }
            catch (System.Exception ex)
            {
                GalroRixLog.Error(ex);
            }
            finally
            {
                history.Dispose();
            }


            // Selecting currentIndex also saves it through SelectionChanged. The push follows
            // needPush, and an out-of-range currentIndex throws inside the try and is ignored.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                episodeViewMode.Title = episodname;
                episodeViewMode.AddList(list);
                episodeListBox.SelectedIndex = currentIndex;

                if (CoverImage.Visibility == Visibility.Visible)
                {
                    this.CoverImage.Visibility = Visibility.Hidden;
                }
                try
                {
                    PushUnparsedVideo(list[currentIndex], needPush);
                }
                catch (Exception)
                {
                }

            }));
        }

        /// <summary>
        /// Clears the title and episode list and hides CoverImage if it is visible, all on the UI
        /// thread.
        /// </summary>
        void GetUrlListFailed()
        {
            try
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (null != episodeViewMode)
                    {
                        episodeViewMode.Title = "";
                        episodeViewMode.Clear();
                    }
                   
                    if (null != CoverImage)
                    {
                        if (CoverImage.Visibility == Visibility.Visible)
                        {
                            this.CoverImage.Visibility = Visibility.Hidden;
                        }
                    }
                }));
            }
            catch
            {
            }
            //解析视频失败 清空 界面上的数据
        }

        #endregion

        #region OnDeviceChanged

        /// <summary>
        /// Set by OnDeviceChanged and read on worker threads by PushUnparsedVideo to pick the push
        /// route.
        /// </summary>
        TransformDevice currentDevice;

        /// <summary>
        /// A TV device drops SkyControl events, shows the TV controller grid and clears IsPlaying.
        /// Any other device subscribes to SkyControl and hides the grid unless it is collapsed.
        /// Subscription changes run on the calling thread, and the UI changes are posted to the
        /// dispatcher.
        /// </summary>
        public void OnDeviceChanged(TransformDevice newdevice)
        {
            currentDevice = newdevice;
            bool isTv = TransformDevice.IsTv(newdevice);
            if (isTv)
            {
                UnSkyControlListeners();
            }
            else
            {
                SkyControlListeners();
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (isTv)
                {
                    tvController.SetCurrentDevice(newdevice);

                    if (TvControllGrid.Visibility != Visibility.Visible)
                    {
                        TvControllGrid.Visibility = Visibility.Visible;
                    }

                    IsPlaying = false;
                }
                else
                {
                    if (TvControllGrid.Visibility != Visibility.Collapsed)
                    {
                        TvControllGrid.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
            }));

        }

        #endregion
    }
}
