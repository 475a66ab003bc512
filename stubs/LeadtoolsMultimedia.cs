// Stand-in for the Leadtools.Multimedia video capture control. No camera is opened: every image file
// (.bmp .png .jpg .jpeg .gif .tif .tiff) in the folder named by the CAMERA_IMAGES environment variable
// is one camera, whose every frame is that picture. Without the variable or the folder there are no cameras.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Leadtools.Multimedia
{
    public enum CaptureMode
    {
        None,
        Video,
        Still
    }

    /// <summary>
    /// Hosts a CaptureCtrl that fills it.
    /// </summary>
    public class AxVideoCapture : UserControl
    {
        private readonly CaptureCtrl _captureCtrl = new CaptureCtrl();

        public AxVideoCapture()
        {
            _captureCtrl.Dock = DockStyle.Fill;
            Controls.Add(_captureCtrl);
        }

        public CaptureCtrl AxCaptureCtrl
        {
            get { return _captureCtrl; }
        }
    }

    /// <summary>
    /// Shows the selected camera's picture while Preview is on and hands out copies of it once started.
    /// </summary>
    public class CaptureCtrl : Control
    {
        private readonly VideoDevices _videoDevices;
        private Image _frame;
        private bool _preview;
        private bool _started;

        public CaptureCtrl()
        {
            _videoDevices = new VideoDevices(this);
            ResizeRedraw = true;
        }

        public VideoDevices VideoDevices
        {
            get { return _videoDevices; }
        }

        public bool Preview
        {
            get { return _preview; }
            set
            {
                _preview = value;
                Invalidate();
            }
        }

        public void StartCapture(CaptureMode mode)
        {
            if (_frame == null)
            {
                throw new InvalidOperationException("No video device is selected.");
            }
            _started = true;
        }

        /// <summary>
        /// Returns a new bitmap of the current frame.
        /// </summary>
        public Image CaptureImage()
        {
            if (!_started)
            {
                throw new InvalidOperationException("Capture has not been started on a video device.");
            }
            return new Bitmap(_frame);
        }

        /// <summary>
        /// Loads the new camera's frame first, so a file that can't be read leaves everything as it was.
        /// </summary>
        internal void Select(VideoDevice device)
        {
            Image frame = null;
            if (device != null)
            {
                using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(device.Path)))
                using (Image image = Image.FromStream(stream))
                {
                    frame = new Bitmap(image);
                }
            }
            if (_frame != null)
            {
                _frame.Dispose();
            }
            _frame = frame;
            _started = false;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_preview && _frame != null)
            {
                float scale = Math.Min((float)ClientSize.Width / _frame.Width, (float)ClientSize.Height / _frame.Height);
                int width = (int)(_frame.Width * scale);
                int height = (int)(_frame.Height * scale);
                e.Graphics.DrawImage(_frame, (ClientSize.Width - width) / 2, (ClientSize.Height - height) / 2, width, height);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _frame != null)
            {
                _frame.Dispose();
                _frame = null;
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// The cameras found when the control was created, in ordinal file-name order.
    /// </summary>
    public class VideoDevices
    {
        private readonly List<VideoDevice> _devices = new List<VideoDevice>();
        private readonly CaptureCtrl _owner;
        private int _selection = -1;

        internal VideoDevices(CaptureCtrl owner)
        {
            _owner = owner;
            foreach (string path in Stubs.ImageFolder.Files("CAMERA_IMAGES"))
            {
                _devices.Add(new VideoDevice(path));
            }
        }

        public int Count
        {
            get { return _devices.Count; }
        }

        public VideoDevice this[int index]
        {
            get { return _devices[index]; }
        }

        /// <summary>
        /// Index of the selected camera, -1 for none. Changing it stops a started capture.
        /// </summary>
        public int Selection
        {
            get { return _selection; }
            set
            {
                _owner.Select(value >= 0 ? _devices[value] : null);
                _selection = value;
            }
        }
    }

    public class VideoDevice
    {
        internal VideoDevice(string path)
        {
            Path = path;
        }

        internal string Path { get; private set; }

        /// <summary>
        /// The camera file's name with extension.
        /// </summary>
        public string Name
        {
            get { return System.IO.Path.GetFileName(Path); }
        }

        /// <summary>
        /// The camera file's name without extension.
        /// </summary>
        public string FriendlyName
        {
            get { return System.IO.Path.GetFileNameWithoutExtension(Path); }
        }
    }
}
