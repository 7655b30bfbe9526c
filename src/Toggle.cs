/*
 * A pill-shaped on/off switch: a left click on an enabled control flips IsOn, whose setter
 * repaints the track and slides the knob, and then Changed fires. Setting IsOn from code updates
 * the look without raising Changed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EvsaFen
{
    // ── Toggle switch ───────────────────────────────
    internal class Toggle : Border
    {
        private readonly Ellipse knob;
        private bool on;
        public event Action Changed;
        public Toggle(bool isOn)
        {
            // A corner radius of 11 is half the height, so both ends are fully rounded.
            Width = 38; Height = 22; CornerRadius = new CornerRadius(11);
            Cursor = System.Windows.Input.Cursors.Hand;
            knob = new Ellipse { Width = 16, Height = 16, Fill = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center };
            Child = knob;
            VerticalAlignment = VerticalAlignment.Center;
            MouseLeftButtonUp += (s, e) => { if (IsEnabled) { IsOn = !IsOn; if (Changed != null) Changed(); } };
            // This must run after knob is assigned, because the setter moves the knob.
            IsOn = isOn;
        }
        public bool IsOn
        {
            get { return on; }
            set
            {
                on = value;
                Background = new SolidColorBrush(on ? MainWindow.Blue : Color.FromRgb(213, 219, 231));
                // A left margin of 19 leaves the knob 3 px from the right edge (38 − 16 − 19 = 3),
                // the same gap as the 3 px margin when off.
                knob.Margin = new Thickness(on ? 19 : 3, 0, 0, 0);
            }
        }
    }
}
