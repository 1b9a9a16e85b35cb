using System;
using System.Drawing;
using System.Windows.Forms;
using DataNetBase.Devices;

namespace DataNetBase.DeviceIconBox
{
    /// <summary>
    /// The icon of a device on the map: its state image (the layers the device module chooses),
    /// battery and antenna state, a progress bar for the command queue or a download, and the
    /// device's label beside it. Positions are kept relative to the map (0..1).
    /// </summary>
    public class DeviceBox : TransPicturebox
    {
        public enum AntennaStatesEnum { NoImage, Disconnect, L0, L1, L2, L3, L4, L5, Usb, GSMUSBConnected, GSMUSBDiconnected, SessionNotOpened }

        public enum BackgroundStatesEnum
        {
            NoImage, OfflineCoordinator, OfflineLogger, OfflineRepeater, OnlineCoordinator, OnlineNotRunning,
            OnlineNotRunningBatteryEmpty, OnlineNotRunningBatteryHalfFull, OnlineNotRunningTethered, OnlineNotRunningUnknown,
            OnlineRepeater, OnlineRunning, OnlineUndefinedDevice, UnknownOfflineCoordinator, UnknownOfflineRepeater, UnknownOnlineCoordinator
        }

        public enum BatteryStatesEnum { NoImage, BatteryEmpty, BatteryHalfFull, BatteryFull, BatteryUnknown, Charging, Connected_To_Chamber }

        private readonly ProgressBar QueueProgressBar = new ProgressBar { Dock = DockStyle.Bottom, Height = 6, Visible = false };
        private readonly Timer BlinkTimer = new Timer { Interval = 250 };
        private int BlinksLeft;
        private byte _QueueProgress;

        public GenericDevice DeviceInfo { get; set; }
        public Label DeviceLabel { get; set; }

        public AntennaStatesEnum AntennaState { get; set; }
        public BackgroundStatesEnum BackgroundState { get; set; }
        public BatteryStatesEnum BatteryState { get; set; }

        public bool Downloading { get; set; }
        public bool IconImageMustBeUpdated { get; set; }
        public int RefreshChildrenConnectionsProgress { get; set; }

        public DeviceBox(GenericDevice DeviceInfo)
        {
            this.DeviceInfo = DeviceInfo;
            Size = DeviceInfo == null ? new Size(48, 48) : DeviceInfo.GetDeviceBoxSize();
            DeviceLabel = new Label { AutoSize = true, BackColor = Color.Transparent, Text = DeviceInfo == null ? "" : DeviceInfo.Comment };
            Controls.Add(QueueProgressBar);
            BlinkTimer.Tick += BlinkTimer_Tick;
            ParentChanged += (s, e) =>
            {
                if (Parent != null && DeviceLabel.Parent != Parent)
                    Parent.Controls.Add(DeviceLabel);
            };
        }

        public DeviceBox() : this(null) { }

        #region Label and position
        public string Caption
        {
            get { return DeviceLabel.Text; }
            set { DeviceLabel.Text = value; }
        }

        public string DeviceLabelText
        {
            get { return Caption; }
            set { Caption = value; }
        }

        private float Relative(int Position, int Size) { return Size == 0 ? 0 : (float)Position / Size; }

        public float RelativeX
        {
            get { return Parent == null ? 0 : Relative(Left, Parent.ClientSize.Width); }
            set { if (Parent != null) Left = (int)(value * Parent.ClientSize.Width); }
        }

        public float RelativeY
        {
            get { return Parent == null ? 0 : Relative(Top, Parent.ClientSize.Height); }
            set { if (Parent != null) Top = (int)(value * Parent.ClientSize.Height); }
        }

        public float DeviceLabelRelativeX
        {
            get { return Parent == null ? 0 : Relative(DeviceLabel.Left, Parent.ClientSize.Width); }
            set { if (Parent != null) DeviceLabel.Left = (int)(value * Parent.ClientSize.Width); }
        }

