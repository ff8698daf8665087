// Stands in for WriteableBitmapExtensions of the WriteableBitmapEx library: the drawing members the program calls,
// working on the bitmap's Pbgra32 pixels (premultiplied alpha).

namespace System.Windows.Media.Imaging
{
    public static class WriteableBitmapExtensions
    {
        public enum BlendMode
        {
            Alpha,
            Additive,
            Subtractive,
            Mask,
            Multiply,
            ColorKeying,
            None
        }

        /// <summary>Clears the bitmap to transparent.</summary>
        public static void Clear(this WriteableBitmap bmp) => bmp.Clear(Colors.Transparent);

        public static void Clear(this WriteableBitmap bmp, Color color)
        {
            var pixels = new int[bmp.PixelWidth * bmp.PixelHeight];
            Array.Fill(pixels, ToPremultiplied(color));
            Write(bmp, pixels);
        }

        /// <summary>Fills the rectangle from (x1, y1) up to but not including (x2, y2), clipped to the bitmap.</summary>
        public static void FillRectangle(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, Color color)
        {
            int w = bmp.PixelWidth, h = bmp.PixelHeight;
            x1 = Math.Max(0, x1); y1 = Math.Max(0, y1);
            x2 = Math.Min(w, x2); y2 = Math.Min(h, y2);
            if (x1 >= x2 || y1 >= y2) return;
            int[] pixels = Read(bmp);
            int c = ToPremultiplied(color);
            for (int y = y1; y < y2; y++)
                for (int x = x1; x < x2; x++)
                    pixels[y * w + x] = c;
            Write(bmp, pixels);
        }

        /// <summary>Draws the one-pixel outline of the rectangle with corners (x1, y1) and (x2, y2).</summary>
        public static void DrawRectangle(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, Color color)
        {
            int[] pixels = Read(bmp);
            int c = ToPremultiplied(color);
            int w = bmp.PixelWidth, h = bmp.PixelHeight;
            for (int x = x1; x <= x2; x++) { Set(pixels, w, h, x, y1, c); Set(pixels, w, h, x, y2, c); }
            for (int y = y1; y <= y2; y++) { Set(pixels, w, h, x1, y, c); Set(pixels, w, h, x2, y, c); }
            Write(bmp, pixels);
        }

        /// <summary>Draws a one-pixel line from (x1, y1) to (x2, y2) (Bresenham), clipped to the bitmap.</summary>
        public static void DrawLine(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, Color color)
        {
            int[] pixels = Read(bmp);
            int c = ToPremultiplied(color);
            int w = bmp.PixelWidth, h = bmp.PixelHeight;
            int dx = Math.Abs(x2 - x1), sx = x1 < x2 ? 1 : -1;
            int dy = -Math.Abs(y2 - y1), sy = y1 < y2 ? 1 : -1;
            int err = dx + dy;
            while (true)
            {
                Set(pixels, w, h, x1, y1, c);
                if (x1 == x2 && y1 == y2) break;
                int e2 = 2 * err;
                if (e2 >= dy) { err += dy; x1 += sx; }
                if (e2 <= dx) { err += dx; y1 += sy; }
            }
            Write(bmp, pixels);
        }

        /// <summary>A new bitmap holding the region of this one, clipped to its bounds.</summary>
        public static WriteableBitmap Crop(this WriteableBitmap bmp, int x, int y, int width, int height)
        {
            int w = bmp.PixelWidth, h = bmp.PixelHeight;
            x = Math.Max(0, x); y = Math.Max(0, y);
            width = Math.Min(width, w - x); height = Math.Min(height, h - y);
            var result = BitmapFactory.New(width, height);
            if (width <= 0 || height <= 0) return result;
            int[] src = Read(bmp);
            var dst = new int[result.PixelWidth * result.PixelHeight];
            for (int row = 0; row < height; row++)
                Array.Copy(src, (y + row) * w + x, dst, row * result.PixelWidth, width);
            Write(result, dst);
            return result;
        }

