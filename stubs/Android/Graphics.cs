// Stand-in for Android's C# API (Mono.Android) and for the signature pad control: bitmaps over
// SkiaSharp, colours, and a pad that keeps the strokes the host draws.
using System.Collections.Generic;
using System.IO;
using Android.Graphics;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap
    {
        internal SKBitmap imagem;

        public enum CompressFormat { Png }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using var dados = imagem.Encode(SKEncodedImageFormat.Png, quality);
            dados.SaveTo(stream);
            return true;
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
            new() { imagem = src.imagem.Resize(new SKImageInfo(dstWidth, dstHeight), new SKSamplingOptions(filter ? SKFilterMode.Linear : SKFilterMode.Nearest)) };
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeFile(string pathName) => SKBitmap.Decode(pathName) is { } i ? new Bitmap { imagem = i } : null;
    }

    public readonly struct Color(uint argb)
    {
        public static Color LightBlue => new(0xFFADD8E6);
        public static Color LightGreen => new(0xFF90EE90);
        public int ToArgb() => unchecked((int)argb);
    }
}

namespace Xamarin.Controls
{
    /// <summary>The signature pad: keeps the strokes that the host draws and draws them black on white.</summary>
    public class SignaturePadView : Android.Views.View
    {
        const int largura = 666, altura = 290;
        readonly List<SKPoint[]> tracos = new();

        public void Tracar(SKPoint[] pontos) => tracos.Add(pontos);

        public Bitmap GetImage()
        {
            var imagem = new SKBitmap(largura, altura);
            using var tela = new SKCanvas(imagem);
            using var caneta = new SKPaint { Color = SKColors.Black, StrokeWidth = 4, IsStroke = true, IsAntialias = true, StrokeCap = SKStrokeCap.Round };
            tela.Clear(SKColors.White);
            foreach (var t in tracos) tela.DrawPoints(SKPointMode.Polygon, t, caneta);
            return new Bitmap { imagem = imagem };
        }
    }
}
