using System.IO;
using System.Windows.Media.Imaging;

namespace Common.WinInterop.Imaging
{
    public enum KnownPresentaionImageFormats
    {
        Jpeg
    }

    public static class PresentationImageHelper
    {
        /// <summary>
        /// The image re-encoded in the given format, positioned at its start; null when the data is no image.
        /// </summary>
        public static MemoryStream Convert(byte[] data, KnownPresentaionImageFormats format)
        {
            try
            {
                BitmapDecoder decoder = BitmapDecoder.Create(new MemoryStream(data), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                BitmapEncoder encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(decoder.Frames[0]);
                MemoryStream result = new MemoryStream();
                encoder.Save(result);
                result.Position = 0;
                return result;
            }
            catch
            {
                return null;
            }
        }
    }
}
