using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PelteVio
{
    public static class ImageExtensions
    {
        /// <summary>
        /// Draws the bitmap into a width by height frame, inset by margin on every side.
        /// </summary>
        public static BitmapFrame ResizedImage(this BitmapSource source, int width, int height, int margin = 0)
        {
            var visual = new DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                context.DrawImage(source, new Rect(margin, margin, width - 2 * margin, height - 2 * margin));
            }

            var target = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            target.Render(visual);
            return BitmapFrame.Create(target);
        }
    }
}
