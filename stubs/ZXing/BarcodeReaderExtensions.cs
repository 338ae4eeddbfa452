// Stand-in for the engine binding of ZXing (its BarcodeReader.Decode that takes an engine texture's pixels): hands
// the pixels on to ZXing.Net, whose reader takes raw RGBA bytes.
using UnityEngine;

namespace ZXing
{
    public static class Color32BarcodeReader
    {
        /// <summary>Decodes the pixels of a texture (rows bottom-up, as GetPixels32 gives them); null when it holds no barcode.</summary>
        public static Result Decode(this BarcodeReader reader, Color32[] pixels, int width, int height)
        {
            byte[] rgba = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[(height - 1 - y) * width + x];
                    int d = (y * width + x) * 4;
                    rgba[d] = c.r; rgba[d + 1] = c.g; rgba[d + 2] = c.b; rgba[d + 3] = c.a;
                }
            return reader.Decode(rgba, width, height, RGBLuminanceSource.BitmapFormat.RGBA32);
        }
    }
}