        public static WriteableBitmap Crop(this WriteableBitmap bmp, Rect region) =>
            bmp.Crop((int)region.X, (int)region.Y, (int)region.Width, (int)region.Height);

        /// <summary>Copies the source region into the destination region with alpha blending.</summary>
        public static void Blit(this WriteableBitmap bmp, Rect destRect, WriteableBitmap source, Rect sourceRect) =>
            bmp.Blit(destRect, source, sourceRect, BlendMode.Alpha);

        /// <summary>
        /// Copies the source region into the destination region, scaled to it (nearest pixel). None
        /// replaces the destination pixels; every other mode blends the source over them by its alpha.
        /// </summary>
        public static void Blit(this WriteableBitmap bmp, Rect destRect, WriteableBitmap source, Rect sourceRect, BlendMode blendMode)
        {
            int dw = bmp.PixelWidth, dh = bmp.PixelHeight, sw = source.PixelWidth, sh = source.PixelHeight;
            int dx0 = (int)destRect.X, dy0 = (int)destRect.Y, dWidth = (int)destRect.Width, dHeight = (int)destRect.Height;
            if (dWidth <= 0 || dHeight <= 0 || sourceRect.Width <= 0 || sourceRect.Height <= 0) return;
            int[] dst = Read(bmp);
            int[] src = Read(source);
            double scaleX = sourceRect.Width / dWidth, scaleY = sourceRect.Height / dHeight;
            for (int y = 0; y < dHeight; y++)
            {
                int ty = dy0 + y;
                int syy = (int)(sourceRect.Y + y * scaleY);
                if (ty < 0 || ty >= dh || syy < 0 || syy >= sh) continue;
                for (int x = 0; x < dWidth; x++)
                {
                    int tx = dx0 + x;
                    int sxx = (int)(sourceRect.X + x * scaleX);
                    if (tx < 0 || tx >= dw || sxx < 0 || sxx >= sw) continue;
                    int s = src[syy * sw + sxx];
                    int i = ty * dw + tx;
                    // Every mode except None uses the same alpha-over blend in this stub.
                    // WriteableBitmapEx, by contrast, combines the pixels in its own way for
                    // Additive, Subtractive, Mask, Multiply and ColorKeying.
                    dst[i] = blendMode == BlendMode.None ? s : Over(s, dst[i]);
                }
            }
            Write(bmp, dst);
        }

        private static int Over(int s, int d)
        {
            int sa = (s >> 24) & 0xFF;
            if (sa == 255) return s;
            if (sa == 0) return d;
            int inv = 255 - sa;
            int a = sa + (((d >> 24) & 0xFF) * inv) / 255;
            int r = ((s >> 16) & 0xFF) + (((d >> 16) & 0xFF) * inv) / 255;
            int g = ((s >> 8) & 0xFF) + (((d >> 8) & 0xFF) * inv) / 255;
            int b = (s & 0xFF) + ((d & 0xFF) * inv) / 255;
            return (a << 24) | (r << 16) | (g << 8) | b;
        }

        private static void Set(int[] pixels, int w, int h, int x, int y, int c)
        {
            if (x >= 0 && x < w && y >= 0 && y < h) pixels[y * w + x] = c;
        }

        private static int ToPremultiplied(Color color)
        {
            int a = color.A;
            int r = color.R * a / 255, g = color.G * a / 255, b = color.B * a / 255;
            return (a << 24) | (r << 16) | (g << 8) | b;
        }

        private static int[] Read(WriteableBitmap bmp)
        {
            var pixels = new int[bmp.PixelWidth * bmp.PixelHeight];
            bmp.CopyPixels(pixels, bmp.PixelWidth * 4, 0);
            return pixels;
        }

        private static void Write(WriteableBitmap bmp, int[] pixels)
        {
            bmp.WritePixels(new Int32Rect(0, 0, bmp.PixelWidth, bmp.PixelHeight), pixels, bmp.PixelWidth * 4, 0);
        }
    }
}
