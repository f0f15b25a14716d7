/*
 * Wraps the Windows Forms Screen class for WPF code. It converts WPF windows and points into the
 * handles and integer points that class takes, and returns bounds as WPF Rect values. Each factory
 * call builds a new wrapper around the current Windows Forms screen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace Priveria.WPF
{
    public class Screen
    {
        private readonly System.Windows.Forms.Screen _screen;

        public static IEnumerable<Screen> AllScreens()
        {
            // Lazily yields a new wrapper for each display every time the sequence is enumerated.
            foreach (var screen in System.Windows.Forms.Screen.AllScreens)
            {
                yield return new Screen(screen);
            }
        }

        public static Screen FromWindow(Window window)
        {
            var interopHelper = new WindowInteropHelper(window);
            var screen = System.Windows.Forms.Screen.FromHandle(interopHelper.Handle);
            return new Screen(screen);
        }

        public static Screen FromPoint(System.Windows.Point point)
        {
            // Math.Round uses banker's rounding, so 2.5 becomes 2 and 3.5 becomes 4.
            var x = (int) Math.Round(point.X);
            var y = (int) Math.Round(point.Y);
            var drawingPoint = new System.Drawing.Point(x, y);
            var screen = System.Windows.Forms.Screen.FromPoint(drawingPoint);
            return new Screen(screen);
        }

        public static Screen PrimaryScreen
        {
            get { return new Screen(System.Windows.Forms.Screen.PrimaryScreen); }
        }

        private Screen(System.Windows.Forms.Screen screen)
        {
            _screen = screen;
        }

        public System.Windows.Rect DeviceBounds
        {
            get { return GetRect(_screen.Bounds); }
        }

        public System.Windows.Rect WorkingArea
        {
            get { return GetRect(_screen.WorkingArea); }
        }

        public bool IsPrimary
        {
            get { return _screen.Primary; }
        }

        public string DeviceName
        {
            get { return _screen.DeviceName; }
        }

        private static System.Windows.Rect GetRect(Rectangle value)
        {
            // Copies the integer coordinates unscaled, so the values stay in device pixels rather
            // than WPF device-independent units; e.g. a 1920 by 1080 primary display gives Rect(0,
            // 0, 1920, 1080).
            return new System.Windows.Rect
            {
                X = value.X,
                Y = value.Y,
                Width = value.Width,
                Height = value.Height
            };
        }
    }
}
