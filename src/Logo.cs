/*
 * Draws the application logo at five sizes from one 256-unit design. It writes the 256 pixel image
 * as logo.png and all five sizes as PNG entries of logo.ico. Each size renders its own canvas
 * instead of downscaling one bitmap, and the icon directory is then written from the PNG byte
 * lengths collected in the loop.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace RenommageFacile;

/// Fabrique logo.png et logo.ico.
internal static class Logo
{
    public static void Fabriquer(string dossier)
    {
        Directory.CreateDirectory(dossier);
        var tailles = new[] { 256, 64, 48, 32, 16 };
        var images = new List<byte[]>();
        foreach (var taille in tailles)
        {
            var dessin = new Canvas { Width = taille, Height = taille };
            // Scale from the 256 design: at 32 pixels ech is 0.125, so the 240 unit tile becomes
            // 30 pixels.
            var ech = taille / 256.0;
            dessin.Children.Add(new Border
            {
                Width = 240 * ech, Height = 240 * ech,
                CornerRadius = new CornerRadius(52 * ech),
                Background = new LinearGradientBrush
                {
                    StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                    EndPoint = new RelativePoint(1, 1, RelativeUnit.Relative),
                    GradientStops = { new GradientStop(Color.Parse("#2A5A94"), 0), new GradientStop(Color.Parse("#0F1D31"), 1) },
                },
                [Canvas.LeftProperty] = 8 * ech, [Canvas.TopProperty] = 8 * ech,
            });
            var police = new FontFamily("Segoe UI, Inter");
            dessin.Children.Add(new TextBlock { Text = "a", FontFamily = police, FontSize = 118 * ech, FontWeight = FontWeight.SemiBold,
                Foreground = new SolidColorBrush(Color.Parse("#A9BBD3")), [Canvas.LeftProperty] = 30 * ech, [Canvas.TopProperty] = 6 * ech });
            dessin.Children.Add(new TextBlock { Text = "B", FontFamily = police, FontSize = 138 * ech, FontWeight = FontWeight.Bold,
                Foreground = Brushes.White, [Canvas.LeftProperty] = 128 * ech, [Canvas.TopProperty] = 80 * ech });
            // The arrow paths keep design coordinates and are shrunk by a transform anchored at
            // the top-left corner, matching the positions scaled by hand above.
            var fleche = new Avalonia.Controls.Shapes.Path
            {
                Data = Geometry.Parse("M 60,200 C 60,235 95,240 120,222"),
                Stroke = new SolidColorBrush(Color.Parse("#FF9A5C")), StrokeThickness = 16, StrokeLineCap = PenLineCap.Round,
                RenderTransform = new ScaleTransform(ech, ech), RenderTransformOrigin = new RelativePoint(0, 0, RelativeUnit.Absolute),
            };
            dessin.Children.Add(fleche);
            dessin.Children.Add(new Avalonia.Controls.Shapes.Path
            {
                Data = Geometry.Parse("M 104,204 L 130,216 L 112,240 Z"),
                Fill = new SolidColorBrush(Color.Parse("#FF9A5C")),
                RenderTransform = new ScaleTransform(ech, ech), RenderTransformOrigin = new RelativePoint(0, 0, RelativeUnit.Absolute),
            });

            // Measure and Arrange are required because the canvas is never put in a window, so
            // nothing else lays it out before rendering.
            dessin.Measure(new Size(taille, taille));
            dessin.Arrange(new Rect(0, 0, taille, taille));
            using var photo = new RenderTargetBitmap(new PixelSize(taille, taille), new Vector(96, 96));
            photo.Render(dessin);
            using var png = new MemoryStream();
            photo.Save(png);
            images.Add(png.ToArray());
            if (taille == 256) File.WriteAllBytes(Path.Combine(dossier, "logo.png"), png.ToArray());
        }

        // .ico : un répertoire listant les images en PNG.
        using var ico = new BinaryWriter(File.Create(Path.Combine(dossier, "logo.ico")));
        // ICO header: reserved zero, type 1 for icon, then the image count.
        ico.Write((short)0); ico.Write((short)1); ico.Write((short)images.Count);
        // The first image data follows the 6 byte header and one 16 byte entry per image: 6 + 16 ×
        // 5 = 86.
        var offset = 6 + 16 * images.Count;
        for (var i = 0; i < images.Count; i++)
        {
            var t = tailles[i];
            // Width and height are single bytes, where 0 stands for 256; colour count and reserved
            // byte are zero.
            ico.Write((byte)(t >= 256 ? 0 : t)); ico.Write((byte)(t >= 256 ? 0 : t));
            ico.Write((byte)0); ico.Write((byte)0);
            // One plane and 32 bits per pixel, then the PNG length and offset; offsets advance in
            // the same order the data is appended below.
            ico.Write((short)1); ico.Write((short)32);
            ico.Write(images[i].Length); ico.Write(offset);
            offset += images[i].Length;
        }
        foreach (var image in images) ico.Write(image);
    }
}
