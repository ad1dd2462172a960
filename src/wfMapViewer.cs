/*
 * Window that shows a map in a TM5Viewer and lets the user pick a point, returned as a
 * latitude/longitude LocationFix. The constructor loads the map, and Load zooms to the full map
 * unless CenterOnXY was called first. Choose Point runs PickPointFromMap on a new thread, which
 * sends its viewer calls to the UI thread with Invoke, converts the picked point through the map's
 * projection and closes the form. The caller reads LocationFound and MapLocationUsed after the
 * form closes.
 */
namespace DORRELIO.FindLocation
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    using ThinkMap;
    using ThinkMap.TM5;
    using System.Collections.Generic;
    using DORRELIO.GPS.Core.Interfaces;
    using DORRELIO.GPS.Core.Objects;
    using DORRELIO.FindLocation.Properties;

    public class wfMapViewer : System.Windows.Forms.Form
    {
        /// <summary>
        /// This holds the path given to the constructor, replaced when another map is chosen.
        /// </summary>
        private string _mapLocation;
        /// <summary>
        /// This stays null until a pick succeeds.
        /// </summary>
        private LocationFix _locationFound;
        /// <summary>
        /// CenterOnXY sets this flag so that Load does not undo its zoom with ZoomMax.
        /// </summary>
        private bool _centerOnXY;

        private System.ComponentModel.IContainer components;
        private DORRELIO.ThinkMap.TM5.TM5Viewer vTM5;
        private System.Windows.Forms.ToolStrip tlsMainMenu;
        private System.Windows.Forms.ToolStripButton btnExitMap;
        private System.Windows.Forms.ToolStripButton btnChooseMap;
        private System.Windows.Forms.ToolStripButton btnChoosePoint;

        /// <summary>
        /// The map is loaded here rather than in Load, so CenterOnXY can use its projection before
        /// the form is shown.
        /// </summary>
        public wfMapViewer(string mapLocation)
        {
            InitializeComponent();

            _mapLocation = mapLocation;
            _centerOnXY = false;
            Application.DoEvents();
            vTM5.Map.Load(_mapLocation);
        }

        private void wfMapViewer_Load(object sender, System.EventArgs e)
        {
            Application.DoEvents();
            if (!_centerOnXY)
            {
                vTM5.ZoomMax();
            }
            Application.DoEvents();
        }

        private void btnExitMap_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void btnChooseMap_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog dlgLocateMap = new OpenFileDialog();
            dlgLocateMap.Title = "Locate the TM Map file to use.";
            dlgLocateMap.InitialDirectory = _mapLocation;
            dlgLocateMap.Filter = "TM Map file (.tma)|*.tma";

            if (dlgLocateMap.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
            {
                // The chosen map is loaded and shown whole, then its path is recorded in
                // MapLocationUsed, so a later pick comes from the map that is reported.
                vTM5.Map.Load(dlgLocateMap.FileName);
                vTM5.ZoomMax();
                _mapLocation = dlgLocateMap.FileName;
            }
            dlgLocateMap.Reset();
            dlgLocateMap.Dispose();
        }

        private void btnChoosePoint_Click(object sender, System.EventArgs e)
        {
            // The click handler returns at once. The worker thread then blocks in Invoke while the
            // viewer runs the pick on the UI thread.
            System.Threading.Thread tPickAPoint = new System.Threading.Thread(new System.Threading.ThreadStart(this.PickPointFromMap));
            tPickAPoint.Start();
        }

        private void PickPointFromMap()
        {
            MPoint mpt = new MPoint();
            {
                PickMPoint pickAPoint = new PickMPoint(vTM5, System.Windows.Forms.Cursors.Cross);
                {
                    // This is true on the worker thread started by Choose Point and false when the
                    // method runs on the UI thread.
                    if (this.vTM5.InvokeRequired)
                    {
                        this.vTM5.Invoke((MethodInvoker)delegate
                        {
                            this.vTM5.DoProcess(pickAPoint);
                        });
                    }
                    else
                    {
                        vTM5.DoProcess(pickAPoint);
                    }
                    if (pickAPoint.Success)
                    {
                        mpt = pickAPoint.MPt;
                    }
                }
            }

            // When the pick fails or is empty, LocationFound stays null, so the caller can tell
            // that no location was chosen.
            LLPoint llPt = new LLPoint();
            // The map point is converted with the projection of the map currently loaded, so a map
            // chosen through Choose Map is the one used.
            if (!mpt.IsEmpty())
            {
                TMProjection theProjection = vTM5.Map.Projection;
                llPt = theProjection.MapToLatLon(mpt);
                _locationFound = new LocationFix(llPt.lat, llPt.lon, 0);
            }

            // The form is closed on the UI thread whether or not a point was picked.
            if (this.vTM5.InvokeRequired)
            {
                this.vTM5.Invoke((MethodInvoker)delegate
                {
                    this.Close();
                });
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// CenterOnXY converts the coordinates into map units with the loaded map's projection and
        /// zooms to them. Calling it before the form is shown makes Load skip ZoomMax, which keeps
        /// this view.
        /// </summary>
        public void CenterOnXY(LocationFix xyToUse)
        {
            _centerOnXY = true;
            LLPoint llPt = new LLPoint(xyToUse.Latitude, xyToUse.Longitude);
            MPoint mpt = new MPoint();
            {
                TMProjection theProjection = vTM5.Map.Projection;
                mpt = theProjection.LatLonToMap(llPt);
            }
            vTM5.ZoomTo(mpt);
        }

        #region Properties
        public string MapLocationUsed
        {
            get { return _mapLocation; }
            set { _mapLocation = value;}
        }

        public LocationFix LocationFound
        {
            get { return _locationFound; }
            set { _locationFound = value; }
        }
        #endregion

        private void button1_Click(object sender, EventArgs e)
        {
            PickPointFromMap();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            DORRELIO.ThinkMap.TM5.TMMap tmMap1 = new DORRELIO.ThinkMap.TM5.TMMap();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(wfMapViewer));
            this.vTM5 = new DORRELIO.ThinkMap.TM5.TM5Viewer();
            this.tlsMainMenu = new System.Windows.Forms.ToolStrip();
            this.btnExitMap = new System.Windows.Forms.ToolStripButton();
            this.btnChooseMap = new System.Windows.Forms.ToolStripButton();
            this.btnChoosePoint = new System.Windows.Forms.ToolStripButton();
            this.tlsMainMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // vTM5
            // 
            this.vTM5.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.vTM5.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
            this.vTM5.BackColor = System.Drawing.Color.Black;
            this.vTM5.Location = new System.Drawing.Point(0, 58);
            this.vTM5.Map = tmMap1;
            this.vTM5.MessageLineVisible = true;
            this.vTM5.Name = "vTM5";
            this.vTM5.Size = new System.Drawing.Size(825, 465);
            this.vTM5.TabIndex = 0;
            this.vTM5.ToolBarVisible = true;
            // 
            // tlsMainMenu
            // 
            this.tlsMainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnExitMap,
            this.btnChooseMap,
            this.btnChoosePoint});
            this.tlsMainMenu.Location = new System.Drawing.Point(0, 0);
            this.tlsMainMenu.Name = "tlsMainMenu";
            this.tlsMainMenu.Size = new System.Drawing.Size(825, 55);
            this.tlsMainMenu.TabIndex = 1;
            this.tlsMainMenu.Text = "toolStrip1";
            // 
            // btnExitMap
            // 
            this.btnExitMap.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnExitMap.Image = ((System.Drawing.Image)(resources.GetObject("btnExitMap.Image")));
            this.btnExitMap.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnExitMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnExitMap.Name = "btnExitMap";
            this.btnExitMap.Size = new System.Drawing.Size(52, 52);
            this.btnExitMap.Text = "ExitMap";
            this.btnExitMap.ToolTipText = "Click here to close the map.";
            this.btnExitMap.Click += new System.EventHandler(this.btnExitMap_Click);
            // 
            // btnChooseMap
            // 
            this.btnChooseMap.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnChooseMap.Image = ((System.Drawing.Image)(resources.GetObject("btnChooseMap.Image")));
            this.btnChooseMap.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnChooseMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnChooseMap.Name = "btnChooseMap";
            this.btnChooseMap.Size = new System.Drawing.Size(52, 52);
            this.btnChooseMap.Text = "ChooseMap";
            this.btnChooseMap.ToolTipText = "Choose a new map.";
            this.btnChooseMap.Click += new System.EventHandler(this.btnChooseMap_Click);
            // 
            // btnChoosePoint
            // 
            this.btnChoosePoint.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnChoosePoint.Image = ((System.Drawing.Image)(resources.GetObject("btnChoosePoint.Image")));
            this.btnChoosePoint.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnChoosePoint.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnChoosePoint.Name = "btnChoosePoint";
            this.btnChoosePoint.Size = new System.Drawing.Size(52, 52);
            this.btnChoosePoint.Text = "ChoosePoint";
            this.btnChoosePoint.ToolTipText = "Choose Point on the map.";
            this.btnChoosePoint.Click += new System.EventHandler(this.btnChoosePoint_Click);
            // 
            // wfMapViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(825, 523);
            this.Controls.Add(this.tlsMainMenu);
            this.Controls.Add(this.vTM5);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "wfMapViewer";
            this.Text = "wfMapViewer";
            this.Load += new System.EventHandler(this.wfMapViewer_Load);
            this.tlsMainMenu.ResumeLayout(false);
            this.tlsMainMenu.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
