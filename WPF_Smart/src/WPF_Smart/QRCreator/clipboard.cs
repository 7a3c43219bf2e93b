/*
 * Exposes the clipboard through a COM-visible class so a script host can read and write text, raw
 * format data and images. Strings are stored as UTF-8 byte streams and read back as strings, so
 * writeData and readData round-trip text. Images go in and come out as PNG, with readImage
 * returning a data URL of the same kind that writeImage accepts.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media.Imaging;

namespace WPF_Smart.QRCreator
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class clipboard
    {
        public void writeData(string format, object data)
        {
            if (data is string)
                data = new MemoryStream(Encoding.UTF8.GetBytes((string)data));
            Clipboard.SetData(format, data);
        }

        public object readData(string format)
        {
            var data = Clipboard.GetData(format);
            if (data != null && data is Stream)
                data = new StreamReader((Stream)data, Encoding.UTF8).ReadToEnd();

            return data;
        }

        public string readText()
        {
            return Clipboard.GetText();
        }

        public void writeImage(object data)
        {
            byte[] bytes;
            // Accepts either an array of numbers, each converted to one byte, or a data URL string
            // whose text after the first comma is decoded as Base64.
            if (data.GetType().IsArray)
            {
                var objs = (object[])data;
                bytes = new byte[objs.Length];
                for (var i = 0; i < objs.Length; i++)
                    bytes[i] = Convert.ToByte(objs[i]);
            }
            else
            {
                bytes = Convert.FromBase64String(Regex.Match(data.ToString(), "data:image/(?<type>.+?),(?<data>.+)").Groups["data"].Value);
            }

            var stream = new MemoryStream(bytes);
            // The bytes must be PNG; only the first frame is put on the clipboard.
            var decoder = new PngBitmapDecoder(stream, BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.Default);
            Clipboard.SetImage(decoder.Frames[0]);
        }

        public string readImage()
        {
            var img = Clipboard.GetImage();
            // Returns null when the clipboard holds no image.
            if (img != null)
            {
                var pngEncoder = new PngBitmapEncoder();
                var memoryStream = new MemoryStream();
                pngEncoder.Frames.Add(BitmapFrame.Create(img));
                pngEncoder.Save(memoryStream);

                var bytes = memoryStream.ToArray();
                memoryStream.Close();
                var base64 = Convert.ToBase64String(bytes);
                return "data:image/png;base64," + base64;
            }

            return null;
        }
    }
}