        public float DeviceLabelRelativeY
        {
            get { return Parent == null ? 0 : Relative(DeviceLabel.Top, Parent.ClientSize.Height); }
            set { if (Parent != null) DeviceLabel.Top = (int)(value * Parent.ClientSize.Height); }
        }

        public void Show(bool Visible)
        {
            this.Visible = Visible;
            DeviceLabel.Visible = Visible;
        }
        #endregion

        #region Progress
        public byte QueueProgress
        {
            get { return _QueueProgress; }
            set { UpdateQueueProgress(value, value > 0); }
        }

        /// <summary>Shows the progress (0..100) of the command queue or download; 0 hides the bar.</summary>
        public void UpdateQueueProgress(int Progress, bool ShowBar)
        {
            _QueueProgress = (byte)Math.Max(0, Math.Min(100, Progress));
            QueueProgressBar.Style = ProgressBarStyle.Continuous;
            QueueProgressBar.Value = _QueueProgress;
            QueueProgressBar.Visible = ShowBar && (_QueueProgress > 0 || Downloading);
            if (_QueueProgress >= 100)
                Downloading = false;
        }

        public void UpdateQueueProgress(int Progress)
        {
            UpdateQueueProgress(Progress, Progress > 0);
        }

        /// <summary>A running bar for work of unknown length; Speed is the marquee period in ms.</summary>
        public void ShowProgressBar(int Speed)
        {
            QueueProgressBar.Style = ProgressBarStyle.Marquee;
            QueueProgressBar.MarqueeAnimationSpeed = Speed;
            QueueProgressBar.Visible = true;
        }
        #endregion

        #region State images
        public void UpdateBatteryState(byte BatteryLevel, bool ForceUpdateImage)
        {
            BatteryStatesEnum State;
            if (BatteryLevel > 100) State = BatteryStatesEnum.BatteryUnknown;
            else if (BatteryLevel <= 10) State = BatteryStatesEnum.BatteryEmpty;
            else if (BatteryLevel <= 50) State = BatteryStatesEnum.BatteryHalfFull;
            else State = BatteryStatesEnum.BatteryFull;
            if (State != BatteryState || ForceUpdateImage)
            {
                BatteryState = State;
                UpdateImage();
            }
        }

        public void UpdateAntennaState(AntennaStatesEnum State, bool ForceUpdateImage)
        {
            if (State != AntennaState || ForceUpdateImage)
            {
                AntennaState = State;
                UpdateImage();
            }
        }

        /// <summary>The device draws its state again (GenericDevice.UpdateImage).</summary>
        public void UpdateImage()
        {
            IconImageMustBeUpdated = false;
            if (DeviceInfo != null)
                DeviceInfo.UpdateImage();
            else
                Invalidate();
        }

        public void UpdateIcon()
        {
            UpdateImage();
        }

        /// <summary>
        /// Composes the icon from the layers the device chose: background first, then the state,
        /// the battery and the antenna image (a null layer is left out).
        /// </summary>
        public void UpdateStateImage(GenericDevice DeviceInfo, Image StateImage, Image BatteryImage, Image AntennaImage, Image BackgroundImage)
        {
            if (DeviceInfo != null)
                this.DeviceInfo = DeviceInfo;
            Bitmap Icon = new Bitmap(Math.Max(1, Width), Math.Max(1, Height));
            using (Graphics g = Graphics.FromImage(Icon))
            {
                foreach (Image Layer in new[] { BackgroundImage, StateImage, BatteryImage, AntennaImage })
                    if (Layer != null)
                        g.DrawImage(Layer, new Rectangle(0, 0, Icon.Width, Icon.Height));
            }
            Image = Icon;
            Invalidate();
        }
        #endregion

        #region Blinking
        public void StartBlinking()
        {
            BlinksLeft = 8;
            BlinkTimer.Start();
        }

        private void BlinkTimer_Tick(object sender, EventArgs e)
        {
            Visible = !Visible;
            if (--BlinksLeft <= 0)
            {
                BlinkTimer.Stop();
                Visible = true;
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                BlinkTimer.Dispose();
                DeviceLabel.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
