using System.Windows;

namespace CameraCapture
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region settings
        public static System.String kFolder = System.AppDomain.CurrentDomain.BaseDirectory;
        public static System.String KFile = "CameraCapture.jpg";
        public static System.Int32 wResolution = 0;
        public static System.Int32 vResolution = 0;
        public static System.Int32 ImageQuality = 1;

        #endregion

        #region Startup
        /// <summary>
        /// Reads CameraCapture.exe [folder] [file] [width] [height] [quality] before MainWindow is
        /// made; an argument left off, from the end, keeps its default. A zero width or height is
        /// filled from the camera at the first shot.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length > 0)
            {
                kFolder = e.Args[0];
            }
            if (e.Args.Length > 1)
            {
                KFile = e.Args[1];
            }
            if (e.Args.Length > 2)
            {
                wResolution = System.Int32.Parse(e.Args[2]);
            }
            if (e.Args.Length > 3)
            {
                vResolution = System.Int32.Parse(e.Args[3]);
            }
            if (e.Args.Length > 4)
            {
                ImageQuality = System.Int32.Parse(e.Args[4]);
            }
        }

        #endregion
    }
}
