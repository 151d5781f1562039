/*
 * Converts colors between RGB and a hue, saturation and value model on integer scales. RGBtoHSV
 * takes value as the largest channel and saturation as the channel spread relative to that
 * maximum. HSVtoRGB clamps saturation and value to 0-255 and wraps any hue into 0-359 before
 * rebuilding the channels, and HSVtoColor turns the result into an opaque Color. A conversion
 * there and back keeps the channels up to rounding.
 */
using System;
using System.Drawing;

namespace SolriDor.Panoramic.WinCE
{
    /// <summary>
    /// RGB / HSV conversions used by the controls' Darken methods (also by 022's PanButton).
    /// Hue is in degrees (0-359), saturation and value in 0-255, so scaling value scales brightness.
    /// </summary>
    public static class ColorHandler
    {
        public struct RGB
        {
            public int Red;
            public int Green;
            public int Blue;

            public RGB(int r, int g, int b)
            {
                Red = r;
                Green = g;
                Blue = b;
            }
        }

        public struct HSV
        {
            public int Hue;
            public int Saturation;
            public int value;

            public HSV(int h, int s, int v)
            {
                Hue = h;
                Saturation = s;
                value = v;
            }
        }

        public static HSV RGBtoHSV(RGB rgb)
        {
            int max = Math.Max(rgb.Red, Math.Max(rgb.Green, rgb.Blue));
            int min = Math.Min(rgb.Red, Math.Min(rgb.Green, rgb.Blue));
            // delta is the spread between the largest and smallest channel. A grey (delta 0) keeps
            // hue 0 and gets saturation 0.
            int delta = max - min;
            double h = 0;
            if (delta != 0)
            {
                // The channel that is largest picks a 120-degree sector (red 0, green 120, blue
                // 240), and the other two channels set the offset within it.
                if (max == rgb.Red)
                    h = 60.0 * (rgb.Green - rgb.Blue) / delta;
                else if (max == rgb.Green)
                    h = 60.0 * (rgb.Blue - rgb.Red) / delta + 120;
                else
                    h = 60.0 * (rgb.Red - rgb.Green) / delta + 240;
                // Only the red sector can give a negative angle, when blue is greater than green;
                // adding 360 brings it into 0-359.
                if (h < 0)
                    h += 360;
            }
            // Example: RGB(200, 100, 50) has max 200 and delta 150, so h = 60 × 50 / 150 = 20, s =
            // round(255 × 150 / 200) = 191 and v = 200.
            int s = max == 0 ? 0 : (int)Math.Round(255.0 * delta / max);
            // The % 360 wraps a hue that rounds up to 360 (from 359.5 or more) back to 0. Input
            // channels are not clamped here.
            return new HSV((int)Math.Round(h) % 360, s, max);
        }

        public static RGB HSVtoRGB(HSV hsv)
        {
            double v = Math.Max(0, Math.Min(255, hsv.value));
            double s = Math.Max(0, Math.Min(255, hsv.Saturation)) / 255.0;
            // Adding 360 before the second modulo makes negative hues wrap: -30 becomes 330, which
            // gives 5.5 sectors.
            double h = ((hsv.Hue % 360) + 360) % 360 / 60.0;
            // The sector is 0 to 5. Case 5 falls to default, which also holds the red-to-magenta
            // sector.
            int sector = (int)Math.Floor(h);
            double f = h - sector;
            // Example back from HSV(20, 191, 200): s ≈ 0.749, sector 0 and f ≈ 0.333, so p ≈ 50
            // and t ≈ 100, giving RGB(200, 100, 50).
            double p = v * (1 - s), q = v * (1 - s * f), t = v * (1 - s * (1 - f));
            double r, g, b;
            switch (sector)
            {
                case 0: r = v; g = t; b = p; break;
                case 1: r = q; g = v; b = p; break;
                case 2: r = p; g = v; b = t; break;
                case 3: r = p; g = q; b = v; break;
                case 4: r = t; g = p; b = v; break;
                default: r = v; g = p; b = q; break;
            }
            return new RGB((int)Math.Round(r), (int)Math.Round(g), (int)Math.Round(b));
        }

        public static Color HSVtoColor(HSV hsv)
        {
            RGB rgb = HSVtoRGB(hsv);
            // The clamping above keeps every channel within 0-255, which FromArgb requires, and
            // the three-argument form sets alpha to 255.
            return Color.FromArgb(rgb.Red, rgb.Green, rgb.Blue);
        }
    }
}
