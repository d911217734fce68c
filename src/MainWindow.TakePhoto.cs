/*
 * Captures one still from the webcam control, rescales it to the configured size, encodes it as
 * JPEG at a quality chosen from App.ImageQuality, and writes it to KFile in kFolder. takephoto
 * empties PhotoThumb and PreviewPhoto, deletes the old file and saves the new one. It then loads
 * that file back into both controls, plays the storyboard and enables the thumbnail and OK
 * buttons. FindVisualChildren finds PhotoThumb by name in the window's visual tree, and
 * GetEncoderInfo supplies the JPEG codec. App.wResolution and App.vResolution are shared state: a
 * zero value is replaced by the camera frame size at the first shot and kept from then on.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using Image = System.Windows.Controls.Image;

namespace CameraCapture
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Walks the visual tree depth first and lazily, yielding each matching node before its
        /// descendants; the root itself is never yielded and a null root yields nothing. For a
        /// window holding a Grid that holds an Image, asking for Image yields just that Image.
        /// </summary>
        public IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;

                    }
                }
            }
        }

        private void takephoto()
        {
            // Only the first control named PhotoThumb is cleared, because the search stops at the
            // first match.
            foreach (Image x in FindVisualChildren<Image>(this))
            {
                if (x.Name == "PhotoThumb")
                {
                    x.Source = null;
                    break;
                }
            }

            System.Drawing.Imaging.ImageCodecInfo myImageCodecInfo = GetEncoderInfo("image/jpeg");

            // for the Quality parameter category.
            System.Drawing.Imaging.Encoder myEncoder =
                System.Drawing.Imaging.Encoder.Quality;

            System.Drawing.Imaging.EncoderParameter myEncoderParameter;
            System.Drawing.Imaging.EncoderParameters myEncoderParameters = new System.Drawing.Imaging.EncoderParameters(1);

            try
            {
                // Both image controls are emptied before the file they show, which sits at the
                // same path, is deleted and rewritten below.
                PreviewPhoto.Source = null;

                string saveImageFile;

                // Setup BitmapImage for thumbnail
                foreach (Image x in FindVisualChildren<Image>(this))
                {
                    if (x.Name == "PhotoThumb")
                    {
                        // PhotoThumb gets a BitmapImage with no source, so it shows nothing until
                        // the new file is loaded.
                        System.Windows.Media.Imaging.BitmapImage EmptyThumb = new System.Windows.Media.Imaging.BitmapImage();
                        EmptyThumb.BeginInit();
                        EmptyThumb.UriSource = null;
                        EmptyThumb.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.None;
                        x.Source = EmptyThumb;
                        break;
                    }
                }

                // Must match the path acceptphoto reports; both put KFile in kFolder.
                saveImageFile = System.IO.Path.Combine(App.kFolder, App.KFile);

                // Deleting first means Save always writes a fresh file; a missing file is simply
                // skipped.
                if (System.IO.File.Exists(saveImageFile))
                {
                    System.IO.File.Delete(saveImageFile);
                }

                // Get current image from camera control
                Bitmap ImageToResize = webCameraControl.GetCurrentImage();

                // capture original camera attribues
                if (App.wResolution == 0)
                {
                    // A zero side takes the frame's size and keeps it for later shots. With a
                    // 640x480 camera and settings of 1280x0, the width stays 1280 and the height
                    // becomes 480, so the picture is stretched sideways.
                    App.wResolution = ImageToResize.Width;
                }
                if (App.vResolution == 0)
                {
                    App.vResolution = ImageToResize.Height;
                }
                ImageResolution.Text = App.wResolution + "x" + App.vResolution;

                // Create new Image from camera image 
                Graphics grNew = null;
                Bitmap imgNew;

                if (App.wResolution == 0 && App.vResolution == 0 && App.ImageQuality != 2 && App.ImageQuality != 3)
                {
                    imgNew = ImageToResize;
                }
                else
                {
                    // The target bitmap is exactly wResolution by vResolution pixels and the whole
                    // frame is drawn into it, so the aspect ratio follows the settings, not the
                    // camera.
                    imgNew = new Bitmap(App.wResolution, App.vResolution);

                    // SetResolution changes only the DPI stored with the image, not its pixel
                    // count: quality 2 and 3 get 72 DPI, and every other value gets 96.
                    switch (App.ImageQuality)
                    {
                        case 1:
                            imgNew.SetResolution(96, 96);
                            break;
                        case 2:
                            imgNew.SetResolution(72, 72);
                            break;
                        case 3:
                            imgNew.SetResolution(72, 72);
                            break;
                        case 4:
                            imgNew.SetResolution(96, 96);
                            break;
                        default:
                            imgNew.SetResolution(96, 96);
                            break;
                    }

                    // High-quality bicubic interpolation and compositing are set before DrawImage,
                    // since they only affect draws made after them.
                    grNew = System.Drawing.Graphics.FromImage(imgNew);
                    grNew.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    grNew.SmoothingMode = SmoothingMode.HighQuality;
                    grNew.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    grNew.CompositingQuality = CompositingQuality.HighQuality;

                    grNew.DrawImage(ImageToResize, 0, 0, App.wResolution, App.vResolution);
                }

                // JPEG quality from the setting: 1 and 4 give 100, 2 gives 25 and 3 gives 75. Any
                // other value is passed on as the quality number itself, so 50 gives quality 50.
                switch (App.ImageQuality)
                {
                    case 1:
                        myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, 100L);
                        break;
                    case 2:
                        myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, 25L);
                        break;
                    case 3:
                        myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, 75L);
                        break;
                    case 4:
                        myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, 100L);
                        break;
                    default:
                        myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, App.ImageQuality);
                        break;
                }

                myEncoderParameters.Param[0] = myEncoderParameter;

                // Save *new* image!
                imgNew.Save(saveImageFile, myImageCodecInfo, myEncoderParameters);

                if (grNew != null)
                    grNew.Dispose();

                // Get Image from saved file file and put into image control, i.e. PhotoThumb and PhotoPreview
                Image imageLoad = new Image();
                // imageLoad falls back to a new detached Image when no PhotoThumb exists, so the
                // saved picture then reaches only PreviewPhoto.
                foreach (Image x in FindVisualChildren<Image>(this))
                {
                    if (x.Name == "PhotoThumb")
                    {
                        imageLoad = x;
                        break;
                    }
                }

                // IgnoreImageCache makes WPF read the file again even though its path matches the
                // previous shot's. OnLoad reads it fully at EndInit, so the controls do not keep
                // the file open when the next shot deletes it.
                System.Windows.Media.Imaging.BitmapImage SavedPhoto = new System.Windows.Media.Imaging.BitmapImage();
                SavedPhoto.BeginInit();
                SavedPhoto.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                SavedPhoto.CacheOption = BitmapCacheOption.OnLoad;
                SavedPhoto.UriSource = new Uri(saveImageFile, UriKind.RelativeOrAbsolute);
                imageLoad.Source = SavedPhoto;
                PreviewPhoto.Source = SavedPhoto;
                SavedPhoto.EndInit();

                // When no resize happened, imgNew is the camera bitmap itself; disposing a bitmap
                // twice is harmless, so the camera frame is disposed in both cases.
                imgNew.Dispose();
                ImageToResize.Dispose();

                GC.Collect();
                GC.WaitForPendingFinalizers();

                // Animate
                // Fades the live picture from 0.1 back to 1 over 0.4 seconds to show that a shot
                // was taken. Stopping on completion removes the animation, so Opacity returns to
                // its base value. The storyboard is shared by every shot, so the handler removes
                // itself.
                Storyboard stb = this.Resources["Storyboard_TakePhoto"] as Storyboard;
                // onCompleted is declared before it is assigned so the lambda can refer to itself
                // and unsubscribe.
                System.EventHandler onCompleted = null;
                onCompleted = (sender, args) =>
                {
                    stb.Stop();
                    stb.Completed -= onCompleted;
                };
                stb.Completed += onCompleted;
                stb.Begin();

                // A successful shot enables the thumbnail button, sets PhotoExists and reveals the
                // OK button, which leads to acceptphoto.
                ThumbButton.IsEnabled = true;
                PhotoExists = true;

                OkButton.Visibility = Visibility.Visible;

            }
            catch (Exception ex)
            {
                // Any exception in the capture, resize, save or load shows its message and ends
                // the program with exit code 1 through EndApp.
                MessageBox.Show(ex.Message);
                EndApp(1);
            }
        }

        /// <summary>
        /// Searches the installed GDI+ encoders in order and compares the MIME type exactly and
        /// case-sensitively. It returns the first match, or null if none matches.
        /// </summary>
        private static System.Drawing.Imaging.ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            int j;
            System.Drawing.Imaging.ImageCodecInfo[] encoders;
            encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        }
    }
}
