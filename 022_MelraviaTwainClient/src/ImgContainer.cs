// Missing part of the TWAIN client, written from PTwain's calls: one image of PTwain's list, its
// untreated original, the treatments that rebuild Image from OriginalImage, and its notes. An
// acquired image is kept as a .tic file (binary serialization) in the unprocessed folder until it is discarded
// or the host has taken it; PTwain reloads the .tic files it finds at start.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using SolriDor.Filters;

namespace Melravia.TwainClient
{
    [Serializable]
    public class ImgContainer
    {
        public PDSImage Image;
        public PDSImage OriginalImage;

        /// <summary>Gamma times 100, so 100 is neutral.</summary>
        public ushort Gamma = 100;
        public short Brightness;
        public short Contrast;
        public bool Inversion;
        public bool Equalize;

        public string PatientName = "";
        public string PracticeName = "";
        public string kV = "";
        public string mA = "";
        public string mS = "";
        public string Projection = "";

        /// <summary>Name of this image's file in the storage folder.</summary>
        private string fileName = Guid.NewGuid().ToString("N") + ".tic";

        /// <summary>Writes the image, its treatments and notes into the folder.</summary>
        public void SaveToFile(string directory)
        {
            using (FileStream stream = File.Create(Path.Combine(directory, fileName)))
            {
                new BinaryFormatter().Serialize(stream, this);
            }
        }

        /// <summary>Reads an image written by SaveToFile; Delete then removes that file.</summary>
        public void Load(string path)
        {
            ImgContainer stored;
            using (FileStream stream = File.OpenRead(path))
            {
                stored = (ImgContainer)new BinaryFormatter().Deserialize(stream);
            }

            foreach (FieldInfo field in typeof(ImgContainer).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                field.SetValue(this, field.GetValue(stored));
            }
            fileName = Path.GetFileName(path);
        }

        /// <summary>Removes the image's file from the folder.</summary>
        public void Delete(string directory)
        {
            File.Delete(Path.Combine(directory, fileName));
        }

        /// <summary>A displayable copy of a 16-bit grey image (the high byte of each pixel).</summary>
        public static Bitmap CreateBitmapFrom16Bit(PDSImage image)
        {
            return image.FilterImage.ToBitmap(PixelFormat.Format24bppRgb, 0);
        }
    }
}
