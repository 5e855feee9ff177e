/*
 * Draws an SVG picture through SkiaSharp while applying the opacity the drawing context has at
 * render time. The IImage.Draw override maps the source rectangle onto the destination with a
 * scale and translation, clips to the destination, and queues a custom draw operation. That
 * operation leases the Skia canvas, locks the SVG source while reading its picture, and draws it
 * either directly or through a translucent paint.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Rendering.SceneGraph;
using Avalonia.Skia;
using Avalonia.Svg.Skia;
using SkiaSharp;
using System;

namespace SelmeZa.UI.Helpers;

internal sealed class OpacityAwareSvgImage : SvgImage, IImage
{
    void IImage.Draw(DrawingContext context, Rect sourceRect, Rect destRect)
    {
        var source = Source;
        var picture = source?.Picture;
        if (picture is null || Size.Width <= 0 || Size.Height <= 0)
        {
            return;
        }

        var bounds = picture.CullRect;
        // Scale is destination size over source size; a 16x16 source drawn into 32x24 scales x by
        // 2 and y by 1.5.
        var scale = Matrix.CreateScale(destRect.Width / sourceRect.Width, destRect.Height / sourceRect.Height);
        var translate = Matrix.CreateTranslation(
            -sourceRect.X + destRect.X - bounds.Top,
            -sourceRect.Y + destRect.Y - bounds.Left);

        using (context.PushClip(destRect))
        using (context.PushTransform(scale * translate))
        {
            context.Custom(new DrawOperation(new Rect(0, 0, bounds.Width, bounds.Height), source!));
        }
    }

    private sealed class DrawOperation : ICustomDrawOperation
    {
        private readonly SvgSource __Source;

        public Rect Bounds { get; }

        public DrawOperation(Rect bounds, SvgSource source)
        {
            Bounds = bounds;
            __Source = source;
        }

        public bool HitTest(Avalonia.Point point) => true;

        public bool Equals(ICustomDrawOperation? other) => false;

        public void Render(ImmediateDrawingContext context)
        {
            // Without the Skia lease feature there is no canvas, and nothing is drawn.
            var leaseFeature = context.TryGetFeature(typeof(ISkiaSharpApiLeaseFeature)) as ISkiaSharpApiLeaseFeature;
            using var lease = leaseFeature?.Lease();
            var canvas = lease?.SkCanvas;
            if (canvas is null)
            {
                return;
            }

            // Locking the source's Sync object keeps reading and drawing Picture from overlapping
            // other use of the same source.
            lock (__Source.Sync)
            {
                var picture = __Source.Picture;
                if (picture is null)
                {
                    return;
                }

                // At full opacity the picture is drawn unchanged, with no paint.
                if (lease!.CurrentOpacity >= 1)
                {
                    canvas.DrawPicture(picture);
                    return;
                }

                // Opacity is clamped to 0..1 and scaled to a byte: 0.5 gives round(127.5) = 128 as
                // the paint alpha.
                var opacity = (byte)Math.Round(Math.Clamp(lease.CurrentOpacity, 0, 1) * 255);
                using var paint = new SKPaint
                {
                    Color = SKColors.Black.WithAlpha(opacity)
                };

                canvas.DrawPicture(picture, paint);
            }
        }

        public void Dispose()
        {
        }
    }
}
