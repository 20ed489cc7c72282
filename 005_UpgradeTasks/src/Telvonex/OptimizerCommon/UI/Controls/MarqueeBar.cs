/*
 * Draws an indeterminate progress bar in which a block a quarter of the control's width slides
 * left to right in ForeColor over BackColor. Start creates a 10 ms WinForms timer whose ticks only
 * invalidate the control. OnPaint works out the block position from the time elapsed since Start,
 * so the speed does not depend on how often ticks arrive. Stop halts the timer and repaints once,
 * which then draws only the background.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Telvonex.OptimizerCommon.UI.Controls
{
    internal class MarqueeBar : Control
    {
        private Timer timer;
        private DateTime startTime;

        /// <summary>
        /// Sweeps per second; at 0.5 one full pass across the control takes 2 seconds.
        /// </summary>
        private double revPerSec = 0.5;

        public MarqueeBar()
        {
            DoubleBuffered = true;
        }

        public void Start()
        {
            // A timer from an earlier Start is stopped and released first.
            timer?.Dispose();
            timer = new Timer()
            {
                Interval = 10,                
            };
            timer.Tick += (s, a) => Invalidate();

            startTime = DateTime.Now;
            timer.Start();
        }

        public void Stop()
        {
            timer?.Stop();
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var graphics = e.Graphics;
            using (var backBrush = new SolidBrush(BackColor)) graphics.FillRectangle(backBrush, e.ClipRectangle);
            // Timer.Enabled is false after Stop, so the block is drawn only while the bar is
            // running.
            if (timer != null && timer.Enabled)
            {
                var innerPanel = e.ClipRectangle;
                innerPanel.Width /= 4;
                var elapsedTime = DateTime.Now - startTime;
                // The fraction of the current pass (0 to 1) is scaled over the width plus two
                // block widths and shifted left by one block, so the block enters fully off the
                // left edge and leaves fully off the right; for a 200-wide clip with a 50-wide
                // block, fraction 0 gives x = -50 and fraction 0.5 gives 150 - 50 = 100.
                var x = (int)((elapsedTime.TotalSeconds * revPerSec % 1) * (e.ClipRectangle.Width + 2 * innerPanel.Width)) - innerPanel.Width;

                innerPanel.Location = new Point(x, 0);
                using (var foreBrush = new SolidBrush(ForeColor)) graphics.FillRectangle(foreBrush, innerPanel);
            }

            if (DesignMode)
            {
                var rc = e.ClipRectangle;
                // The outline is shrunk by one pixel so its right and bottom edges fall inside the
                // control and stay visible in the designer.
                rc.Size -= new Size(1, 1);
                using (var pen = new Pen(Color.LightGray)) graphics.DrawRectangle(pen, rc);
            }
        }
    }
}
