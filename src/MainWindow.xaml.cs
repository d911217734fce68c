/*
 * Hosts the webcam window: the constructor lists the capture devices, shows the configured
 * resolution and a quality label, and hides the OK button until a photo is taken. The chosen
 * device lives in comboBox.SelectedItem. Device buttons, window activation, the start button and
 * the switch button all start capture from that selection through f_StartCamera. Accepting a photo
 * writes its path to CameraCaptureR.txt and ends with exit code 0, while the exit button ends with
 * code 1. Both go through EndApp, which stops capture before shutting down.
 */
using System;
using System.Windows;
using WebEye;
using System.Drawing.Imaging;
using System.Windows.Controls;
using System.Windows.Media;

namespace CameraCapture
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region private vars
        public System.Drawing.Imaging.ImageCodecInfo myImageCodecInfo { get; set; }
        public System.Drawing.Imaging.Encoder myEncoder { get; set; }
        public System.Drawing.Imaging.EncoderParameter myEncoderParameter { get; set; }
        public System.Drawing.Imaging.EncoderParameters myEncoderParameters { get; set; }

        #endregion

        #region .ctor
        public MainWindow()
        {

            InitializeComponent();
            counter = 1;
            InitializeComboBox();

            ThumbButton.IsEnabled = false;

            // Shows the configured size; a zero side is filled from the camera at the first shot,
            // and takephoto refreshes this label then.
            ImageResolution.Text = App.wResolution + "x" + App.vResolution;

            //Create an ImageCodecInfo object that contains the JPEG codec.
            myImageCodecInfo = GetEncoderInfo("image/jpeg");

            // for the Quality parameter category.
            myEncoder = System.Drawing.Imaging.Encoder.Quality;

            myEncoderParameters = new System.Drawing.Imaging.EncoderParameters(1);

            // Maps the quality setting to the label: 1 is DEF, 2 LOW, 3 STD and 4 HIGH. Any other
            // value leaves the label unchanged and uses quality 100.
            switch (App.ImageQuality)
            {
                case 1:
                    ImageQualitylabel.Text = "DEF";
                    myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, 100L);
                    break;
                case 2:
                    ImageQualitylabel.Text = "LOW";
                    myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, 25L);
                    break;
                case 3:
                    ImageQualitylabel.Text = "STD";
                    myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, 75L);
                    break;
                case 4:
                    ImageQualitylabel.Text = "HIGH";
                    myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, 100L);
                    break;
                default:
                    myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, 100L);
                    break;
            }

            myEncoderParameters.Param[0] = myEncoderParameter;

            // The OK button stays hidden until takephoto succeeds.
            OkButton.Visibility = Visibility.Hidden;

        }

        #endregion

        #region Camera & UI Events
        /// <summary>
        /// Builds one button per device in DevicesStack, in the same order as the combo items, and
        /// selects the first device. With no devices, nothing is added or selected.
        /// </summary>
        private void InitializeComboBox()
        {
            // Populate combo box with a list of video capture devices
            comboBox.ItemsSource = webCameraControl.GetVideoCaptureDevices();

            if (comboBox.Items.Count > 0)
            {
                int id = 0;
                foreach (WebCameraId videoDevice in comboBox.Items)
                {

                    Button deviceButton = new Button();
                    deviceButton.Name = "id_" + id;
                    deviceButton.Content = videoDevice.Name;
                    deviceButton.Margin = new Thickness { Top = 12 };
                    deviceButton.Background = new SolidColorBrush(Colors.Transparent);
                    deviceButton.Foreground = new SolidColorBrush(Colors.DarkGray);
                    deviceButton.Height = 52;
                    // A click greys out every button in DevicesStack, highlights the clicked one
                    // and sets the combo text to the device name. It then starts capture from
                    // whatever comboBox.SelectedItem holds at that point.
                    deviceButton.Click += (Obj, Ev) =>
                    {

                        foreach (Button x in DevicesStack.Children)
                        {
                            x.Background = new SolidColorBrush(Colors.Transparent);
                            x.Foreground = new SolidColorBrush(Colors.DarkGray);
                        }

                        comboBox.Text = ((Button)Obj).Content.ToString();
                        ((Button)Obj).Background = new SolidColorBrush(Colors.White);
                        ((Button)Obj).Foreground = new SolidColorBrush(Colors.Black);
                        f_StartCamera();
                    };
                    DevicesStack.Children.Add(deviceButton);

                }

                // Selecting the first device here lets OnActivated start a camera without user
                // input.
                comboBox.SelectedItem = comboBox.Items[0];

            }

        }
        /// <summary>
        /// Capture is started on every activation of the window, not only the first.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            f_StartCamera();
        }
        private void OnSelectionChanged(object sender,
            System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        private void OnStartButtonClick(object sender, RoutedEventArgs e)
        {
            f_StartCamera();
        }

        /// <summary>
        /// Starts the selected device; with no device found nothing is selected, and nothing starts.
        /// </summary>
        private void f_StartCamera()
        {
            WebCameraId id = (WebCameraId)comboBox.SelectedItem;
            if (id != null)
            {
                webCameraControl.StartCapture(id);
            }
        }

        private void OnStopButtonClick(object sender, RoutedEventArgs e)
        {
            webCameraControl.StopCapture();
        }

        /// <summary>
        /// Shows the saved photo in place of the live view; ClosePreview reverses this.
        /// </summary>
        private void ThumbButton_Click(object sender, RoutedEventArgs e)
        {
            CameraContainer.Visibility = Visibility.Hidden;
            PreviewContainer.Visibility = Visibility.Visible;
        }

        public Boolean PhotoExists { get; set; }

        /// <summary>
        /// Toggles between the first two listed devices using cameraid, which starts at 0, so the
        /// first press selects the second device. It needs at least two listed devices for Items[1]
        /// to exist.
        /// </summary>
        private void switch_camera_event(object sender, RoutedEventArgs e)
        {
            if (cameraid == 0)
            {
                comboBox.SelectedItem = comboBox.Items[1];
                cameraid = 1;
            }
            else
            {
                comboBox.SelectedItem = comboBox.Items[0];
                cameraid = 0;
            }

            webCameraControl.StopCapture();
            f_StartCamera();
        }

        /// <summary>
        /// Returns from the preview to the live camera view.
        /// </summary>
        private void ClosePreview(object sender, RoutedEventArgs e)
        {
            ThumbButton.IsEnabled = true;
            CameraContainer.Visibility = Visibility.Visible;
            PreviewContainer.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Writes the saved image path into CameraCaptureR.txt in the program folder, as UTF-16,
        /// then exits with code 0. The path is KFile in kFolder.
        /// </summary>
        private void acceptphoto()
        {
            string fNameR = "CameraCaptureR.txt";
            string CurPath = System.AppDomain.CurrentDomain.BaseDirectory;
            string saveImageFile = System.IO.Path.Combine(App.kFolder, App.KFile);
            string resultsPath = System.IO.Path.Combine(CurPath, fNameR);

            // Delete if already exists from prior run
            if (System.IO.File.Exists(resultsPath))
            {
                System.IO.File.Delete(resultsPath);
            }

            // The old file was deleted above, so OpenOrCreate always starts an empty file and no
            // bytes of a longer earlier path remain.
            System.IO.FileStream outputStream = new System.IO.FileStream(resultsPath, System.IO.FileMode.OpenOrCreate);
            // Encoding.Unicode is UTF-16 little-endian, and StreamWriter writes its byte order
            // mark first.
            System.IO.StreamWriter writer = new System.IO.StreamWriter(outputStream, System.Text.Encoding.Unicode);
            writer.Write(saveImageFile);
            writer.Dispose();
            outputStream.Close();
            EndApp(0);
        }

        private void ExitButtonClick(object sender, RoutedEventArgs e)
        {
            EndApp(1);
        }

        private void OkEvent(object sender, RoutedEventArgs e)
        {
            acceptphoto();
        }
        /// <summary>
        /// Every exit path stops the camera first; the code passed in becomes the process exit
        /// code.
        /// </summary>
        private void EndApp(Int32 code)
        {
            webCameraControl.StopCapture();
            Application.Current.Shutdown(code);
        }

        /// <summary>
        /// cameraid holds the index of the device the switch button last selected; the device
        /// buttons do not update it.
        /// </summary>
        public Int32 cameraid { get; set; }
        public Int32 counter { get; set; }


        #endregion

        #region UI Events

        /// <summary>
        /// Clicking the OK path element accepts the photo the same way as OkEvent.
        /// </summary>
        private void OkButtonPath_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            acceptphoto();
        }

        private void TakePhotoEvent(object sender, RoutedEventArgs e)
        {
            takephoto();
        }

        #endregion

    }
}
