// Stand-in for MRG.Controls.UI.LoadingCircle, a third-party spinner control that no package
// registry serves: the members that LocalizedForm sets. While Active, its spokes turn one step
// every RotationSpeed milliseconds.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MRG.Controls.UI
{
    /// <summary>
    /// Draws a ring of NumberSpoke spokes whose opacity climbs from faint to full around the
    /// circle, while a timer moves the starting spoke one step every RotationSpeed milliseconds and
    /// repaints. Nothing is drawn while Active is false.
    /// </summary>
    public class LoadingCircle : Control
    {
        public enum StylePresets
        {
            IE7
        }

        private readonly Timer timer = new Timer();
        private int position;

        public LoadingCircle()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.SupportsTransparentBackColor, true);
            timer.Tick += (sender, e) =>
            {
                position = (position + 1) % Math.Max(1, NumberSpoke);
                Invalidate();
            };
        }

        public Color Color { get; set; } = Color.DarkGray;
        public int InnerCircleRadius { get; set; } = 8;
        public int OuterCircleRadius { get; set; } = 10;
        public int NumberSpoke { get; set; } = 10;
        public int SpokeThickness { get; set; } = 4;

        public int RotationSpeed
        {
            get { return timer.Interval; }
            set { timer.Interval = value; }
        }

        public bool Active
        {
            get { return timer.Enabled; }
            set
            {
                timer.Enabled = value;
                Invalidate();
            }
        }

        /// <summary>
        /// IE7: 24 thin spokes in a ring from radius 8 to 9.
        /// </summary>
        public StylePresets StylePreset
        {
            set
            {
                NumberSpoke = 24;
                SpokeThickness = 4;
                InnerCircleRadius = 8;
                OuterCircleRadius = 9;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (!Active || NumberSpoke < 1)
            {
                return;
            }
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            PointF center = new PointF(OuterCircleRadius + SpokeThickness, Height / 2f);
            for (int i = 0; i < NumberSpoke; i++)
            {
                double angle = 2 * Math.PI * ((position + i) % NumberSpoke) / NumberSpoke;
                int alpha = 255 * (i + 1) / NumberSpoke;
                using (Pen pen = new Pen(Color.FromArgb(alpha, Color), SpokeThickness) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                {
                    e.Graphics.DrawLine(pen,
                        center.X + (float)(InnerCircleRadius * Math.Cos(angle)), center.Y + (float)(InnerCircleRadius * Math.Sin(angle)),
                        center.X + (float)(OuterCircleRadius * Math.Cos(angle)), center.Y + (float)(OuterCircleRadius * Math.Sin(angle)));
                }
            }
        }
    }
}
