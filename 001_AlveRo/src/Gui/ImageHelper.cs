using System;
using System.Drawing;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace AlveRo.Gui
{
    /// <summary>
    /// Image helper that allows to convert <see cref="BitmapImage"/> to <see cref="Bitmap"/> so we can add stamp to <see cref="BitmapImage"/>
    /// </summary>
    public class ImageHelper
    {
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Combine <see cref="BitmapImage"/> Images to draw stamp on main image.
        /// </summary>
        /// <param name="mainImage"><see cref="BitmapImage"/> - Main image.</param>
        /// <param name="stampImage"><see cref="BitmapImage"/> - Stamp image.</param>
        /// <returns><see cref="BitmapImage"/> - Image with combined main and stamp images.</returns>
        static public BitmapImage CombineImages(BitmapImage mainImage, BitmapImage stampImage)
        {            
            // Convert both the images to bitmap.
            Bitmap main = BitmapImageToBitmap(mainImage), stamp = BitmapImageToBitmap(stampImage);
            Bitmap mainBitmap = new Bitmap(main.Width, main.Height);

            // The canvas takes the main image's size, so any part of the stamp outside it is cut
            // off.
            System.Drawing.Graphics graphicsImage = System.Drawing.Graphics.FromImage(mainBitmap);

            // The gray shows only through transparent pixels of the main image. The stamp is
            // anchored bottom-left: a 100 px main image and a 20 px stamp put the stamp's top at y
            // = 80.
            graphicsImage.Clear(System.Drawing.Color.Gray);
            // Draw Main image.
            graphicsImage.DrawImage(main, new System.Drawing.Point(0, 0));
            // Draw stamp image.
            graphicsImage.DrawImage(stamp, new System.Drawing.Point(0, main.Height - stamp.Height));

            graphicsImage.Dispose();
            main.Dispose();
            stamp.Dispose();

            // GetHbitmap creates a GDI bitmap handle that the caller of GetHbitmap owns, so it is
            // deleted once copied into the BitmapSource.
            var hbitmap = mainBitmap.GetHbitmap();
            mainBitmap.Dispose();

            // To create an object of System.Windows.Interop.Imaging class to convert the bitmap to BitmapSource.
            //To create an encoder object of JpegBitmapEncoder class to encode the BitmapSource in to JPEG format.
            //To create an object of memory stream class to save streaming memory.
            //To create a BitmapImage object to display the converted the bitmap image to BitmapImage.
            System.Windows.Media.Imaging.BitmapSource bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hbitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            DeleteObject(hbitmap);
            // Re-encoding as JPEG drops any transparency in the result.
            System.Windows.Media.Imaging.JpegBitmapEncoder jEnc = new System.Windows.Media.Imaging.JpegBitmapEncoder();
            System.IO.MemoryStream strmBmap = new System.IO.MemoryStream();
            System.Windows.Media.Imaging.BitmapImage bImg = new System.Windows.Media.Imaging.BitmapImage();

            jEnc.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmapSource));
            jEnc.Save(strmBmap);

            bImg.BeginInit();
            // Copies the bytes, so the image does not depend on strmBmap, which is closed below.
            bImg.StreamSource = new System.IO.MemoryStream(strmBmap.ToArray());
            bImg.EndInit();

            strmBmap.Close();

            return bImg;
        }

        /// <summary>
        /// Convert <see cref="BitmapImage"/> to <see cref="Bitmap"/>.
        /// </summary>
        /// <param name="bitmapImage"><see cref="BitmapImage"/>The Bitmap image that need to be converted to proper bitmap.</param>
        /// <returns><see cref="Bitmap"/> - converted bitmap.</returns>
        public static System.Drawing.Bitmap BitmapImageToBitmap(BitmapImage bitmapImage)
        {
            // To create an object of memory stream class to save streaming memory.
            //To create an Bitmap encoder object which Encodes a sequence of BitmapFrame objects as Windows Bitmap (BMP) format.            
            //Add the image frame(BitmapImage) to the bitmap frame stream of memoryStream object.
            //Save the bitmap encoded image to bitmapMemoryStream   object
            //Convert memoryStream object to Bitmap image and return it which can be directly set to Image control's source. 

            using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
            {
                System.Windows.Media.Imaging.BitmapEncoder bitmapEncoder = new System.Windows.Media.Imaging.BmpBitmapEncoder();
                
                // The frame is built from UriSource, so the image must have been loaded from a
                // URI, and its pixels are read again from that source.
                bitmapEncoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmapImage.UriSource));
                bitmapEncoder.Save(memoryStream);
                using System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(memoryStream);
                // GDI+ needs the source stream for a Bitmap's lifetime; the copy lets the using
                // block dispose the stream.
                return new System.Drawing.Bitmap(bitmap);
            }
        }
    }
}
