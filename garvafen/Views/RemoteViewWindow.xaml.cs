/*
 * Shows a remote device's live screen frames in a window, switching between a logo, an on-screen
 * message and the received picture. Frame bytes arrive either through BeamOp client property
 * changes or through Messenger notifications. Both paths copy the bytes into _buffer under
 * mUpdateMtx, and the per-frame rendering handler copies _buffer into the WriteableBitmap that the
 * Image control displays. Download and Copy turn that bitmap into a JPEG file or a clipboard image
 * and show a status that a timer hides two seconds later. Closing hides the window, blanks the
 * frame, sends a "CloseRVWindow" message, detaches every handler and then really closes.
 */
using garvafen.Model;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Threading;

namespace garvafen.Views
{
    // Interaction logic for RemoteViewWindow.xaml
    public partial class RemoteViewWindow : Window
    {
        /// <summary>
        /// Win32 block copy that SafeClear uses to overwrite the bitmap's back buffer with the
        /// blank frame in one call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr destination, IntPtr source, uint length);

        #region ...test copy & save  
        /// <summary>
        /// Same size as _buffer and only ever read after construction, so it stays a blank frame
        /// for SafeClear to copy into the bitmap.
        /// </summary>
        private readonly byte[] _blankImage;
        private WriteableBitmap _bitmap;
        /// <summary>
        /// Latest received frame bytes. Each received frame replaces it with a fresh copy, and
        /// SafeClear zeroes it; every read and write goes through mUpdateMtx.
        /// </summary>
        private byte[] _buffer;
        /// <summary>
        /// ImageWidth and ImageHeight are changed only by "UpdateRViewWidthHeight". The rendering
        /// handler uses them for the write rectangle and stride, and skips drawing while either is
        /// zero.
        /// </summary>
        private int ImageWidth = 1920;
        private int ImageHeight = 1080;
        private int ImageBytesPerPixel = 3;
        /// <summary>
        /// Guards _buffer and the bitmap's back buffer between the message handlers and the
        /// rendering handler; every WaitOne in this class is paired with a ReleaseMutex.
        /// </summary>
        Mutex mUpdateMtx = new Mutex();
        #endregion

        /// <summary>
        /// Registered under the name "title" and bound one-way to the data context's "title". Every
        /// change runs OnTitleValueChanged, which retitles the window, raises it and resubscribes
        /// the rendering handler.
        /// </summary>
        public static readonly DependencyProperty TitleNameProperty =
      DependencyProperty.Register(
        "title", typeof(string),
        typeof(RemoteViewWindow),
        new PropertyMetadata(new PropertyChangedCallback(OnTitleValueChanged))
      );

        public string TitleName
        {
            get => (string)GetValue(TitleNameProperty);
            set => SetValue(TitleNameProperty, value);
        }

        private string DeviceName;
        private string TitleDefaultName;

        private double _viewBoxScale_x;
        private double _viewBoxScale_y;


        /// <summary>
        /// Each of these timers hides its status text and check icon two seconds after a save or
        /// copy.
        /// </summary>
        private DispatcherTimer timerDownload;
        private DispatcherTimer timerCopy;

        /// <summary>
        /// Fires once, 10 ms after an unexpected stop, and switches the OSD text to the
        /// disconnected message.
        /// </summary>
        private DispatcherTimer timerChangeOSD;
        private DispatcherTimer timerRVCopyBlock;

        private ImageSource LogoBM;
        private bool bChangeResolution = false;
        /// <summary>
        /// bUseLogo chooses the logo over the received frame, and bStopOSD shows the OSD text
        /// instead of the image. The message handlers set both flags, and
        /// CompositionTarget_Rendering reads them on every frame.
        /// </summary>
        private bool bUseLogo;
        private bool bStopOSD;

        MyBeamOpClient mybeamopclient;

