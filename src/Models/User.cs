/*
 * Data holders. User has an id, a name, flags and a base64 logo that is decoded on demand.
 * ValueStats has a name and decimal avg, min and max, and VersionValidity pairs a version string
 * with an active flag.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace TelemetryViewer.Models
{
    class User
    {
        public int id { get; set; }
        public string system { get; set; }
        public int speed { get; set; }
        public string name { get; set; }
        public bool active { get; set; }
        public string hw_key { get; set; }
        public string matrixname { get; set; }
        public string logo { get; set; }
        /// <summary>
        /// Each read decodes logo again into a new BitmapImage. A null logo gives null, and a
        /// string that isn't base64 throws FormatException.
        /// </summary>
        public BitmapImage logoImage { 
            get {
                if (logo == null)
                    return null;
                byte[] imageBytes = Convert.FromBase64String(logo);
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = new MemoryStream(imageBytes);
                image.EndInit();
                return image;
            }
        }
    }

    class ValueStats
    {
        public string name { get; set; }
        public decimal avg { get; set; }
        public decimal min { get; set; }
        public decimal max { get; set; }
    }

    class VersionValidity
    {
        public string version { get; set; }
        public bool active { get; set; }

    }
}
