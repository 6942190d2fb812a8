// Stand-in of the ImageTools library: a picture taken from a WriteableBitmap and written out as real PNG data.
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace ImageTools
{
    public class ExtendedImage
    {
        public int PixelWidth { get; internal set; }
        public int PixelHeight { get; internal set; }

        /// <summary>ARGB ints, row by row.</summary>
        internal int[] Argb;
    }

    public static class ImageExtensions
    {
        public static ExtendedImage ToImage(this WriteableBitmap bitmap)
        {
            return new ExtendedImage { PixelWidth = bitmap.PixelWidth, PixelHeight = bitmap.PixelHeight, Argb = (int[])bitmap.Pixels.Clone() };
        }

        public static WriteableBitmap ToBitmap(this ExtendedImage image)
        {
            WriteableBitmap b = new WriteableBitmap(image.PixelWidth, image.PixelHeight);
            Array.Copy(image.Argb, b.Pixels, image.Argb.Length);
            return b;
        }

        /// <summary>Writes PNG data whatever the file name's extension (the only encoder here).</summary>
        public static void WriteToStream(this ExtendedImage image, Stream stream, string fileName)
        {
            new ImageTools.IO.Png.PngEncoder().Encode(image, stream);
        }
    }
}

namespace ImageTools.IO
{
    public interface IImageDecoder { }

    public static class Decoders
    {
        public static void AddDecoder<TDecoder>() where TDecoder : IImageDecoder { }
    }
}

namespace ImageTools.IO.Png
{
    public class PngDecoder : ImageTools.IO.IImageDecoder { }

    public class PngEncoder
    {
        public void Encode(ExtendedImage image, Stream stream)
        {
            PngCodec.Encode(stream, image.Argb, image.PixelWidth, image.PixelHeight);
        }
    }
}

namespace ImageTools.Utils { internal class NamespaceHolder { } }