        public RemoteViewWindow(string deviceName)
        {
            InitializeComponent();

            this.SetBinding(TitleNameProperty, new Binding("title") { Mode = BindingMode.OneWay });

            mybeamopclient = MyBeamOpClient.Instance;
            // Detached in RVClosing so the shared client stops calling into this window once it is
            // closing.
            mybeamopclient.PropertyChanged += OnBeamOpModelPropertyChanged;

            this.DeviceName = deviceName;
            TitleDefaultName = "Remote View : " + deviceName;

            Closing += RVClosing;
            this.Loaded += RVLoaded;
            StateChanged += RemoteViewWindow_StateChanged;
            SourceInitialized += Window_SourceInitialized;

            TitleName = TitleDefaultName;
            Icon = new BitmapImage(new Uri("pack://application:,,,/Resources/RviewIco.png"));
            LogoBM = new BitmapImage(new Uri("pack://application:,,,/Resources/BelvefenLogo.png"));

            // 1920 × 1080 × 3 bytes per Rgb24 pixel gives 6,220,800 bytes for each of the two
            // arrays.
            _blankImage = new byte[ImageWidth * ImageHeight * ImageBytesPerPixel];
            // Rgb24 matches the three bytes per pixel that _buffer and _blankImage are sized for.
            _bitmap = new WriteableBitmap(1920, 1080, 96, 96, PixelFormats.Rgb24, null);
            _buffer = new byte[ImageWidth * ImageHeight * ImageBytesPerPixel];

            bUseLogo = true;
            bStopOSD = false;
            OSD.Text = (string)System.Windows.Application.Current.FindResource("REMOTE_VIEW_DISABLED");

            timerDownload = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            timerDownload.Tick += CheckDownloadStatusVisibility;

            timerCopy = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            timerCopy.Tick += CheckCopyStatusVisibility;

            timerChangeOSD = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(10) };
            timerChangeOSD.Tick += (sender, args) =>
            {
                timerChangeOSD.Stop();
                OSD.Text = (string)System.Windows.Application.Current.FindResource("REMOTE_VIEW_DISCONNECTED");
            };

            // Re-enables the Copy button 100 ms after OnCopy disables it, then stops itself.
            timerRVCopyBlock = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            timerRVCopyBlock.Tick += (s, a) =>
            {
                RVCopy.IsEnabled = true;
                timerRVCopyBlock.Stop();
            };

            // Every NotificationMessage goes to HandleMessage until ClosingTasks unregisters this
            // window.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<NotificationMessage>(this, HandleMessage);
        }

        #region ...(utility) Save captured image to local file.

        /// <summary>
        /// Set once in ClosingTasks; after that, frame updates and the status-hiding timers do
        /// nothing.
        /// </summary>
        bool mShutdown = false;

