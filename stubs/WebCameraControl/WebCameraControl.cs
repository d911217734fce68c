// Stand-in for the WebEye camera control (assembly WebCameraControl), which drives a real camera
// and which no registry here serves. It offers two pretend cameras, shows the running one's name
// and returns frames drawn with that name and the current time, so that CameraCapture runs
// without a camera.
using System.Collections.Generic;

namespace WebEye
{
    /// <summary>
    /// One capture device, as GetVideoCaptureDevices lists it.
    /// </summary>
    public class WebCameraId
    {
        internal System.Int32 FrameWidth;
        internal System.Int32 FrameHeight;

        internal WebCameraId(System.String name, System.Int32 width, System.Int32 height)
        {
            Name = name;
            FrameWidth = width;
            FrameHeight = height;
        }

        public System.String Name { get; private set; }
    }

    /// <summary>
    /// Shows the running camera's name in place of its live picture.
    /// </summary>
    public class WebCameraControl : System.Windows.Controls.ContentControl
    {
        #region private vars
        private static readonly WebCameraId[] devices =
        {
            new WebCameraId("Stand-in camera VGA 640x480", 640, 480),
            new WebCameraId("Stand-in camera HD 1280x720", 1280, 720)
        };

        private WebCameraId running;

        #endregion

        #region Capture
        /// <summary>
        /// Lists the stand-in cameras.
        /// </summary>
        public IEnumerable<WebCameraId> GetVideoCaptureDevices()
        {
            return devices;
        }

        /// <summary>
        /// Makes the given camera the running one, also while another runs.
        /// </summary>
        public void StartCapture(WebCameraId camera)
        {
            running = camera;
            Content = camera.Name;
        }

        /// <summary>
        /// Stops the running camera, if any.
        /// </summary>
        public void StopCapture()
        {
            running = null;
            Content = null;
        }

        /// <summary>
        /// Returns a new frame at the running camera's size, drawn with its name and the current
        /// time; throws InvalidOperationException when no camera runs.
        /// </summary>
        public System.Drawing.Bitmap GetCurrentImage()
        {
            if (running == null)
            {
                throw new System.InvalidOperationException("The camera is not running.");
            }

            System.Drawing.Bitmap frame = new System.Drawing.Bitmap(running.FrameWidth, running.FrameHeight);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(frame))
            using (System.Drawing.Font font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 24))
            {
                g.Clear(System.Drawing.Color.DarkSlateGray);
                g.DrawString(running.Name + "\n" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                    font, System.Drawing.Brushes.White, 20, 20);
            }
            return frame;
        }

        #endregion
    }
}
