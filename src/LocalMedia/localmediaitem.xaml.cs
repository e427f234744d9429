/*
 * Backs a WPF media panel that keeps local image, audio and video lists and plays their items on a
 * chosen device through a shared SkyMediaControl and a local HttpServer. A background thread
 * started in the constructor gets the control and starts the server. Most paths that need either
 * one join that thread first, and the seek path simply skips while the control is still null.
 * Files come in by drag-and-drop or dialogs, are recorded by MediaFileUtils on worker threads, and
 * are posted to the view models on the dispatcher. Device notifications come back through
 * dispatcher calls into IsPlaying, the control-bar visibility, the progress slider and the
 * automatic move to the next track.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using local.media.viewmode;
using local.media.utils;
using System.Linq;
using com.brasator.http;
using System.Data;
using System.Windows.Media.Animation;
using ZaldeZa.DB;
using System.Windows.Input;
using System.Collections.Generic;
using System.ComponentModel;
using ZaldeZa.DeviceUtil;
using ZaldeZa;
using System.Windows.Threading;
using System.IO;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using System.Drawing.Imaging;

namespace LocalMedia
{
    /// <summary>
    /// LocalMediaItem.xaml 的交互逻辑
    /// </summary>
    public partial class LocalMediaItem : UserControl,OnDeviceChangedListener
    {
        /// <summary>
        /// Assigned once by InitMediaControl on the init thread; users either join initThread
        /// before touching it or test it for null.
        /// </summary>
        SkyMediaControl SkyControl;
        HttpServer httpServer = null;
        /// <summary>
        /// Joining a thread that has already finished returns at once, so the many joins after
        /// start-up cost nothing.
        /// </summary>
        Thread initThread;
        //节目类型
        private Byte _DonglePlayingType;
        /// <summary>
        /// Holds the type code last reported by the device; the bars are recomputed only when the
        /// code really changes, so repeated notifications with the same type do nothing.
        /// </summary>
        private Byte DonglePlayingType
        {
            get { return _DonglePlayingType; }
            set
            {
                if (_DonglePlayingType != value)
                {
                    _DonglePlayingType = value;
                    ControlBarVisibilityChange();
                }
            }
        }
        /// <summary>
        /// While playing, 49 shows the audio/video bar with its play-mode panel, 50 shows the image
        /// bar, 48 shows the audio/video bar without the play-mode panel, and any other code hides
        /// both. When not playing, both bars are hidden and the slider goes back to 0.
        /// </summary>
        private void ControlBarVisibilityChange()
        {
            if (isPlaying)
            {
                if (_DonglePlayingType == 49)//Audio 或 Movie
                {
                    PlayModeStackPanel.Visibility = Visibility.Visible;
                    Audio_Video_Control.Visibility = Visibility.Visible;
                    ImageControl.Visibility = Visibility.Collapsed;
                }
                else if (_DonglePlayingType == 50)//图片
                {
                    // PlayModeStackPanel is left untouched here, so it keeps whatever visibility
                    // an earlier branch gave it.
                    Audio_Video_Control.Visibility = Visibility.Collapsed;
                    ImageControl.Visibility = Visibility.Visible;
                }
                else if (_DonglePlayingType == 48)//投屏
                {
                    Audio_Video_Control.Visibility = Visibility.Visible;
                    ImageControl.Visibility = Visibility.Collapsed;
                    PlayModeStackPanel.Visibility = Visibility.Collapsed;
                }
                else//不播放
                {
                    Audio_Video_Control.Visibility = Visibility.Collapsed;
                    ImageControl.Visibility = Visibility.Collapsed;
                }
            }
            else//停止播放
            {
                Audio_Video_Control.Visibility = Visibility.Collapsed;
                ImageControl.Visibility = Visibility.Collapsed;
                // When the slider was not already 0, this raises progress_ValueChanged, which
                // rewrites the elapsed label to 00:00.
                progress.Value = 0;
            }
        }

        private SkyMediaType _mt;
        /// <summary>
        /// Switching to a different type first drops IsPlaying to false, which hides the bars and
        /// disables the slider. Callers that start playback must set IsPlaying after MediaType, or
        /// the reset would undo it.
        /// </summary>
        private SkyMediaType MediaType
        {
            get { return _mt; }
            set
            {
                if (_mt != value)
                {
                    IsPlaying = false;
                }

                _mt = value;
            }
        }
        private bool isPlaying = false;
        /// <summary>
        /// Acts only on a real change: swaps the play button between its pause and play styles,
        /// enables the slider only while playing, and recomputes the bars.
        /// </summary>
        private bool IsPlaying
        {
            get { return this.isPlaying; }
            set
            {
                if (isPlaying != value)
                {
                    isPlaying = value;
                    Style style = (isPlaying ? this.Resources["pause"] : this.Resources["play"]) as Style;
                    play.Style = style;
                    progress.IsEnabled = this.isPlaying;
                    ControlBarVisibilityChange();
                }
            }
        }
        //暂停
        private bool isPaused = false;
        /// <summary>
        /// Uses the opposite mapping from IsPlaying: paused shows the play style. Both setters
        /// write play.Style, so whichever one changes last decides the button.
        /// </summary>
        private bool IsPaused
        {
            get { return this.isPaused; }
            set
            {
                if (isPaused != value)
                {
                    isPaused = value;
                    Style style = (!isPaused ? this.Resources["pause"] : this.Resources["play"]) as Style;
                    play.Style = style;
                }
            }
        }
        /// <summary>
        /// The last device passed to OnDeviceChanged; copied into each player when it is created
        /// and into existing players by UpdateCurrentDevice.
        /// </summary>
        private TransformDevice currentDevice = null;

        /// <summary>
        /// Created lazily by MediaTab_SelectionChanged on the first visit to each tab and null
        /// until then, which several add paths test for.
        /// </summary>
        private ImageViewMode imageViewMode;
        private AudioViewMode audioViewMode;
        private VideoViewMode videoViewMode;

        public LocalMediaItem()
        {
            InitializeComponent();
            ImageTab.Checked += ImageTab_Checked;
            VideoTab.Checked += VideoTab_Checked;
            AudioTab.Checked += AudioTab_Checked;

            random_model.Checked += random_model_Checked;
            cycle_model.Checked += cycle_model_Checked;
            seq_model.Checked += seq_model_Checked;

            _itemsControl.SelectionChanged += _itemsControl_SelectionChanged;
            AudioListBox.SelectionChanged += AudioListBox_SelectionChanged;
            VideoListBox.SelectionChanged += VideoListBox_SelectionChanged;

            _itemsControl.PreviewMouseLeftButtonDown += _itemsControl_PreviewMouseLeftButtonDown;
            AudioListBox.PreviewMouseLeftButtonDown += AudioListBox_PreviewMouseLeftButtonDown;
            VideoListBox.PreviewMouseLeftButtonDown += VideoListBox_PreviewMouseLeftButtonDown;

            progress.ValueChanged += progress_ValueChanged;
            volume_progress.PreviewMouseLeftButtonUp += volume_progress_PreviewMouseLeftButtonUp;

            progress.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(progress_PreviewMouseLeftButtonUp);

            image_pre.Click += image_pre_Click;
            image_next.Click += image_next_Click;
            image_play.Click += image_play_Click;

            pre.Click += pre_Click;
            next.Click += next_Click;
            play.Click += play_Click;
            image_stop.Click += image_stop_Click;
            stop.Click += stop_Click;
            clockwise.Click += clockwise_Click;
            anticlockwise.Click += anticlockwise_Click;
            Media_Clear.Click += Media_Clear_Click;
            PlayModelButton.Click += PlayModelButton_Click;

            fileChooser.Click += fileChooser_Click;

            myFolderChooser.Click += FolderChosser_Click;
            myFileChooser.Click += myFileChooser_Click;
            // The control and the HTTP server are set up off the UI thread. SkyControl and
            // httpServer are assigned only when this thread reaches them, so their users join it
            // first.
            initThread = new Thread(() =>
            {
                // If a device change arrived before this point, its AddListeners call returned
                // early because SkyControl was still null; InitMediaControl attaches the listeners
                // now instead.
                InitMediaControl();

                httpServer = new HttpServer();
                httpServer.Start();
            })
            { IsBackground = true };
            initThread.Start();

            // Loaded picks a default tab when none is checked, which triggers the first load of
            // that tab's list.
            this.Loaded += LocalMediaItem_Loaded;
            this.Unloaded += LocalMediaItem_Unloaded;
            MediaGrid.DragEnter += new System.Windows.DragEventHandler(MediaGrid_DragEnter);
            MediaGrid.Drop += new System.Windows.DragEventHandler(MediaGrid_Drop);
        }
        void volume_progress_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The value is read on the UI thread before the worker starts, so the thread only
            // carries an int. A value of 0 checks the volume toggle, and any other value unchecks
            // it.
            int value = (int)((Slider)sender).Value;
            volume.IsChecked = (0 == value);
            new Thread(() =>
            {
                // Waits for the init thread so that SkyControl is assigned before pushSetVolume is
                // called.
                initThread.Join();
                SkyControl.pushSetVolume(value);
            }) { IsBackground = true }.Start();
        }

        void fileChooser_Click(object sender, RoutedEventArgs e)
        {
            if (ChoosePopup.IsOpen == false)
                ChoosePopup.IsOpen = true;
        }

        /// <summary>
        /// currentDevice is stored before the players are updated, so players created later still
        /// pick up this device.
        /// </summary>
        public void OnDeviceChanged(TransformDevice newdevice)
        {
            currentDevice = newdevice;
            tvController.SetCurrentDevice(newdevice);
            UpdateCurrentDevice();
        }
        //托拽文件
        void MediaGrid_Drop(object sender, DragEventArgs e)
        {
            // FileDrop data holds path strings; a null or empty drop returns before any thread
            // starts.
            var dataArray = (System.Array)e.Data.GetData(System.Windows.DataFormats.FileDrop);
            if (dataArray == null || dataArray.Length == 0) return;
            (new Thread(() =>
            {
                List<string> folderList = new List<string>();
                List<string> imageFiles = new List<string>();
                List<string> audioFiles = new List<string>();
                List<string> videoFiles = new List<string>();
                // Each path lands in at most one list. Directories come first and missing paths
                // are skipped, then image, audio and video are tried in that order, and a file
                // matching none is ignored.
                foreach (Object obj in dataArray)
                {
                    string file = obj as string;
                    if (Directory.Exists(file))
                    {
                        folderList.Add(file);
                        continue;
                    }
                    if (!File.Exists(file))
                        continue;
                    if (FileMatch.IsImage(file))
                    {
                        imageFiles.Add(file);
                        continue;
                    }
                    if (FileMatch.IsAudio(file))
                    {
                        audioFiles.Add(file);
                        continue;
                    }
                    if (FileMatch.IsVideo(file))
                    {
                        videoFiles.Add(file);
                        continue;
                    }
                }
                // Each Add call starts its own thread, so the kinds are recorded concurrently, and
                // an empty list returns at once.
                AddImages(imageFiles);
                AddAudios(audioFiles);
                AddVideos(videoFiles);
                AddFolders(folderList);
            })).Start();
        }


        /// <summary>
        /// Only file drops are accepted, shown with the link cursor; any other data shows no drop.
        /// </summary>
        void MediaGrid_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                e.Effects = System.Windows.DragDropEffects.Link;
            }
            else
            {
                e.Effects = System.Windows.DragDropEffects.None;
            }
        }
        void myFileChooser_Click(object sender, RoutedEventArgs e)
        {
            if (ChoosePopup.IsOpen)
                ChoosePopup.IsOpen = false;

            // The image filter is the default and is replaced when the audio or video tab is
            // checked, so the filter follows the visible tab.
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Title = "选择媒体文件",
                Filter = "图片|*.jpg;*.png;*.bmp;*.ico",
                Multiselect = true
            };
            if (AudioTab.IsChecked == true)
            {
                fileDialog.Filter = "音乐|*.mp3;*.ape;";
            }
            else if (VideoTab.IsChecked == true)
            {
                fileDialog.Filter = "视频|*.mp4;*.avi;*.mkv;*.wmv;*.rmvb;*.3gp;*.flv";
            }
            System.Windows.Forms.DialogResult dr = fileDialog.ShowDialog();
            // Only Cancel stops here; any other result goes on to the file-name check.
            if (dr == System.Windows.Forms.DialogResult.Cancel)
                return;
            string[] files = fileDialog.FileNames;
            if (files == null || files.Length == 0)
                return;
            // AddFile sends every chosen file to the checked tab's kind without sorting them by
            // file type.
            AddFile(files);
        }

        void FolderChosser_Click(object sender, RoutedEventArgs e)
        {
            if (ChoosePopup.IsOpen)
                ChoosePopup.IsOpen = false;
            // The chosen folder is added as a whole to the kind of the checked tab through
            // AddFolder.
            System.Windows.Forms.FolderBrowserDialog fileDialog = new System.Windows.Forms.FolderBrowserDialog();
            fileDialog.ShowNewFolderButton = false;
            System.Windows.Forms.DialogResult dr = fileDialog.ShowDialog();
            if (dr == System.Windows.Forms.DialogResult.Cancel)
                return;
            string folder = fileDialog.SelectedPath;
            AddFolder(folder);
        }

        //添加文件
        void AddFile(string[] files)
        {
            // If no tab is checked, nothing is added.
            if (ImageTab.IsChecked == true)
            {
                AddImages(files);
            }
            else if (VideoTab.IsChecked == true)
            {
                AddVideos(files);
            }
            else if (AudioTab.IsChecked == true)
            {
                AddAudios(files);
            }
        }
        //添加音频
        void AddAudios(IEnumerable<string> files)
        {
            if (files == null || files.Count() == 0) return;
            Thread t = new Thread(() =>
            {
                MediaFileUtils mfu = new MediaFileUtils();
                // AddFiles returns the paths to show. Only a non-empty result is posted, and the
                // view model is touched only on the UI thread.
                List<String> list = mfu.AddFiles(files, (int)MediaDBType.Audio);
                if (list != null && list.Count() > 0)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The audio view model is null until the audio tab is first opened; files
                        // added before then are recorded but not shown by this call.
                        if (audioViewMode != null)
                            audioViewMode.AddItems(list);
                    }), System.Windows.Threading.DispatcherPriority.Normal);
                }
            });
            t.Start();
        }

        //添加视频
        void AddVideos(IEnumerable<string> files)
        {
            if (files == null || files.Count() == 0) return;
            Thread t = new Thread(() =>
            {
                MediaFileUtils mfu = new MediaFileUtils();
                List<String> list = mfu.AddFiles(files, (int)MediaDBType.Video);
                if (list != null && list.Count() > 0)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (videoViewMode != null)
                            videoViewMode.AddItems(list);
                    }), System.Windows.Threading.DispatcherPriority.Normal);
                }
            });
            t.Start();
        }
        //添加图片
        void AddImages(IEnumerable<string> files)
        {
            if (files == null || files.Count() == 0) return;
            Thread t = new Thread(() =>
            {
                MediaFileUtils mfu = new MediaFileUtils();
                List<String> list = mfu.AddFiles(files, (int)MediaDBType.Image);
                if (list != null && list.Count() > 0)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        imageViewMode.AddItems(list);
                    }), System.Windows.Threading.DispatcherPriority.Normal);
                }
            });
            t.Start();
        }
        //添加文件夹
        void AddFolders(List<string> dirs)
        {
            // Each folder is tested for every kind separately, so a folder with mixed content can
            // be added as audio, image and video alike, and each add starts yet another thread.
            if (dirs == null || dirs.Count == 0) return;
            Thread t = new Thread(() =>
            {
                MediaFileUtils mfu = new MediaFileUtils();
                foreach (string f in dirs)
                {
                    if (mfu.IsAudioFolder(f))
                    {
                        AddAudioFolder(f);
                    }
                    if (mfu.IsImageFolder(f))
                    {
                        AddImageFolder(f);
                    }
                    if (mfu.IsVideoFolder(f))
                    {
                        AddVideoFolder(f);
                    }
                }
            });
            t.Start();
        }
        /// <summary>
        /// Unlike AddFolders, this sends the folder only to the checked tab's kind.
        /// </summary>
        void AddFolder(string folder)
        {
            if (ImageTab.IsChecked == true)
            {
                AddImageFolder(folder);
            }
            else if (AudioTab.IsChecked == true)
            {
                AddAudioFolder(folder);
            }
            else if (VideoTab.IsChecked == true)
            {
                AddVideoFolder(folder);
            }
        }
        void AddVideoFolder(string folder)
        {
            new Thread(() =>
            {
                MediaFileUtils mfu = new MediaFileUtils();
                // The folder's files are listed only after AddFolder reports success; FilterVideo
                // then yields the paths added to the list.
                if (mfu.AddFolder(folder, (int)MediaDBType.Video))
                {
                    IEnumerable<string> files = mfu.FilterVideo(folder);
                    if (files != null)
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (videoViewMode != null)
                                videoViewMode.AddItems(files);
                        }), System.Windows.Threading.DispatcherPriority.Normal);
                    }
                }
            })
            { IsBackground = true }.Start();
        }
        void AddAudioFolder(string folder)
        {
            new Thread(() =>
            {
                MediaFileUtils mfu = new MediaFileUtils();
                if (mfu.AddFolder(folder, (int)MediaDBType.Audio))
                {
                    IEnumerable<string> files = mfu.FilterAudio(folder);
                    // audioViewMode is tested on the worker thread before posting, not inside the
                    // posted action.
                    if (files != null && audioViewMode != null)
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            audioViewMode.AddItems(files);
                        }), System.Windows.Threading.DispatcherPriority.Normal);
                    }
                }
            })
            { IsBackground = true }.Start();
        }
        void AddImageFolder(string folder)
        {
            // The MediaFileUtils instance is created on the calling thread and captured by the
            // worker.
            MediaFileUtils mfu = new MediaFileUtils();
            new Thread(() =>
            {
                if (mfu.AddFolder(folder, (int)MediaDBType.Image))
                {
                    IEnumerable<string> files = mfu.FilterImages(folder);
                    if (files != null && files.Count() > 0 && imageViewMode != null)
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            imageViewMode.AddItems(files);
                        }), System.Windows.Threading.DispatcherPriority.Normal);
                    }
                }
            })
            { IsBackground = true }.Start();
        }

        void VideoListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ContainerFromElement maps the clicked visual to its ListBoxItem, so a click outside
            // any item gives null and falls through.
            ListBoxItem item = ItemsControl.ContainerFromElement(VideoListBox, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item != null)
            {
                SkyMedia m = item.DataContext as SkyMedia;
                if (m != null)
                {
                    // Only a click on the item already selected is handled here. That click raises
                    // no SelectionChanged, so the item is replayed directly, and Handled stops the
                    // default click handling. Clicks on other items go on to the selection-change
                    // handler.
                    if (m == VideoListBox.SelectedItem)
                    {
                        // Turning image auto-play off stops a running slideshow before the video
                        // starts.
                        SetImageAutoPlay(false);
                        InitVideoPlayer();
                        VideoPlayer.Play(m);
                        // A change of type here drops IsPlaying to false after Play; nothing in
                        // this method sets it back, but later device notifications can.
                        MediaType = local.media.viewmode.SkyMediaType.Video;
                        e.Handled = true;
                    }
                }
            }
        }

        void AudioListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem item = ItemsControl.ContainerFromElement(AudioListBox, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item != null)
            {
                SkyMedia m = item.DataContext as SkyMedia;
                if (m != null)
                {
                    if (m == AudioListBox.SelectedItem)
                    {
                        SetImageAutoPlay(false);
                        InitAudioPlayer();
                        AudioPlayer.Play(m);
                        MediaType = local.media.viewmode.SkyMediaType.Audio;
                        e.Handled = true;
                    }
                }
            }
        }
        void _itemsControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem item = ItemsControl.ContainerFromElement(_itemsControl, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item != null)
            {
                SkyMedia m = item.DataContext as SkyMedia;
                if (m != null)
                {
                    // Unlike the audio and video paths, this leaves image auto-play as it is.
                    if (m == _itemsControl.SelectedItem)
                    {
                        InitImagePlayer();
                        ImagePlayer.Play(m);
                        MediaType = local.media.viewmode.SkyMediaType.Image;
                        e.Handled = true;
                    }
                }
            }
        }
        void image_stop_Click(object sender, RoutedEventArgs e)
        {
            // The flag goes false before the player is told, so image_play shows the play style at
            // once.
            IsAutoPlayer = false;
            InitImagePlayer();
            (ImagePlayer as SkyImagePlayer).AutoPlay(IsAutoPlayer);
            new Thread(() =>
            {
                initThread.Join();
                // pushStop runs only after the init thread has finished, on a separate thread so
                // the click does not block.
                SkyControl.pushStop();
            }).Start();
        }
        void LocalMediaItem_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The check runs 100 ms later on the dispatcher. If no tab is checked by then, ImageTab is
        /// checked, and ImageTab_Checked selects page 0.
        /// </summary>
        void LocalMediaItem_Loaded(object sender, RoutedEventArgs e)
        {
            new Thread(() =>
            {
                Thread.Sleep(100);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if ((ImageTab.IsChecked != true) && (VideoTab.IsChecked != true) && (AudioTab.IsChecked != true))
                    {
                        ImageTab.IsChecked = true;
                    }
                }));
            }).Start();
        }
        bool _IsAutoPlayer = false;
        /// <summary>
        /// Drives only image_play's style; the player itself is told through SetImageAutoPlay.
        /// </summary>
        bool IsAutoPlayer
        {
            get { return _IsAutoPlayer; }
            set
            {
                if (_IsAutoPlayer != value)
                {
                    _IsAutoPlayer = value;
                    Style style = (_IsAutoPlayer ? this.Resources["pause"] : this.Resources["play"]) as Style;
                    image_play.Style = style;
                }
            }
        }
        void image_play_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the flag, then SetImageAutoPlay passes it to the player; that method's own
            // assignment of the same value changes nothing.
            IsAutoPlayer = !IsAutoPlayer;
            SetImageAutoPlay(IsAutoPlayer);
        }
        /// <summary>
        /// Audio and video selection use this to stop the slideshow. ImagePlayer is created if
        /// needed, which can block on initThread.
        /// </summary>
        void SetImageAutoPlay(bool isAutoPlay)
        {
            InitImagePlayer();
            (ImagePlayer as SkyImagePlayer).AutoPlay(isAutoPlay);
            IsAutoPlayer = isAutoPlay;
        }

        void image_next_Click(object sender, RoutedEventArgs e)
        {
            InitImagePlayer();
            ImagePlayer.Next();
        }

        void image_pre_Click(object sender, RoutedEventArgs e)
        {
            InitImagePlayer();
            ImagePlayer.Previous();
        }
        MusicPlayModel _musicPlayMode = MusicPlayModel.seq;
        /// <summary>
        /// Every assignment, even of the same value, creates the audio player if needed, passes the
        /// mode to it, and sets PlayModelButton's style from the resource keyed by the enum name.
        /// For example, seq looks up the style named seq.
        /// </summary>
        MusicPlayModel musicPlayMode
        {
            get { return _musicPlayMode; }
            set
            {
                _musicPlayMode = value;
                InitAudioPlayer();
                (AudioPlayer as SkyAudioPlayer).SetPlayMode(_musicPlayMode);
                PlayModelButton.Style = this.Resources["" + _musicPlayMode] as Style;
            }
        }

        /// <summary>
        /// The popup closes before the mode applies; UpdatePlayModeConfig then stores the new name.
        /// </summary>
        void seq_model_Checked(object sender, RoutedEventArgs e)
        {
            PlayModelPopup.IsOpen = false;
            musicPlayMode = MusicPlayModel.seq;
            UpdatePlayModeConfig();
        }

        void cycle_model_Checked(object sender, RoutedEventArgs e)
        {
            PlayModelPopup.IsOpen = false;
            musicPlayMode = MusicPlayModel.cycle;
            UpdatePlayModeConfig();
        }
        void random_model_Checked(object sender, RoutedEventArgs e)
        {
            PlayModelPopup.IsOpen = false;
            musicPlayMode = MusicPlayModel.random;
            UpdatePlayModeConfig();
        }

        private void PlayModelButton_Click(object sender, RoutedEventArgs e)
        {
            PlayModelPopup.IsOpen = true;
        }

        /// <summary>
        /// The name is taken on the UI thread and stored under PlayMode by a background thread.
        /// InitAudioPlayer reads the same key back and parses it as a MusicPlayModel name, so the
        /// stored text is the enum name, such as cycle.
        /// </summary>
        private void UpdatePlayModeConfig()
        {
            string playmode = "" + musicPlayMode;
            new Thread(() =>
            {
                Config c = new Config();
                c.set("PlayMode", playmode);
            })
            { IsBackground = true }.Start();
        }
        void Media_Clear_Click(object sender, RoutedEventArgs e)
        {
            // type stays 0 when no tab is checked, so no list is cleared in the view and
            // ClearMedia receives 0.
            int type = 0;
            if (ImageTab.IsChecked == true)
            {
                type = (int)MediaDBType.Image;
                imageViewMode.Clear();
            }
            else if (AudioTab.IsChecked == true)
            {
                type = (int)MediaDBType.Audio;
                audioViewMode.Clear();
            }
            else if (VideoTab.IsChecked == true)
            {
                type = (int)MediaDBType.Video;
                videoViewMode.Clear();
            }
            // The view list is emptied at once on the UI thread while the store is cleared on a
            // worker; the completion handler runs back on the UI thread.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler((object s, DoWorkEventArgs arg) =>
            {
                MediaDB mdb = new MediaDB();
                arg.Result = mdb.ClearMedia(type);
            });
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object o, RunWorkerCompletedEventArgs arg) =>
            {
                // A failed clear leaves the stored items, so the list is filled from the store again.
                if (arg.Error == null)
                    return;
                // Images reload through the same worker_DoWork and worker_RunWorkerCompleted pair
                // the image tab uses on first open. Audio and video use their own loaders, and
                // type 0 also ends in LoadVideos.
                if (type == (int)MediaDBType.Image)
                {
                    BackgroundWorker loader = new BackgroundWorker();
                    loader.DoWork += new DoWorkEventHandler(worker_DoWork);
                    loader.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                    loader.RunWorkerAsync();
                }
                else if (type == (int)MediaDBType.Audio)
                    LoadAudios();
                else
                    LoadVideos();
            });
            worker.RunWorkerAsync();
        }
        void anticlockwise_Click(object sender, RoutedEventArgs e)
        {
            RotateBitmap(-90);
        }
        void clockwise_Click(object sender, RoutedEventArgs e)
        {
            RotateBitmap(90);
        }
        /// <summary>
        /// Targets the selected image, or the first one when nothing is selected (index -1 becomes
        /// 0); an empty list returns. angle is 90 for clockwise and -90 for anticlockwise.
        /// </summary>
        void RotateBitmap(int angle)
        {
            int index = _itemsControl.SelectedIndex;
            if (index < 0)
            {
                index = 0;
            }
            if (index >= _itemsControl.Items.Count)
                return;
            SkyImage item = _itemsControl.Items.GetItemAt(index) as SkyImage;
            if (item == null)
                return;
            // The file is rewritten and the thumbnail refreshed off the UI thread; item and index
            // are captured before the thread starts.
            new Thread(() =>
            {
                BitmapUtils.RotateAndSave(item.FilePath, angle);
                item.UpdateThumb();
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // If the image is still selected, the selection is cleared first so that
                    // setting it back raises SelectionChanged, which plays the rotated image
                    // again. Otherwise, setting index moves the selection back to the rotated
                    // image.
                    if (_itemsControl.SelectedIndex == index)
                    {
                        _itemsControl.SelectedIndex = -1;
                    }
                    _itemsControl.SelectedIndex = index;
                }));
            }).Start();
        }
        /// <summary>
        /// Each tab button selects its page: image 0, audio 1 and video 2, matching the cases in
        /// MediaTab_SelectionChanged.
        /// </summary>
        void AudioTab_Checked(object sender, RoutedEventArgs e)
        {
            MediaTab.SelectedIndex = 1;
            Media_Current_Title.Text = "音乐列表";
        }

        void VideoTab_Checked(object sender, RoutedEventArgs e)
        {
            MediaTab.SelectedIndex = 2;
            Media_Current_Title.Text = "视频列表";
        }

        void ImageTab_Checked(object sender, RoutedEventArgs e)
        {
            MediaTab.SelectedIndex = 0;
            Media_Current_Title.Text = "图片列表";
        }

        /// <summary>
        /// Removes the item bound to the clicked button, through the audio view model only.
        /// </summary>
        private void Media_Item_Del_click(object sender, RoutedEventArgs e)
        {
                Button btn = sender as Button;
                if (btn == null) return;
                SkyMedia m = btn.DataContext as SkyMedia;
                audioViewMode.DeleteItem(m);
        }
        /// <summary>
        /// The slider resets right away on the UI thread, while pushStop waits on a worker for init
        /// to end.
        /// </summary>
        void stop_Click(object sender, RoutedEventArgs e)
        {
                new Thread(() =>
                {
                    initThread.Join();
                    SkyControl.pushStop();
                }).Start();
                progress.Value = 0;
        }
        /// <summary>
        /// While playing, the button toggles pause on the device. Otherwise it calls playnext,
        /// which advances to the next audio or video item instead of replaying the current one.
        /// </summary>
        void play_Click(object sender, RoutedEventArgs e)
        {
            if (isPlaying)//正在播放
            {
                PauseOrResume();
            }
            else
            {
                playnext();
            }
        }

        private void PauseOrResume()
        {
            new Thread(() =>
            {
                initThread.Join();
                SkyControl.pushPauseOrResume();
            })
            { IsBackground = true }.Start();
        }

        void next_Click(object sender, RoutedEventArgs e)
        {
                playnext();
        }
        /// <summary>
        /// Does nothing for images or when no type is set. The audio or video player is created on
        /// demand, which can block on initThread.
        /// </summary>
        void playnext()
        {
            switch (MediaType)
            {
                case SkyMediaType.Audio:
                    InitAudioPlayer();
                    AudioPlayer.Next();
                    break;
                case SkyMediaType.Video:
                    InitVideoPlayer();
                    VideoPlayer.Next();
                    break;
            }
        }
        private void pre_Click(object sender, RoutedEventArgs e)
        {
                switch (MediaType)
                {
                    case SkyMediaType.Audio:
                        InitAudioPlayer();
                        AudioPlayer.Previous();
                        break;
                    case SkyMediaType.Video:
                        InitVideoPlayer();
                        VideoPlayer.Previous();
                        break;
                }
        }
        /// <summary>
        /// The slideshow is stopped, the new index is played, and ScrollIntoView keeps the selected
        /// row visible; IsPlaying is set after MediaType so a type change cannot reset it.
        /// </summary>
        void VideoListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MediaType = SkyMediaType.Video;
            SetImageAutoPlay(false);
                InitVideoPlayer();
                VideoPlayer.Play((sender as ListBox).SelectedIndex);
                IsPlaying = true;
                VideoListBox.ScrollIntoView(VideoListBox.SelectedItem);
        }
        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
        void AudioListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MediaType = local.media.viewmode.SkyMediaType.Audio;
            SetImageAutoPlay(false);
            InitAudioPlayer();
                AudioPlayer.Play((sender as ListBox).SelectedIndex);
                IsPlaying = true;
                AudioListBox.ScrollIntoView(AudioListBox.SelectedItem);
        }

        /// <summary>
        /// Only the first call fetches the instance and attaches the listeners.
        /// </summary>
        void InitMediaControl()
        {
            if (SkyControl == null)
            {
                SkyControl = SkyMediaControl.GetInstance();
                AddListeners();
            }
        }
        /// <summary>
        /// Does nothing when SkyControl is null; removing a handler that is not attached has no
        /// effect in C#, which AddListeners relies on.
        /// </summary>
        void RemoveListeners()
        {
            if (SkyControl == null)
                return;
            SkyControl.OnPlayerNotifyCurrentInfo -= SkyControl_OnPlayerNotifyCurrentInfo;
            SkyControl.OnPlayerNotifyInfo -= SkyControl_OnPlayerNotifyInfo;
            SkyControl.OnConnectNotifyInfo -= SkyControl_OnConnectNotifyInfo;
        }

        void AddListeners()
        {
            if (SkyControl == null)
                return;
            // Detached first, so attaching again on each device change never doubles a handler.
            RemoveListeners();
            SkyControl.OnPlayerNotifyCurrentInfo += SkyControl_OnPlayerNotifyCurrentInfo;
            SkyControl.OnPlayerNotifyInfo += SkyControl_OnPlayerNotifyInfo;
            SkyControl.OnConnectNotifyInfo += SkyControl_OnConnectNotifyInfo;
            // Asks the device for its current state, so the bars and slider catch up through the
            // notification handlers.
            SkyControl.GetMediaInfo();
        }

        /// <summary>
        /// A lost connection marks playback as stopped through the dispatcher; a new connection
        /// asks for the media info again.
        /// </summary>
        void SkyControl_OnConnectNotifyInfo(TransformDevice dev, string connectinfo, bool isconnected)
        {
            if (!isconnected)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.IsPlaying = false;
                }));
            }
            else
            {
                if (SkyControl != null)
                    SkyControl.GetMediaInfo();
            }
        }
        /// <summary>
        /// Unlike audio and video selection, this leaves auto-play unchanged before playing the
        /// selected index.
        /// </summary>
        void _itemsControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MediaType = local.media.viewmode.SkyMediaType.Image;
            InitImagePlayer();
                ImagePlayer.Play((sender as ListBox).SelectedIndex);
                IsPlaying = true;
                _itemsControl.ScrollIntoView(_itemsControl.SelectedItem);
        }

        /// <summary>
        /// Runs on the worker thread; the list of stored image paths becomes e.Result.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            MediaFileUtils mfu = new MediaFileUtils();
            //获取本地图片列表
            e.Result = mfu.GetImages();
        }
        /// <summary>
        /// The list goes straight to imageViewMode without an emptiness check.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            List<string> list = e.Result as List<string>;
            //展示图片
            imageViewMode.AddItems(list);
        }

        /// <summary>
        /// Each page's view model is created only on its first selection, bound as that page's
        /// DataContext and filled from the store; later visits reuse it. Image setup also
        /// initializes ImageTasks with this dispatcher before the view model is built.
        /// </summary>
        private void MediaTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int current = (sender as TabControl).SelectedIndex;
            switch (current)
            {
                case 0:
                    if (imageViewMode == null)
                    {
                        local.media.utils.ImageTasks.getInstance().Init(this.Dispatcher);
                        imageViewMode = new ImageViewMode();
                        BackgroundWorker worker = new BackgroundWorker();
                        worker.DoWork +=
                            new DoWorkEventHandler(worker_DoWork);
                        worker.RunWorkerCompleted +=
                            new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                        worker.RunWorkerAsync();
                        ImageItem.DataContext = imageViewMode;
                    }
                    break;
                case 1:
                    if (audioViewMode == null)
                    {
                        audioViewMode = new AudioViewMode();
                        AudioItem.DataContext = audioViewMode;
                        LoadAudios();
                    }

                    break;
                case 2:
                    if (videoViewMode == null)
                    {
                        videoViewMode = new VideoViewMode();
                        VideoItem.DataContext = videoViewMode;
                        LoadVideos();
                    }
                    break;
            }
        }
        /// <summary>
        /// Loads the stored video paths on a worker; the completion adds them to videoViewMode.
        /// </summary>
        private void LoadVideos()
        {
            BackgroundWorker videoLoader = new BackgroundWorker();
            videoLoader.DoWork +=
                new DoWorkEventHandler(videoLoader_DoWork);
            videoLoader.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(videoLoader_RunWorkerCompleted);
            videoLoader.RunWorkerAsync();
        }
        private void LoadAudios()
        {
            BackgroundWorker audioLoader = new BackgroundWorker();
            audioLoader.DoWork +=
                new DoWorkEventHandler(audioLoader_DoWork);
            audioLoader.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(audioLoader_RunWorkerCompleted);
            audioLoader.RunWorkerAsync();
        }
        /// <summary>
        /// A null or empty result leaves the list as it is; videoViewMode is tested again because
        /// it is read only when the worker finishes.
        /// </summary>
        private void videoLoader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IEnumerable<string> res = e.Result as IEnumerable<string>;
            if (res == null || res.Count() == 0 || videoViewMode == null)
                return;
            videoViewMode.AddItems(res);
        }

        private void videoLoader_DoWork(object sender, DoWorkEventArgs e)
        {
            MediaFileUtils mfu = new MediaFileUtils();
            e.Result = mfu.GetVideos();
        }

        private void audioLoader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IEnumerable<string> res = e.Result as IEnumerable<string>;
            if (res == null || res.Count() == 0)
                return;
            audioViewMode.AddItems(res);
        }

        private void audioLoader_DoWork(object sender, DoWorkEventArgs e)
        {
            MediaFileUtils mfu = new MediaFileUtils();
            e.Result = mfu.GetAudios();
        }

        /// <summary>
        /// The fields are applied on the dispatcher. IsPlaying goes before DonglePlayingType, so
        /// each setter that changes recomputes the bars with the other value as it stands at that
        /// moment. IsPaused comes last and decides the play button style when it changes.
        /// </summary>
        void SkyControl_OnPlayerNotifyInfo(PlayInfo info)
        {
            if (info != null)
            {
                Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        IsPlaying = info.IsPlaying;
                        DonglePlayingType = info.MediaType;
                        IsPaused = info.IsPaused;
                        volume_progress.Value = info.Volume;
                    }), DispatcherPriority.Normal);
            }

        }

        /// <summary>
        /// IsPlaying is read on the notification thread; progress is posted to SetProgress only
        /// while playing, with both values in milliseconds.
        /// </summary>
        void SkyControl_OnPlayerNotifyCurrentInfo(int current, int duration)
        {
            if (IsPlaying)
            {
                Action<int, int> a = new Action<int, int>(SetProgress);
                this.Dispatcher.BeginInvoke(a, current, duration);
            }
            // When fewer than 2000 ms of a known duration remain and the type is 49, the next item
            // is queued once per track. For example, duration 185000 and current 183500 leave
            // 1500, which triggers it. A later notification with more time left rearms it.
            if (duration > 0 && (duration - current) < 2000)
            {
                if (DonglePlayingType == 49 && !IsNextQueued)
                {
                    IsNextQueued = true;
                    Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            playnext();
                        }));
                }
            }
            else if (duration > 0)
            {
                IsNextQueued = false;
            }
        }
        /// <summary>
        /// Written only by the notification handler: set when a next item is queued and cleared
        /// when a later notification shows 2000 ms or more left.
        /// </summary>
        volatile bool IsNextQueued = false;
        /// <summary>
        /// 3,600,000 ms; below it, TimeFormat leaves the hours out.
        /// </summary>
        int OneHour = 1 * 60 * 60 * 1000;
        /// <summary>
        /// Set on the UI thread by the slider release and cleared by SetProgress, which then drops
        /// exactly one progress update.
        /// </summary>
        volatile bool IsSeek = false;
        /// <summary>
        /// Dropping the first update after a seek keeps the slider at the released position instead
        /// of jumping to a position that may predate the seek.
        /// </summary>
        void SetProgress(int current, int duration)
        {
            if (IsSeek)
            {
                IsSeek = false;
                return;
            }
            progress.Maximum = duration;//max就是目录的总时间
            progress.Value = current;
        }

        /// <summary>
        /// For example, 185000 ms gives 03:05, while 3725000 ms reaches the hour and gives
        /// 01:02:05.
        /// </summary>
        private String TimeFormat(int ms)
        {
            String Time;
            TimeSpan ts = TimeSpan.FromMilliseconds(ms);
            if (ms < OneHour)
            {
                Time = String.Format("{0:D2}:{1:D2}", ts.Minutes, ts.Seconds);
            }
            else
            {
                Time = String.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
            }
            return Time;
        }

        /// <summary>
        /// The position is read from the slider on the UI thread. The seek is sent only when
        /// SkyControl already exists, without joining initThread.
        /// </summary>
        void progress_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IsSeek = true;
            int seekPos = (int)progress.Value;
            if (SkyControl != null)
                new Thread(() => { SkyControl.pushSeek(seekPos); }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Rewrites both labels on each slider change; Value 65000 with Maximum 185000 shows 01:05
        /// and 03:05. Maximum is the duration last set by SetProgress.
        /// </summary>
        void progress_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider progress = sender as Slider;
            String current = TimeFormat((int)progress.Value);
            String duration = TimeFormat((int)progress.Maximum);
            progressStart.Text = current;
            progressText.Text = duration;
        }
        /// <summary>
        /// Any player that already exists takes the new device at once; the others get it when
        /// created.
        /// </summary>
        void UpdateCurrentDevice()
        {
            if (VideoPlayer != null)
            {
                VideoPlayer.CurrentDevice = currentDevice;
            }
            if (ImagePlayer != null)
            {
                ImagePlayer.CurrentDevice = currentDevice;
            }
            if (AudioPlayer != null)
            {
                AudioPlayer.CurrentDevice = currentDevice;
            }
            // For a TV device, the SkyControl listeners are detached, IsPlaying is cleared and
            // TvControllGrid replaces the bars. Any other device reattaches the listeners and
            // hides that grid.
            bool isTv = TransformDevice.IsTv(currentDevice);
            if (isTv)
            {
                RemoveListeners();
            }
            else
            {
                AddListeners();
            }
            // The visibility work is posted to the dispatcher so it runs on the UI thread
            // whichever thread called this.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (isTv)
                {
                    IsPlaying = false;
                    if (TvControllGrid.Visibility != Visibility.Visible)
                    {
                        TvControllGrid.Visibility = Visibility.Visible;
                        ImageControl.Visibility = Visibility.Collapsed;
                        Audio_Video_Control.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    if (TvControllGrid.Visibility != Visibility.Collapsed)
                    {
                        TvControllGrid.Visibility = Visibility.Collapsed;
                    }
                }
            }));
        }

        /// <summary>
        /// Blocks the caller, usually the UI thread from a click or selection, until init ends,
        /// then builds the player around VideoListBox, the server and the control.
        /// </summary>
        void InitVideoPlayer()
        {
            if (VideoPlayer == null)
            {
                initThread.Join();
                VideoPlayer = new SkyVideoPlayer(VideoListBox, httpServer, SkyControl);
                VideoPlayer.CurrentDevice = this.currentDevice;
            }
        }
        void InitAudioPlayer()
        {
            if (AudioPlayer == null)
            {
                initThread.Join();
                // Built with the current mode. The saved mode is read on a background thread and
                // applied on the dispatcher through musicPlayMode, whose InitAudioPlayer call then
                // finds the player already set. An empty saved value falls back to seq.
                AudioPlayer = new SkyAudioPlayer(AudioListBox, _musicPlayMode, httpServer, SkyControl);
                AudioPlayer.CurrentDevice = this.currentDevice;
                new Thread(() =>
                    {
                        Config c = new Config();
                        string pm = c.get("PlayMode");
                        if (string.IsNullOrEmpty(pm)) pm = "seq";
                        MusicPlayModel pmm = (MusicPlayModel)Enum.Parse(typeof(MusicPlayModel), pm);
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            musicPlayMode = pmm;
                        }));
                    })
                            { IsBackground = true }.Start();
            }
        }
        void InitImagePlayer()
        {
            if (ImagePlayer == null)
            {
                initThread.Join();
                ImagePlayer = new SkyImagePlayer(_itemsControl, httpServer, SkyControl);
                ImagePlayer.CurrentDevice = this.currentDevice;
            }
        }

        /// <summary>
        /// Created lazily by the Init methods and kept from then on; UpdateCurrentDevice updates
        /// only the ones that exist.
        /// </summary>
        SkyAbsMediaPlayer VideoPlayer = null;
        SkyAbsMediaPlayer ImagePlayer = null;
        SkyAbsMediaPlayer AudioPlayer = null;
	}
}
