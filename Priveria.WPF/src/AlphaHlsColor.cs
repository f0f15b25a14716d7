/*
 * Holds a colour as alpha, hue, lightness and saturation and turns it back into a WPF Color. The
 * A, L and S setters clamp their values into 0..1, while H is kept as given, in degrees.
 * ToAlphaRgb returns a grey when saturation is zero. Otherwise it derives two bounds from L and S
 * and reads each channel from ComponentFromHue, at hue offsets a third of a turn apart.
 */
using System.Windows.Media;

namespace Priveria.WPF
{
    public struct AlphaHlsColor
    {
        public decimal A
        {
            get { return _a; }
            set
            {
                _a = value;
                SanitizeValue(ref _a);
            }
        }

        public decimal H
        {
            get { return _h; }
            set
            {
                _h = value;
            }
        }

        public decimal L
        {
            get { return _l; }
            set
            {
                _l = value;
                SanitizeValue(ref _l);
            }
        }

        public decimal S
        {
            get { return _s; }
            set
            {
                _s = value;
                SanitizeValue(ref _s);
            }
        }

        /// <summary>
        /// Clamps in place, so 1.4 becomes 1 and -0.2 becomes 0, which keeps PercentageToByte
        /// within 0..255.
        /// </summary>
        private void SanitizeValue(ref decimal value)
        {
            if (value > 1)
            {
                value = 1;
            }
            else if (value < 0)
            {
                value = 0;
            }
        }

        /// <summary>
        /// The cast truncates rather than rounds, so 0.5 gives 127.5 and then 127.
        /// </summary>
        private byte PercentageToByte(decimal percentage)
        {
            return (byte)(percentage * 255);
        }

        public Color ToAlphaRgb()
        {
            if (S == 0)
            {
                var val = PercentageToByte(L);
                return Color.FromArgb(PercentageToByte(A), val, val, val);
            }
            return GetRGBFromHSLWithChroma();
        }

        private Color GetRGBFromHSLWithChroma()
        {
            // q2 and p2 are the upper and lower channel levels. For L 0.5, S 1 and H 0, q2 is 1
            // and p2 is 0, so red, green and blue come out as 255, 0 and 0.
            decimal q2 = L < 0.5m ? L * (1 + S) : L + S - L * S;
            decimal p2 = L * 2 - q2;

            decimal h2 = (H / 360m);
            byte red = PercentageToByte(ComponentFromHue(p2, q2, h2 + (1m / 3m)));
            byte green = PercentageToByte(ComponentFromHue(p2, q2, h2));
            byte blue = PercentageToByte(ComponentFromHue(p2, q2, h2 - (1m / 3m)));
            return Color.FromArgb(PercentageToByte(A), red, green, blue);
        }

        private decimal ComponentFromHue(decimal m1, decimal m2, decimal h)
        {
            // Wraps h into 0..1, whatever the hue and the third-turn offsets added to it.
            h = (h % 1 + 1) % 1;
            // This is a piecewise ramp over the wrapped hue. It rises from m1 to m2 in the first
            // sixth, stays at m2 up to one half, falls back towards m1 up to two thirds, and is m1
            // after that.
            if ((h * 6) < 1)
            {
                return m1 + (m2 - m1) * 6 * h;
            }
            if ((h * 2) < 1)
            {
                return m2;
            }
            if ((h * 3) < 2)
            {
                return m1 + (m2 - m1) * ((2 / 3m) - h) * 6;
            }
            return m1;
        }

        private decimal _a;
        private decimal _h;
        private decimal _l;
        private decimal _s;
    }
}