        /// <summary>
        /// Walks the installed GDI+ decoder list and returns the first entry whose FormatID equals
        /// the format's Guid, or null when none matches.
        /// </summary>
        public static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        /// <summary>
        /// Round-trips the bitmap through an in-memory PNG so the result no longer shares pixels
        /// with _bitmap; decoding is scaled to ImageWidth × ImageHeight.
        /// </summary>
        public BitmapImage ConvertWriteableBitmapToBitmapImage(WriteableBitmap wbm)
        {
            BitmapImage bmImage = new BitmapImage();
            using (MemoryStream stream = new MemoryStream())
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(wbm));
                encoder.Save(stream);
                // The image is decoded from the stream's position: back to the PNG's start.
                stream.Position = 0;
                bmImage.BeginInit();
                // OnLoad reads every pixel during EndInit, which is required because the stream is
                // disposed when the using block ends.
                bmImage.CacheOption = BitmapCacheOption.OnLoad;
                bmImage.StreamSource = stream;
                bmImage.DecodePixelWidth = ImageWidth;
                bmImage.DecodePixelHeight = ImageHeight;
                bmImage.EndInit();
                // Frozen so that OnCopy can pass the image to its separate clipboard thread.
                bmImage.Freeze();
            }
            return bmImage;
        }

        /// <summary>
        /// Saves the displayed frame as a JPEG at quality 85 in the user's Downloads folder, then
        /// shows the saved status for two seconds. Stopping the timer first restarts that
        /// two-second period when saves come quickly one after another.
        /// </summary>
        public void OnDownload(object sender, RoutedEventArgs e)
        {
            timerDownload.Stop();
            BitmapImage bitmapimage = ConvertWriteableBitmapToBitmapImage(_bitmap);
            System.Drawing.Bitmap bitmap = BitmapImage2Bitmap(bitmapimage);
            System.Drawing.Imaging.EncoderParameters encoderParameters = new System.Drawing.Imaging.EncoderParameters(1);
            System.Drawing.Imaging.EncoderParameter encoderParameter = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 85L);
            encoderParameters.Param[0] = encoderParameter;
            ImageCodecInfo myImageCodecInfo = GetEncoder(ImageFormat.Jpeg);

            // Month, day, hour, minute and second with no year, giving DeviceName_MMddHHmmss.jpg;
            // two saves within the same second target the same path.
            string format = "MMddHHmmss";
            string dateTime = DateTime.Now.ToString(format);

            string filePath = KnownFolders.GetPath(KnownFolder.Downloads) + "/" + this.DeviceName+"_"+dateTime + ".jpg";
            bitmap.Save(filePath, myImageCodecInfo, encoderParameters);
            bitmap.Dispose();

            DownloadStatus.Text = (string)System.Windows.Application.Current.FindResource("IMAGE_SAVED");
            DownloadStatus.Visibility = Visibility.Visible;
            this.DownloadOK.Visibility = Visibility.Visible;
            timerDownload.Start();
        }
        #endregion

        /// <summary>
        /// Static callback that the dependency-property metadata requires; it forwards the change
        /// to the window instance that changed.
        /// </summary>
        private static void OnTitleValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var rw = o as RemoteViewWindow;

            rw.callTitleValueChangedMethod(e);
        }
        /// <summary>
        /// Synchronously, at background priority, shows, restores and activates the first
        /// RemoteViewWindow among the application's windows.
        /// </summary>
        private void BringRemoteViewWindowBacktoFront()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (ThreadStart)(() =>
            {
                var rw = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is RemoteViewWindow) as RemoteViewWindow;
                if (rw != null)
                {
                    if (!rw.IsVisible)
                    {
                        rw.Show();
                    }

                    if (rw.WindowState == WindowState.Minimized)
                    {
                        rw.WindowState = WindowState.Normal;
                    }

                    rw.Activate();
                    // Switching Topmost on and straight back off raises the window above the
                    // others without leaving it pinned on top.
                    rw.Topmost = true;  // important
                    rw.Topmost = false; // important
                    rw.Focus(); // important
                }
            }));
        }


        #region ...atutility

        private void Window_SourceInitialized(object sender, EventArgs ea)
        {
        }

        private void RemoteViewWindow_StateChanged(object sender, EventArgs e)
        {
        }
        #endregion
        /// <summary>
        /// Runs for each new title value, including the one the constructor sets.
        /// </summary>
        private void callTitleValueChangedMethod(DependencyPropertyChangedEventArgs e)
        {
            this.Title = (string)e.NewValue;

            BringRemoteViewWindowBacktoFront();

            // Removing the handler before adding it keeps exactly one rendering subscription,
            // however often the title changes.
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            CompositionTarget.Rendering += CompositionTarget_Rendering;

        }
        /// <summary>
        /// Hides the download status once and stops the timer, so the timer acts as a one-shot
        /// delay; after shutdown it returns without touching any controls.
        /// </summary>
        private void CheckDownloadStatusVisibility(object sender, EventArgs e)
        {
            if (this.mShutdown)
            {
                return;
            }

            if (this.DownloadStatus.Visibility == Visibility.Visible)
            {
                DownloadStatus.Visibility = Visibility.Collapsed;
                this.DownloadOK.Visibility = Visibility.Collapsed;
            }
            timerDownload.Stop();
        }
        /// <summary>
        /// Same one-shot pattern as CheckDownloadStatusVisibility, applied to the copy status.
        /// </summary>
        private void CheckCopyStatusVisibility(object sender, EventArgs e)
        {
            if (this.mShutdown)
            {
                return;
            }

            if (this.CopyStatus.Visibility == Visibility.Visible)
            {
                this.CopyStatus.Visibility = Visibility.Collapsed;
                this.CopyOK.Visibility = Visibility.Collapsed;
            }
            timerCopy.Stop();
        }
        /// <summary>
        /// Cancels this first close and hides the window instead, so that ClosingTasks can clean up
        /// and then close it for real.
        /// </summary>
        private void RVClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.mybeamopclient.PropertyChanged -= OnBeamOpModelPropertyChanged;

            e.Cancel = true;
            // Hide and Close may not be called while the window is closing: they run once this
            // cancelled close has ended.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Hide();
                ClosingTasks();
            }));

            return;
        }
        /// <summary>
        /// Order matters here. The frame is blanked and mShutdown is set first, so late frames are
        /// ignored. Closing is detached before the final Close, so RVClosing does not cancel that
        /// close again.
        /// </summary>
        private void ClosingTasks()
        {
            SafeClear();
            mShutdown = true;

            /* send a message to MainWindow
             */
            GCHandleProvider handlep = new GCHandleProvider(true);
            // The boolean travels as the provider's pointer. The provider is disposed as soon as
            // Send returns, so receivers must read the content during delivery.
            NotificationMessage msgobj = new NotificationMessage
            {
                MsgName = "CloseRVWindow",
                MsgType = NotificationMessage.eMsgType.eBoolean,
                MsgContent = handlep.Pointer
            };

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(msgobj);
            handlep.Dispose();

            timerDownload.Tick -= CheckDownloadStatusVisibility;
            timerCopy.Tick -= CheckCopyStatusVisibility;
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            StateChanged -= RemoteViewWindow_StateChanged;
            Closing -= RVClosing;
            SourceInitialized -= Window_SourceInitialized;

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister(this);

            this.Close();
        }
        /// <summary>
        /// Under mUpdateMtx, zeroes the pending frame and overwrites the bitmap's back buffer with
        /// _blankImage. It then marks the whole bitmap dirty so WPF redraws it. The method is
        /// unsafe so that fixed can pin _blankImage for the raw copy.
        /// </summary>
        private unsafe void SafeClear()
        {
            mUpdateMtx.WaitOne();

            Array.Clear(_buffer, 0, _buffer.Length);

            // Pinning keeps the array from moving while CopyMemory reads _blankImage.Length bytes
            // from it.
            fixed (byte* pBlankImage = _blankImage)
            {
                _bitmap.Lock();

                CopyMemory(_bitmap.BackBuffer, (IntPtr)pBlankImage, (uint)_blankImage.Length);

                _bitmap.AddDirtyRect(new Int32Rect(0, 0, _bitmap.PixelWidth, _bitmap.PixelHeight));

                _bitmap.Unlock();

            }

            mUpdateMtx.ReleaseMutex();
        }
        /// <summary>
        /// Runs once per WPF frame. It chooses between the OSD text and the image, then shows
        /// either the logo or the latest frame copied from _buffer.
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            if (ImageWidth == 0 || ImageHeight == 0)
            {
                return;
            }

            if (bStopOSD)
            {
                this.OSD.Visibility = System.Windows.Visibility.Visible;
                this.Image.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {

                this.OSD.Visibility = System.Windows.Visibility.Hidden;
                this.Image.Visibility = System.Windows.Visibility.Visible;
            }

            // The logo is shown at its native size, and the gray background is set only while the
            // OSD text is not showing.
            if (bUseLogo)
            {
                Image.Source = LogoBM;
                Image.Stretch = System.Windows.Media.Stretch.None;
                if(!bStopOSD)
                    ImageCanvas.Background = new SolidColorBrush(Color.FromArgb(255, 60, 60, 60));
            }
            else
            {
                // The mutex is held across the whole write so that a handler cannot swap _buffer
                // in the middle of the copy.
                mUpdateMtx.WaitOne();
                // Bytes per row, for example 1920 × 24 / 8 = 5760 for Rgb24. WritePixels reads
                // ImageWidth × ImageHeight pixels from _buffer, starting at offset 0.
                var stride = ImageWidth * _bitmap.Format.BitsPerPixel / 8;
                // A size beyond the bitmap's, or a frame shorter than that size, is not drawn.
                if (ImageWidth <= _bitmap.PixelWidth && ImageHeight <= _bitmap.PixelHeight && _buffer.Length >= stride * ImageHeight)
                {
                    _bitmap.Lock();
                    _bitmap.WritePixels(
                        new Int32Rect(0, 0,
                                        ImageWidth,
                                        ImageHeight),
                        _buffer,
                        stride,
                        0
                    );

                    _bitmap.Unlock();
                }
                mUpdateMtx.ReleaseMutex();

                Image.Source = _bitmap;
                Image.Stretch = System.Windows.Media.Stretch.Uniform;
            }
        }
        /// <summary>
        /// Copies the displayed frame to the clipboard and shows the copied status for two seconds;
        /// the button stays disabled until timerRVCopyBlock fires.
        /// </summary>
        private void OnCopy(object sender, RoutedEventArgs e)
        {
            this.timerCopy.Stop();

            this.RVCopy.IsEnabled = false;
            BitmapImage bitmap = ConvertWriteableBitmapToBitmapImage(_bitmap);
            // The clipboard needs a single-threaded-apartment thread. Join makes the UI wait until
            // the copy has finished before it shows the status.
            Thread staThread = new Thread(() => System.Windows.Clipboard.SetImage(bitmap));
            staThread.SetApartmentState(ApartmentState.STA);
            staThread.Start();
            staThread.Join();

            CopyStatus.Text = (string)System.Windows.Application.Current.FindResource("IMAGE_COPIED");
            CopyStatus.Visibility = Visibility.Visible;
            this.CopyOK.Visibility = Visibility.Visible;
            timerCopy.Start();
            
            timerRVCopyBlock.Start();   // To prevent coppy to clipboard repeatedly in a short time.
        }

        /// <summary>
        /// Converts the image through an in-memory BMP into a GDI+ bitmap, which OnDownload then
        /// saves as a JPEG.
        /// </summary>
        System.Drawing.Bitmap BitmapImage2Bitmap(BitmapImage bitmapImage)
        {
            // BitmapImage -> Bitmap
            using (System.IO.MemoryStream outStream = new System.IO.MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(outStream);

                // A Bitmap built from a stream needs that stream kept open, so copying it gives a
                // bitmap that stays valid after the using block disposes the stream.
                using (bitmap)
                {
                    return new System.Drawing.Bitmap(bitmap);
                }
            }
        }

        /// <summary>
        /// Handles change notices from the BeamOp client, which may arrive off the UI thread. It
        /// reads the changed property by reflection, acts only on "NotifyBeamOpPropertyChange", and
        /// branches on the inner BeamOpProperty name.
        /// </summary>
        private void OnBeamOpModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            object propertyValue = sender.GetType().GetProperty(e.PropertyName).GetValue(sender);

            if (e.PropertyName == "NotifyBeamOpPropertyChange")
            {
                BeamOpProperty beamOpProperty = propertyValue as BeamOpProperty;
                switch (beamOpProperty.PropertyName)
                {
                    case "UpdateRVDeviceName":
                        // Invoked on the UI thread because this step clears the bitmap and sets
                        // the title and the OSD text.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            SafeClear();
                            string deviceName = beamOpProperty.DeviceName;
                            this.DeviceName = deviceName;
                            TitleName = "Remote View : " + deviceName;
                            bUseLogo = true;
                            OSD.Text = (string)System.Windows.Application.Current.FindResource("REMOTE_VIEW_DISABLED");
                        }));
                        break;
                    // Frames that arrive after shutdown are dropped.
                    case "OnReceivedRemoteViewBuffer":
                        if (this.mShutdown)
                        {
                            break;
                        }
                        byte[] imgbuf = beamOpProperty.rvBuffer;

                        if ((imgbuf != null) && (imgbuf.Length != 0))
                        {
                            bUseLogo = false;
                            bStopOSD = false;
                            mUpdateMtx.WaitOne();
                            // Stores a copy made by ToArray, so later changes to the sender's
                            // array never reach the displayed frame.
                            _buffer = imgbuf.ToArray();
                            mUpdateMtx.ReleaseMutex();
                        }
                        else
                        {
                            // A null or empty buffer switches back to the logo, and _buffer keeps
                            // its old bytes.
                            bUseLogo = true;
                        }
                        imgbuf = null;


                        break;
                }
            }
        }

        /// <summary>
        /// Receives Messenger notifications whose MsgContent is a GCHandle pointer, and each case
        /// casts Target to the type its message name carries. Frame and size updates follow the
        /// same rules as the BeamOp path, while the start and stop cases set the display flags.
        /// </summary>
        private void HandleMessage(NotificationMessage msgobj)
        {
            GCHandle handle = (GCHandle)msgobj.MsgContent;


            switch (msgobj.MsgName)
            {
                // Ignored after shutdown. A non-empty buffer is copied under the mutex; otherwise
                // the logo is shown.
                case "UpdateRViewBuffer":
                    if (this.mShutdown)
                    {
                        break;
                    }
                    var target = (byte[])handle.Target;

                    if ((target != null) && (target.Length != 0))
                    {
                        bUseLogo = false;
                        bStopOSD = false;
                        mUpdateMtx.WaitOne();
                        _buffer = target.ToArray();
                        mUpdateMtx.ReleaseMutex();
                    }
                    else
                    {
                        bUseLogo = true;
                    }
                    target = null;

                    
                    handle.Target = null;

                    break;
                // ImageWidth and ImageHeight change only when the size is actually different, and
                // the rendering handler uses the new values on its next write.
                case "UpdateRViewWidthHeight":
                    var val = (Tuple<int, int>)handle.Target;
                    if (this.ImageWidth != val.Item1 || this.ImageHeight != val.Item2)
                    {
                        this.ImageWidth = val.Item1;
                        this.ImageHeight = val.Item2;
                        bChangeResolution = true;
                    }
                    val = null;

                    
                    handle.Target = null; // must
                    break;
                case "UpdateRVDeviceName":
                    // Update RV window title name.
                    string deviceName = (string)handle.Target;
                    this.DeviceName = deviceName;
                    TitleName = "Remote View : " + deviceName;
                    bUseLogo = true;
                    break;
                // Target is a bool that says whether to show the logo.
                case "NoRViewBuffer":
                    bUseLogo = (bool)handle.Target;
                    break;
                // Blanks the frame and resets the OSD text. The flags are set on a pool thread, so
                // the image may replace the logo only on a later rendering frame.
                case "StartRVStreambyServer":
                    SafeClear();
                    Task.Factory.StartNew(() =>
                    {
                        bUseLogo = false;
                        bStopOSD = false;
                    });
                    
                    OSD.Text = (string)System.Windows.Application.Current.FindResource("REMOTE_VIEW_DISABLED");
                    
                    break;
                case "StopRVStreambyServer":
                    Task.Factory.StartNew(() =>
                    {
                        bUseLogo = true;
                        bStopOSD = true;
                    });

                    break;
                // Like StopRVStreambyServer, except that the timer also replaces the OSD text with
                // the disconnected message 10 ms later.
                case "StopRVStreamUnexpected":
                    timerChangeOSD.Start();

                    Task.Factory.StartNew(() =>
                    {
                        bUseLogo = true;
                        bStopOSD = true;
                    });
                    break;
            }
            return;

        }
        #region ...subclass WndProc to change window movement behavior
        const int WM_ENTERSIZEMOVE = 0x0231; //WM_ENTERSIZEMOVE = 561;
        const int WM_EXITSIZEMOVE = 0x0232; //WM_EXITSIZEMOVE = 562;

        Size previousSize, newSize;
        /// <summary>
        /// Hooked into the window's message loop in RVLoaded. It records the window size when a
        /// move or resize starts, and when it ends it passes the before and after sizes to
        /// FixResizeScale. It always returns zero and marks both messages handled.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_ENTERSIZEMOVE:
                    previousSize = new Size { Height = this.Height, Width = this.Width };
                    handled = true;
                    break;
                case WM_EXITSIZEMOVE:
                    newSize = new Size { Height = this.Height, Width = this.Width };
                    FixResizeScale(previousSize, newSize);
                    handled = true;
                    break;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Brings the window back to the MinWidth:MinHeight ratio after a drag, keeping whichever
        /// edge changed. With 960 × 580 the ratio is about 1.655, and ratios are compared after
        /// flooring ratio × 100, so 165 matches 165. A height of 700 sets the width to about
        /// 1158.6; if only the width changed to 1200, the height becomes 725.
        /// </summary>
        private void FixResizeScale(Size previousSize, Size newSize)
        {
            double windowStandardRatio = this.MinWidth / this.MinHeight;

            double currentWindowRation = this.Width / this.Height;
            //If the ratio is kept, no need to resize again
            if (Math.Floor(currentWindowRation * 100) == Math.Floor(windowStandardRatio * 100))
            {
                return;
            }

            //Pre-define the technique requirement "Window can only be shrunk"
            if (Math.Abs(newSize.Height - previousSize.Height) > 0)
            {
                this.Height = newSize.Height;
                this.Width = newSize.Height * windowStandardRatio;
            }
            else if (Math.Abs(newSize.Width - previousSize.Width) > 0)
            {
                this.Height = newSize.Width / windowStandardRatio;
                this.Width = newSize.Width;
            }
        }

        #endregion

        /// <summary>
        /// The hook needs the window's HWND, which exists by the time Loaded fires.
        /// </summary>
        private void RVLoaded(object sender, RoutedEventArgs e)
        {
            var wih = new WindowInteropHelper(this);
            var hwnd = wih.Handle;
            var source = HwndSource.FromHwnd(hwnd);
            source.AddHook(WndProc);
        }
    }
}
