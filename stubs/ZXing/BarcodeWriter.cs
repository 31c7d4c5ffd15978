// Stand-in for ZXing.Net's Unity binding, which NuGet does not serve: ZXing.Net's BarcodeWriter<T>
// with a renderer that turns its BitMatrix into Unity pixels, bottom row first as a Texture2D keeps them.
using UnityEngine;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing
{
    public class BarcodeWriter : BarcodeWriter<Color32[]>
    {
        public BarcodeWriter()
        {
            Renderer = new Color32Renderer();
        }
    }

    public class Color32Renderer : IBarcodeRenderer<Color32[]>
    {
        public Color32[] Render(BitMatrix __matrix, BarcodeFormat __format, string __content)
        {
            return Render(__matrix, __format, __content, null);
        }

        public Color32[] Render(BitMatrix __matrix, BarcodeFormat __format, string __content, EncodingOptions __options)
        {
            var _pixels = new Color32[__matrix.Width * __matrix.Height];
            for (int y = 0; y < __matrix.Height; ++y)
            {
                for (int x = 0; x < __matrix.Width; ++x)
                {
                    byte _value = __matrix[x, y] ? (byte)0 : (byte)255;
                    _pixels[(__matrix.Height - 1 - y) * __matrix.Width + x] = new Color32(_value, _value, _value, 255);
                }
            }
            return _pixels;
        }
    }
}
