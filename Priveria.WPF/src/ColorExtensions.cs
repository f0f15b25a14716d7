/*
 * Converts WPF colours to AlphaHlsColor and offers lightness adjustments that go through that form
 * and back. ToAlphaHls scales each byte to 0..1 and derives lightness, hue in degrees and
 * saturation from the largest and smallest channel. The adjust methods change only L, so the
 * AlphaHlsColor setter clamps the result before ToAlphaRgb rebuilds the colour.
 */
using System;
using System.Windows.Media;

namespace Priveria.WPF
{
    public static class ColorExtensions
    {
        public static Color AdjustLightnessByFactor(this Color color, double factor)
        {
            AlphaHlsColor hlsColor = ToAlphaHls(color);
            // A factor that pushes L past 1 is clamped, so L 0.5 times 3 gives 1, which is white.
            hlsColor.L = hlsColor.L * (decimal)factor;
            return hlsColor.ToAlphaRgb();
        }

        public static Color AdjustLightnessByAbsolute(this Color color, double amount)
        {
            AlphaHlsColor hlsColor = ToAlphaHls(color);
            hlsColor.L = hlsColor.L + (decimal)amount;
            return hlsColor.ToAlphaRgb();
        }

        public static AlphaHlsColor ToAlphaHls(this Color color)
        {
            var hlsColor = new AlphaHlsColor();
            decimal a = ChannelByteToDecimal(color.A);
            decimal r = ChannelByteToDecimal(color.R);
            decimal g = ChannelByteToDecimal(color.G);
            decimal b = ChannelByteToDecimal(color.B);

            decimal max = Math.Max(Math.Max(r, g), b);
            decimal min = Math.Min(Math.Min(r, g), b);

            decimal chroma = max - min;
            hlsColor.A = a;
            hlsColor.L = GetL(max, min);
            // With zero chroma (a grey), H and S stay at their default 0, which sends ToAlphaRgb
            // down its grey path.
            if (chroma != 0m)
            {
                hlsColor.H = GetH(r, g, b, max, chroma);
                hlsColor.S = GetS(hlsColor.L, chroma);
            }
            return hlsColor;
        }

        private static decimal ChannelByteToDecimal(byte level)
        {
            return level / 255m;
        }

        private static decimal GetL(decimal max, decimal min)
        {
            return (max + min) / 2m;
        }

        private static decimal GetH(decimal r, decimal g, decimal b, decimal max, decimal chroma)
        {
            decimal temp;
            if (r == max)
            {
                temp = ((g - b) / chroma);
            }
            else if (g == max)
            {
                temp = (((b - r) / chroma) + 2m);
            }
            else
            {
                temp = (((r - g) / chroma) + 4m);
            }
            // Adding 6 before the modulo keeps negative sectors in range. For red 255, green 0 and
            // blue 128, temp is about -0.5, which becomes 5.5 and gives a hue of about 330.
            return (60m * ((temp + 6m) % 6m));
        }

        private static decimal GetS(decimal l, decimal chroma)
        {
            // Chroma is non-zero here, so L lies strictly between 0 and 1 and neither divisor can
            // be 0.
            if (l <= 0.5m)
            {
                return chroma / (l * 2m);
            }
            else
            {
                return chroma / (2m - (2m * l));
            }
        }
    }
}
