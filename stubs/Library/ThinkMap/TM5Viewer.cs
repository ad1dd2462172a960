// Stand-in for the maker's DORRELIO.ThinkMap.TM5 map viewer control (a renderer, not rebuilt): draws the
// map's address points and lets a PickMPoint take a clicked point.
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace DORRELIO.ThinkMap.TM5
{
    public class TM5Viewer : UserControl
    {
        private TMMap _map;
        private MPoint _center = new MPoint(0, 0);
        private double _metresPerPixel = 1;
        private PickMPoint _pick;

        public TM5Viewer()
        {
            DoubleBuffered = true;
        }

        public TMMap Map
        {
            get { return _map; }
            set
            {
                _map = value;
                _map.Loaded += delegate { Invalidate(); };
            }
        }

        public bool MessageLineVisible { get; set; }
        public bool ToolBarVisible { get; set; }

        /// <summary>Shows the whole map.</summary>
        public void ZoomMax()
        {
            if (_map.Points.Count == 0)
            {
                return;
            }
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (AddressPoint point in _map.Points)
            {
                minX = Math.Min(minX, point.Location.X);
                minY = Math.Min(minY, point.Location.Y);
                maxX = Math.Max(maxX, point.Location.X);
                maxY = Math.Max(maxY, point.Location.Y);
            }
            _center = new MPoint((minX + maxX) / 2, (minY + maxY) / 2);
            // A margin of 40 pixels on each side; at least 1 metre a pixel for a single point.
            _metresPerPixel = Math.Max(1, Math.Max((maxX - minX) / Math.Max(1, Width - 80), (maxY - minY) / Math.Max(1, Height - 80)));
            Invalidate();
        }

        /// <summary>Centres the view on the point, four times closer in than the whole map.</summary>
        public void ZoomTo(MPoint point)
        {
            ZoomMax();
            _center = point;
            _metresPerPixel /= 4;
            Invalidate();
        }

        /// <summary>Waits, pumping messages, for a left click (picked) or a right click or Escape (cancelled).</summary>
        public void DoProcess(PickMPoint pick)
        {
            Cursor previous = Cursor;
            Cursor = pick.Cursor;
            _pick = pick;
            Focus();
            while (_pick != null && !IsDisposed)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            if (!IsDisposed)
            {
                Cursor = previous;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (_pick != null && e.Button == MouseButtons.Left)
            {
                _pick.MPt = new MPoint(_center.X + (e.X - Width / 2) * _metresPerPixel, _center.Y - (e.Y - Height / 2) * _metresPerPixel);
                _pick.Success = true;
                _pick = null;
            }
            else if (e.Button == MouseButtons.Right)
            {
                _pick = null;
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape && _pick != null)
            {
                _pick = null;
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_map == null)
            {
                return;
            }
            foreach (AddressPoint point in _map.Points)
            {
                float x = (float)(Width / 2 + (point.Location.X - _center.X) / _metresPerPixel);
                float y = (float)(Height / 2 - (point.Location.Y - _center.Y) / _metresPerPixel);
                e.Graphics.FillEllipse(Brushes.Yellow, x - 3, y - 3, 6, 6);
                e.Graphics.DrawString(point.Text(true), Font, Brushes.White, x + 5, y - 6);
            }
        }
    }

    /// <summary>A pick of one point on a viewer, run by TM5Viewer.DoProcess.</summary>
    public class PickMPoint
    {
        public PickMPoint(TM5Viewer viewer, Cursor cursor)
        {
            Cursor = cursor;
            MPt = new MPoint();
        }

        internal Cursor Cursor { get; private set; }
        public bool Success { get; internal set; }
        public MPoint MPt { get; internal set; }
    }
}
