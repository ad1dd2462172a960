/*
 * Obtains one geographic location and writes it as an XML result file, either from a map pick or
 * from a GPS unit. The pick uses an external TM program driven by UDP and a DLL, or an in-process
 * TM5 map viewer. The constructor loads the settings, deletes any earlier result file and stores
 * the run flags. The Load handler then chooses between interactive toolbar use, a headless single
 * pick that writes its result and closes, and a batch mode that geocodes every row of an address
 * XML file into a sibling results file. The methods share _settings, _gps, _locationFound and
 * gpsStatusOK. The GPS event handlers write _locationFound and gpsStatusOK, and GetCurrentGPSPoint
 * and WriteXMLFile read them. Settings are saved on every exit path.
 */
namespace DORRELIO.FindLocation
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml;
    using DORRELIO.Enterprise.Core.CommonTools;
    using DORRELIO.GPS.Core;
    using DORRELIO.GPS.Core.Events;
    using DORRELIO.GPS.Core.Interfaces;
    using DORRELIO.GPS.Core.Objects;
    using DORRELIO.ThinkGIS.TM4.Interop;
    using DORRELIO.ThinkMap;
    using DORRELIO.ThinkMap.TM5;

    /// <summary>
    /// The Find Location Application that allows a user to select a location by a map or the current GPS location.
    /// </summary>
    public class wfFindLocation : System.Windows.Forms.Form
    {
        /// <summary>
        /// Enumeration of the found results.
        /// </summary>
        [FlagsAttribute]
        public enum AddressFindResult
        {
            /// <summary>Found address is approximated.</summary>
            LocationApproximated = 0x4,
            /// <summary>Found address requires Direction that was inferred.</summary>
            DirectionAssumed = 0x8,
            /// <summary>Found address requires Community name that was inferred, which may be inaccurate.</summary>
            CommunityAssumed = 0x10,
            /// <summary>Some assumution is made about the spelling of the Community or Street.</summary>
            SpellingCorrectionAssumed = 0x20,
            /// <summary>Some assumption is made about the Street Suffix, which might be inaccurate.</summary>
            StreetSuffixAssumed = 0x40,
        } 

        /// <summary>
        /// Designer container; Dispose releases it only when it has been set.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// GPS unit opened on demand. Null means no unit is open, and the GPS button and
        /// GetCurrentGPSPoint treat a non-null value as a toggle: the next call closes the unit and
        /// resets this to null.
        /// </summary>
        IGPSUnit _gps;
        /// <summary>
        /// Last fix from a GPS position event or a map pick; null until one arrives. WriteXMLFile
        /// deletes the result file instead of writing it while this is null.
        /// </summary>
        LocationFix _locationFound;
        /// <summary>
        /// Loaded in StartApplication, replaced after the configuration dialog, and saved to disk
        /// by EndApplication.
        /// </summary>
        ApplicationSettings _settings;

        /// <summary>
        /// Stays null unless the constructor received two non-zero coordinates; map centring is
        /// skipped while it is null.
        /// </summary>
        LocationFix _startingLocation;
        /// <summary>
        /// Milliseconds to wait after launching the TM program and again after sending the centring
        /// datagram.
        /// </summary>
        int _promptDelayTime;
        /// <summary>
        /// Milliseconds slept before the final settings save in the headless and verification
        /// paths.
        /// </summary>
        int _threadSleepTime;
        bool _useTGIS;
        bool _useDisplay;
        bool _centerOnXY;
        bool _useGPSOnly;
        bool _performAddressVerification;
        string _pathToAddressVerificationFile;
        /// <summary>
        /// True only while the last status event reported MODE_3D. GetCurrentGPSPoint pumps
        /// messages until this turns true.
        /// </summary>
        bool gpsStatusOK = false;

        #region XML Properties

        /// <summary>
        /// Gets the last location found by one of the methods given the parameters passed for processing.
        /// </summary>
        public LocationFix LocationFound
        {
            get { return this._locationFound; }
        }

        /// <summary>
        /// Gets or sets the write XML results option.
        /// </summary>
        public bool WriteXMLResults
        {
            // Reads and writes straight through to the settings object, so a change persists at
            // the next save.
            get { return this._settings.WriteXML; }
            set { this._settings.WriteXML = value; }
        }

        /// <summary>
        /// Gets or sets the XML results location.
        /// </summary>
        public string XMLResultsLocation
        {
            get { return this._settings.XMLLocation; }
            set { this._settings.XMLLocation = value; }
        }

        #endregion

        #region Clean up any resources being used
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed, otherwise False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify the contents of this method with the code editor.
        /// </summary>
        private System.Windows.Forms.Label lblLatitude;
        private System.Windows.Forms.TextBox txtLatitude;
        private System.Windows.Forms.TextBox txtLongitude;
        private System.Windows.Forms.Label lblLongitude;
        private System.Windows.Forms.ToolStrip mnuMainMenu;
        private System.Windows.Forms.ToolStripButton btnExitApplication;
        private System.Windows.Forms.ToolStripButton btnChooseByMap;
        private System.Windows.Forms.ToolStripButton btnChooseByGPS;
        private System.Windows.Forms.ToolStripSplitButton mnuTools;
        private System.Windows.Forms.ToolStripMenuItem btnSetup;
        private System.Windows.Forms.ToolStripMenuItem btnUpdateApplication;

        /// <summary>
        /// Builds the toolbar and the two coordinate boxes, and wires each button's Click and the
        /// form's Load and FormClosing events to the handlers below.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(wfFindLocation));
            this.lblLatitude = new System.Windows.Forms.Label();
            this.txtLatitude = new System.Windows.Forms.TextBox();
            this.txtLongitude = new System.Windows.Forms.TextBox();
            this.lblLongitude = new System.Windows.Forms.Label();
            this.mnuMainMenu = new System.Windows.Forms.ToolStrip();
            this.btnExitApplication = new System.Windows.Forms.ToolStripButton();
            this.btnChooseByMap = new System.Windows.Forms.ToolStripButton();
            this.btnChooseByGPS = new System.Windows.Forms.ToolStripButton();
            this.mnuTools = new System.Windows.Forms.ToolStripSplitButton();
            this.btnSetup = new System.Windows.Forms.ToolStripMenuItem();
            this.btnUpdateApplication = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuMainMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblLatitude
            // 
            this.lblLatitude.AutoSize = true;
            this.lblLatitude.Location = new System.Drawing.Point(9, 39);
            this.lblLatitude.Name = "lblLatitude";
            this.lblLatitude.Size = new System.Drawing.Size(45, 13);
            this.lblLatitude.TabIndex = 2;
            this.lblLatitude.Text = "Latitude";
            // 
            // txtLatitude
            // 
            this.txtLatitude.Location = new System.Drawing.Point(12, 55);
            this.txtLatitude.Name = "txtLatitude";
            this.txtLatitude.Size = new System.Drawing.Size(179, 20);
            this.txtLatitude.TabIndex = 3;
            // 
            // txtLongitude
            // 
            this.txtLongitude.Location = new System.Drawing.Point(12, 95);
            this.txtLongitude.Name = "txtLongitude";
            this.txtLongitude.Size = new System.Drawing.Size(179, 20);
            this.txtLongitude.TabIndex = 5;
            // 
            // lblLongitude
            // 
            this.lblLongitude.AutoSize = true;
            this.lblLongitude.Location = new System.Drawing.Point(9, 79);
            this.lblLongitude.Name = "lblLongitude";
            this.lblLongitude.Size = new System.Drawing.Size(54, 13);
            this.lblLongitude.TabIndex = 4;
            this.lblLongitude.Text = "Longitude";
            // 
            // mnuMainMenu
            // 
            this.mnuMainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnExitApplication,
            this.btnChooseByMap,
            this.btnChooseByGPS,
            this.mnuTools});
            this.mnuMainMenu.Location = new System.Drawing.Point(0, 0);
            this.mnuMainMenu.Name = "mnuMainMenu";
            this.mnuMainMenu.Size = new System.Drawing.Size(202, 31);
            this.mnuMainMenu.TabIndex = 7;
            this.mnuMainMenu.Text = "Main Menu";
            // 
            // btnExitApplication
            // 
            this.btnExitApplication.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnExitApplication.Image = ((System.Drawing.Image)(resources.GetObject("btnExitApplication.Image")));
            this.btnExitApplication.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnExitApplication.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnExitApplication.Name = "btnExitApplication";
            this.btnExitApplication.Size = new System.Drawing.Size(28, 28);
            this.btnExitApplication.Text = "Exit";
            this.btnExitApplication.ToolTipText = "Click here to exit.";
            this.btnExitApplication.Click += new System.EventHandler(this.btnExitApplication_Click);
            // 
            // btnChooseByMap
            // 
            this.btnChooseByMap.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnChooseByMap.Image = ((System.Drawing.Image)(resources.GetObject("btnChooseByMap.Image")));
            this.btnChooseByMap.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnChooseByMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnChooseByMap.Name = "btnChooseByMap";
            this.btnChooseByMap.Size = new System.Drawing.Size(28, 28);
            this.btnChooseByMap.Text = "Choose Location with a Map";
            this.btnChooseByMap.Click += new System.EventHandler(this.btnChooseByMap_Click);
            // 
            // btnChooseByGPS
            // 
            this.btnChooseByGPS.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnChooseByGPS.Image = ((System.Drawing.Image)(resources.GetObject("btnChooseByGPS.Image")));
            this.btnChooseByGPS.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnChooseByGPS.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnChooseByGPS.Name = "btnChooseByGPS";
            this.btnChooseByGPS.Size = new System.Drawing.Size(28, 28);
            this.btnChooseByGPS.Text = "Choose Location by GPS";
            this.btnChooseByGPS.Click += new System.EventHandler(this.btnChooseByGPS_Click);
            // 
            // mnuTools
            // 
            this.mnuTools.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mnuTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSetup,
            this.btnUpdateApplication});
            this.mnuTools.Image = ((System.Drawing.Image)(resources.GetObject("mnuTools.Image")));
            this.mnuTools.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.mnuTools.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.mnuTools.Name = "mnuTools";
            this.mnuTools.Size = new System.Drawing.Size(40, 28);
            this.mnuTools.Text = "Tools";
            // 
            // btnSetup
            // 
            this.btnSetup.Image = ((System.Drawing.Image)(resources.GetObject("btnSetup.Image")));
            this.btnSetup.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnSetup.Name = "btnSetup";
            this.btnSetup.Size = new System.Drawing.Size(183, 30);
            this.btnSetup.Text = "Setup";
            this.btnSetup.ToolTipText = "Click here to setup the Application Variables";
            this.btnSetup.Click += new System.EventHandler(this.btnSetup_Click);
            // 
            // btnUpdateApplication
            // 
            this.btnUpdateApplication.Image = ((System.Drawing.Image)(resources.GetObject("btnUpdateApplication.Image")));
            this.btnUpdateApplication.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnUpdateApplication.Name = "btnUpdateApplication";
            this.btnUpdateApplication.Size = new System.Drawing.Size(183, 30);
            this.btnUpdateApplication.Text = "Update Application";
            this.btnUpdateApplication.ToolTipText = "Click here to update this application";
            this.btnUpdateApplication.Click += new System.EventHandler(this.btnUpdateApplication_Click);
            // 
            // wfFindLocation
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(202, 132);
            this.Controls.Add(this.mnuMainMenu);
            this.Controls.Add(this.txtLongitude);
            this.Controls.Add(this.lblLongitude);
            this.Controls.Add(this.txtLatitude);
            this.Controls.Add(this.lblLatitude);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "wfFindLocation";
            this.Text = "Find Location";
            this.Load += new System.EventHandler(this.wfFindLocation_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.wfFindLocation_FormClosing);
            this.mnuMainMenu.ResumeLayout(false);
            this.mnuMainMenu.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion


        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DORRELIO.FindLocation.wfFindLocation"/> class.
        /// </summary>
        public wfFindLocation()
        {
        }

        /// <summary>
        /// Constructor to accept parameters passed to the application.
        /// </summary>
        /// <param name="useGPSOnly">Flag to use the GPS only.</param>
        /// <param name="useDisplay">Flag so use map display.</param>
        /// <param name="centerOnXY">Flag to center the map, if using a map, on a location.</param>
        /// <param name="useTGIS">Flag to use the TGIS system.</param>
        /// <param name="startingX">X-coordinate of map center, if the centerOnXY flag is on.</param>
        /// <param name="startingY">Y-coordinate of the map center, if the centerOnXY flag is on.</param>
        /// <param name="performAddressVerification">Flag to perform address verification using the map.</param>
        /// <param name="pathToAddressVerificationFile">Full file path, including filename, containing the addresses to verify.</param>
        /// <seealso cref="Program.Main()" />
        public wfFindLocation(bool useGPSOnly, bool useDisplay, bool centerOnXY, bool useTGIS, double startingX, double startingY, bool performAddressVerification, string pathToAddressVerificationFile)
        {
            // Controls must exist before anything touches them. StartApplication then loads the
            // settings and removes a stale result file before the run flags are stored.
            InitializeComponent();

            //place the variables in the right places
            StartApplication();

            this._useGPSOnly = useGPSOnly;
            this._useDisplay = useDisplay;

            this._centerOnXY = centerOnXY;
            this._useTGIS = useTGIS;

            this._startingLocation = null;
            // A zero in either coordinate counts as no starting point. For example, X 0 and Y 45.5
            // leave this null, so no centring happens.
            if( startingX != 0.0 && startingY != 0.0 )
            {
                // LocationFix takes latitude first, as in the TGIS pick, so Y is the latitude and
                // X the longitude.
                this._startingLocation = new LocationFix(startingY, startingX);
            }

            this._performAddressVerification = performAddressVerification;
            // The path is kept only when verification is requested; otherwise it stays empty and
            // is never read.
            this._pathToAddressVerificationFile = string.Empty;
            if( this._performAddressVerification )
            {
                this._pathToAddressVerificationFile = pathToAddressVerificationFile;
            }

            // One second for the external program to respond, and a tenth of a second before
            // saving and closing.
            this._promptDelayTime = 1000;
            this._threadSleepTime = 100;
            this.gpsStatusOK = false;
        }
        #endregion

        /// <summary>
        /// Chooses the run mode once the form loads. With display on and no verification, nothing
        /// happens here and the user drives the toolbar. Without display, one location is taken by
        /// map or GPS, written, and the form closes. With verification, the address file is
        /// processed and the form closes.
        /// </summary>
        private void wfFindLocation_Load(object sender, System.EventArgs e)
        {
            //if not performing address verification, process normally:
            if( !this._performAddressVerification )
            {
                if( !this._useDisplay )
                {
                    //not displaying the application
                    this.Hide();
                    if( !this._useGPSOnly )
                    {
                        //choose by Map
                        ChooseByMap();
                        // Runs even when the pick was cancelled. WriteXMLFile then deletes the
                        // result file, so a caller finds no file rather than an old one.
                        WriteXMLFile(this._locationFound, this._settings.XMLLocation);

                        System.Threading.Thread.Sleep(_threadSleepTime);
                        // Settings are saved here and again by FormClosing when Close runs.
                        EndApplication();

                        this.Close();
                    }
                    else
                    {
                        //use the GPS
                        GetCurrentGPSPoint();
                        WriteXMLFile(this._locationFound, this._settings.XMLLocation);

                        EndApplication();

                        this.Close();
                    }
                }

                // The display mode reaches this return with the form still visible, leaving the
                // user to work from the toolbar.
                return;
            }

            //performing address verification:
            this.Hide();

            //read the XML file given in the path:
            ReadAddressVerificationXMLFile(this._pathToAddressVerificationFile);

            System.Threading.Thread.Sleep(_threadSleepTime);
            EndApplication();

            this.Close();
        }

        private void wfFindLocation_FormClosing(object sender, FormClosingEventArgs e)
        {
            if( this._gps != null )
            {
                this._gps.Close();
            }
            // Runs on every close, so the map path that the TM5 viewer reported and any
            // configuration changes reach disk.
            EndApplication();
        }

        private void btnExitApplication_Click(object sender, EventArgs e)
        {
            // The result file is written only when the WriteXML setting is on. Environment.Exit
            // then ends the process directly, so settings are saved first.
            if( this._settings.WriteXML )
            {
                WriteXMLFile(this._locationFound, this._settings.XMLLocation);
                System.Threading.Thread.Sleep(_threadSleepTime);
            }
            EndApplication();
            Environment.Exit(0);
        }

        private void btnChooseByMap_Click(object sender, EventArgs e)
        {
            ChooseByMap();
        }

        private void btnChooseByGPS_Click(object sender, EventArgs e)
        {
            // An interface id that is null, empty or the all-zero Guid string counts as unset, and
            // the configuration dialog is shown before the id is parsed.
            if( this._settings.GPSInterface == null || this._settings.GPSInterface == Guid.Empty.ToString() || this._settings.GPSInterface == string.Empty )
            {
                this.ConfigureApplication();
            }

            // Acts as a toggle: the first click opens the unit, and the next click closes it and
            // clears the status colour.
            if( this._gps == null )
            {
                this._gps = Program.SetGPSInterface(new Guid(this._settings.GPSInterface));
                try
                {
                    // If Initialize throws, the unit's own configuration is offered, and the unit
                    // is still subscribed and opened afterwards.
                    this._gps.Initialize();
                }
                catch
                {
                    Program.ConfigureObject(this._gps);
                }
                if( this._gps != null )
                {
                    // Subscriptions are made before Open so that the first status and position
                    // events are not missed.
                    this._gps.PositionReceived += new PositionReceievedEventHandler(gps_PositionReceived);
                    this._gps.StatusChanged += new StatusChangedEventHandler(_gps_StatusChanged);
                    this._gps.Open();
                }
            }
            else
            {
                this._gps.Close();
                this._gps = null;
                // Clearing the colour removes the green or coral status tint that
                // _gps_StatusChanged set.
                btnChooseByGPS.BackColor = System.Drawing.Color.Empty;
            }
        }

        private void btnSetup_Click(object sender, EventArgs e)
        {
            ConfigureApplication();
        }

        private void btnUpdateApplication_Click(object sender, EventArgs e)
        {
            try
            {
                // Updates are applied only when CheckForUpdates reports some. Failures from either
                // call are shown through the shared exception display.
                if( Program.CheckForUpdates())
                {
                    Program.UpdateApplication();
                }
                else
                {
                    MessageBox.Show("No updates available at this time.", "Application Current");
                }
            }
            catch (Exception exception)
            {
                Program.DisplayExceptionMessage(exception, "Check For Updates");
            }
        }
        /// <summary>
        /// Status events may arrive off the UI thread, so the button colour is set through Invoke
        /// in that case. MODE_3D turns it green and sets gpsStatusOK; any other status turns it
        /// coral and clears the flag.
        /// </summary>
        void _gps_StatusChanged(StatusChangedEventArguments e)
        {
            if( this.InvokeRequired)
            {
                if( e.CurrentStatus == GPSStatus.MODE_3D)
                {
                    this.mnuMainMenu.Invoke(new MethodInvoker(() => {this.btnChooseByGPS.BackColor = Color.LightGreen;}));
                    this.gpsStatusOK = true;
                }
                else
                {
                    this.mnuMainMenu.Invoke(new MethodInvoker(() => { this.btnChooseByGPS.BackColor = Color.LightCoral; }));
                    this.gpsStatusOK = false;
                }
            }
            else
            {
                if( e.CurrentStatus == GPSStatus.MODE_3D )
                {
                    this.btnChooseByGPS.BackColor = Color.LightGreen;
                    this.gpsStatusOK = true;
                }
                else
                {
                    this.btnChooseByGPS.BackColor = Color.LightCoral;
                    this.gpsStatusOK = false;
                }
            }
                
        }

        /// <summary>
        /// Copies each fix into the coordinate boxes and _locationFound, marshalling to the UI
        /// thread when needed. Any exception is discarded, so a failed update leaves the earlier
        /// values in place.
        /// </summary>
        private void gps_PositionReceived(PositionReceivedEventArguments e)
        {
            if( this.InvokeRequired)
            {
                try
                {
                    this.txtLatitude.Invoke(new MethodInvoker(() => { this.txtLatitude.Text = e.Location.Latitude.ToString(); }));
                    this.txtLongitude.Invoke(new MethodInvoker(() => { this.txtLongitude.Text = e.Location.Longitude.ToString(); }));

                    // Set only after both boxes update, so a failed Invoke keeps the previous fix.
                    this._locationFound = e.Location;
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    this.txtLatitude.Text = e.Location.Latitude.ToString();
                    this.txtLongitude.Text = e.Location.Longitude.ToString();

                    this._locationFound = e.Location;
                }
                catch
                {
                }
            }

        }

        private void _gps_DataReceived(DataReceivedEventArguments e)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #region Set Paths
        /// <summary>
        /// Settles the path to the external TM program. An existing file is kept, and its full path
        /// is normalised and saved. A missing file, or a path string FileInfo rejects, prompts the
        /// user. A cancelled prompt shows a message and returns without saving, leaving the old
        /// setting.
        /// </summary>
        private void SetProgramFileLocation()
        {
            OpenFileDialog fDialog;
            string pathLocation = string.Empty;
            FileInfo fInfo;
            try
            {
                fInfo = new FileInfo(this._settings.TMProgramLocation);
            }
            catch
            {
                fInfo = null;
            }

            if( fInfo == null || !fInfo.Exists)
            {
                fDialog = new System.Windows.Forms.OpenFileDialog();
                fDialog.Title = "Locate the TM Executable file to use.";
                fDialog.Filter = "TM Executable file (.exe)|*.exe";
                if( fDialog.ShowDialog( this ) == DialogResult.OK )
                {
                    pathLocation = fDialog.FileName;
                }
                else
                {
                    MessageBox.Show("You must choose an executable file to use the TM Control", "Missing Executable File");
                    return;
                }
                // Reset clears the dialog's choices after the chosen name has been copied out.
                fDialog.Reset();
            }
            else
            {
                pathLocation = fInfo.FullName;
            }

            // Saved at once, so the choice survives even if the run ends abnormally later.
            this._settings.TMProgramLocation = pathLocation;
            ApplicationSettings.Save(this._settings);
        }

        /// <summary>
        /// Same flow as SetProgramFileLocation, but for the .tma map file used by both the TM5
        /// viewer and the TM program.
        /// </summary>
        private  void SetMapFileLocation()
        {
            OpenFileDialog fDialog;
            string pathLocation = string.Empty;
            FileInfo fInfo;
            try
            {
                fInfo = new FileInfo(this._settings.TM5MapFileLocation);
            }
            catch
            {
                fInfo = null;
            }

            if( fInfo == null || !fInfo.Exists)
            {
                fDialog = new System.Windows.Forms.OpenFileDialog();
                fDialog.Title = "Locate the TM Map file to use.";
                fDialog.Filter = "TM Map file (.tma)|*.tma";
                if( fDialog.ShowDialog( this ) == DialogResult.OK )
                {
                    pathLocation = fDialog.FileName;
                }
                else
                {
                    MessageBox.Show("You must choose a map file to use the TM5 Control", "Missing Map File");
                    return;
                }
                fDialog.Reset();
            }
            else
            {
                pathLocation = fInfo.FullName;
            }

            this._settings.TM5MapFileLocation = pathLocation;
            ApplicationSettings.Save(this._settings);
        }
        #endregion


        #region Start/End Application
        /// <summary>
        /// Loads the saved settings. If loading throws, defaults are created: XML output on,
        /// written to the executable's folder, with the map path "NotSet". That names no file, so
        /// the first map use prompts for one. Then any result file left from a previous run is
        /// deleted.
        /// </summary>
        private void StartApplication()
        {
            this._locationFound = null;

            //load saved values:
            try
            {
                this._settings = ApplicationSettings.Load();
            }
            catch
            {
                //it is not found - create it now:
                this._settings = new ApplicationSettings();
                this._settings.WriteXML = true;
                this._settings.XMLLocation = IO.GetExecutingDirectory();
                this._settings.TM5MapFileLocation = "NotSet";
                ApplicationSettings.Save(this._settings);
            }

            //clean-up the XML file if it exists:
            LocationInformation.Delete(this._settings.XMLLocation);
        }

        /// <summary>
        /// Persists the current settings; called before every close or exit.
        /// </summary>
        private void EndApplication()
        {
            ApplicationSettings.Save(this._settings);
        }
        #endregion 

        #region General methods
        /// <summary>
        /// Writes the latitude and longitude of _locationFound to the given location. When no fix
        /// exists it deletes the file instead, so the file on disk always reflects this run.
        /// </summary>
        private void WriteXMLFile(LocationFix location, string fileLocation)
        {
            if (this._locationFound != null)
            {
                LocationInformation info = new LocationInformation();
                info.Latitude = this._locationFound.Latitude;
                info.Longitude = this._locationFound.Longitude;
                
                LocationInformation.Save(info, fileLocation);
            }
            else
            {
                LocationInformation.Delete(fileLocation);
            }
        }

        /// <summary>
        /// Shows the configuration dialog modally and saves its ModifiedSettings whatever button
        /// closed it. It then reloads from disk, so _settings matches what was saved.
        /// </summary>
        private void ConfigureApplication()
        {
            wfConfigureApplication config = new wfConfigureApplication(this._settings);
            config.ShowDialog(this);

            ApplicationSettings.Save(config.ModifiedSettings);
            this._settings = ApplicationSettings.Load();
        }

        /// <summary>
        /// Headless counterpart of the GPS button. After opening the unit it blocks until a MODE_3D
        /// status arrives, so the caller writes whatever fix exists then. If the status event comes
        /// before any position event, _locationFound can still be null.
        /// </summary>
        private void GetCurrentGPSPoint()
        {
            if( this._settings.GPSInterface == null || this._settings.GPSInterface == Guid.Empty.ToString() || this._settings.GPSInterface == string.Empty)
            {
                this.ConfigureApplication();
            }

            if( this._gps == null)
            {
                this._gps = Program.SetGPSInterface(new Guid(this._settings.GPSInterface));
                try
                {
                    this._gps.Initialize();
                }
                catch
                {
                    Program.ConfigureObject(this._gps);
                }
                if( this._gps != null)
                {
                    this._gps.PositionReceived += new PositionReceievedEventHandler(gps_PositionReceived);
                    this._gps.StatusChanged += new StatusChangedEventHandler(_gps_StatusChanged);
                    this._gps.Open();

                    // DoEvents keeps the message loop running so the handlers' Invoke calls can
                    // complete while this loop waits.
                    while(this.gpsStatusOK == false )
                    {
                        Application.DoEvents();
                    }
                }
            }
            else
            {
                // When a unit is already open, this call closes it instead of reading a point,
                // matching the button's toggle.
                this._gps.Close();
                this._gps = null;
                btnChooseByGPS.BackColor = System.Drawing.Color.Empty;
            }
        }

        /// <summary>
        /// Picks a location on a map. The GPS is closed first so that position events cannot
        /// overwrite the picked location.
        /// </summary>
        private void ChooseByMap()
        {
            if( this._gps != null )
            {
                this._gps.Close();
                this._gps = null;
            }

            // Both paths are settled before launching; a cancelled prompt leaves the old setting,
            // which names no file, so nothing is launched without the map or, for TGIS, the program.
            SetProgramFileLocation();
            SetMapFileLocation();
            // The TM5 branch needs only the map file; the TGIS branch also needs the program.
            if( !File.Exists(this._settings.TM5MapFileLocation) || (this._useTGIS && !File.Exists(this._settings.TMProgramLocation)) )
            {
                return;
            }

            // The wait cursor is restored once the program starts or the viewer closes.
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;

            if( this._useTGIS)
            {
                //uses the Thinkgis method
                //start the TM program
                ProcessStartInfo startInfo = new ProcessStartInfo();
                // The TM program receives the map path as its only command-line argument.
                startInfo.FileName = this._settings.TMProgramLocation;
                startInfo.Arguments = this._settings.TM5MapFileLocation;

                Process proc = new Process();
                proc.StartInfo = startInfo;
                proc.Start();

                this.Cursor = System.Windows.Forms.Cursors.Default;

                // Gives the launched program time to start before the centring datagram is sent to
                // it.
                Thread.Sleep(_promptDelayTime);

                //Prepare the UDP Sender:
                UdpClient udpClient = new UdpClient(this._settings.TGISIP, this._settings.TGISPort);

                TM4Class.dllFunctions dllFuncs = new TM4Class.dllFunctions();
                // Without a starting location there is nothing to centre on.
                if (this._centerOnXY && this._startingLocation != null)
                {
                    // The command puts longitude before latitude, with a point for decimals, e.g.
                    // latitude 45.5 and longitude -122.6 send "FindXY -122.6,45.5,".
                    string findCommand = "FindXY " + this._startingLocation.Longitude.ToString(CultureInfo.InvariantCulture) + "," + this._startingLocation.Latitude.ToString(CultureInfo.InvariantCulture) + ",";
                    // The command goes out as ASCII in a single datagram to the configured TGIS
                    // address and port.
                    byte[] commandBytes = Encoding.ASCII.GetBytes(findCommand);
                    udpClient.Send(commandBytes, commandBytes.Length);
                }
                // A second pause lets the program act on the command before the pick prompt
                // starts.
                Thread.Sleep(_promptDelayTime);
                udpClient.Close();

                // Asks the user to pick a point. A FunctionStatus of 0 is treated as a completed
                // pick; any other value leaves _locationFound unchanged.
                dllFuncs.PickMapPoint(0, true, "Pick the point of the incident on the map.");
                if (dllFuncs.FunctionStatus == 0)
                {
                    double HeightX = 0;
                    double HeightY = 0;
                    // Converts the picked TM zone coordinates to longitude and latitude, which are
                    // then read from XLongitude and YLatitude. Both heights are passed as zero.
                    dllFuncs.ConvertCoordinates(TM4Class.dllFunctions.CoordinateConversionTypes.TMZoneToLongLat, dllFuncs.X, dllFuncs.Y, HeightX, HeightY);
                    // Latitude comes first. Unlike the TM5 branch, this branch does not fill the
                    // coordinate boxes.
                    this._locationFound = new LocationFix(dllFuncs.YLatitude, dllFuncs.XLongitude);
                }
            }
            else
            {
                //uses the TM5 Interface
                wfMapViewer mapviewer = new wfMapViewer(this._settings.TM5MapFileLocation);
                // Centring is applied before ShowDialog so the viewer opens on the starting point.
                if( this._centerOnXY && this._startingLocation != null )
                {
                    mapviewer.CenterOnXY(this._startingLocation);
                }
                // Modal: execution resumes only after the viewer closes.
                mapviewer.ShowDialog(this);

                this.Cursor = System.Windows.Forms.Cursors.Default;

                // A closed viewer without a pick leaves the previous location and the boxes
                // untouched.
                if( mapviewer.LocationFound != null )
                {
                    this.txtLatitude.Text = mapviewer.LocationFound.Latitude.ToString();
                    this.txtLongitude.Text = mapviewer.LocationFound.Longitude.ToString();
                    this._locationFound = mapviewer.LocationFound;
                }

                // The viewer may have opened a different map; the path it used replaces the
                // setting and is saved by EndApplication.
                this._settings.TM5MapFileLocation = mapviewer.MapLocationUsed;
            }
        }


        /// <summary>
        /// Reads the address list into a DataSet. DTDs are rejected and external references are not
        /// resolved. Only a DataSet named AddressesToVerify is processed; any other file is
        /// silently ignored. Any exception, including one from the verification itself, is shown in
        /// a message box.
        /// </summary>
        private void ReadAddressVerificationXMLFile(string fileLocation)
        {
            try
            {
                DataSet addressesToVerify = new DataSet();
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;
                using (XmlReader reader = XmlReader.Create(fileLocation, readerSettings))
                {
                    addressesToVerify.ReadXml(reader);
                }

                if (addressesToVerify != null && addressesToVerify.DataSetName == "AddressesToVerify")
                {
                    VerifyAddressList(addressesToVerify, fileLocation);
                }
            }
            catch (Exception ex)
            {
                Program.DisplayExceptionMessage(ex, "ReadAddressVerificationFile");
            }

        }

        /// <summary>
        /// Geocodes each row of the first table against the TM5 map and records the outcome in the
        /// row's Found, Approximated and AddressFound columns. The whole set is then written next
        /// to the input. The table needs the House, Suffix, Direction, Street and Community columns
        /// as well as those three result columns.
        /// </summary>
        private void VerifyAddressList(DataSet addressesToVerify, string fileLocation)
        {
            TMMap TMMain;
            AddressFinder MyFinder;
            int rowCt = 0;

            // Prompts for the map file if the saved path no longer exists; a cancelled prompt
            // keeps the old path, and the load below then reports the failure.
            this.SetMapFileLocation();

            AddressFindResult MyReason;
            MPoint Location = new MPoint();

            try
            {
                TMMain = new TMMap();
                // A map that fails to load stops the whole run before any row is touched, and no
                // results file is written.
                TMMain.Load(this._settings.TM5MapFileLocation);
            }
            catch( Exception ex )
            {
                Program.DisplayExceptionMessage(ex, "SettingMapForAddressVerification");
                return;
            }

            MyFinder = new AddressFinder(TMMain, null, false);
            // Only the first table is processed; any further tables are written back unchanged.
            rowCt = addressesToVerify.Tables[0].Rows.Count;
            
            for(int i = 0; i < rowCt; i++)
            {
                // Reset for each row so that flags from the previous address cannot mark this one
                // as approximated.
                MyReason = 0;

                try
                {
                    Location = new MPoint();
                    bool hasHouse = true;
                    // A blank House value selects the Find overloads that take no house number.
                    if( System.Convert.ToString(addressesToVerify.Tables[0].Rows[i]["House"]).ToUpper() == null || System.Convert.ToString(addressesToVerify.Tables[0].Rows[i]["House"]).ToUpper() == string.Empty)
                    {
                        hasHouse = false;
                    }

                    //2014-02-18:  With checking for empty House two occurences of Find needed
                    //  one for using house, one without to the Find function is same at this
                    //  level             
                    
                    if( System.Convert.ToString(addressesToVerify.Tables[0].Rows[i]["Community"]).ToUpper() == "XXX" )
                    {
                        //use the no community Find
                        if( hasHouse )
                        {
                            // A Community of XXX, in any letter case, means no community: the
                            // five-part Find gets an empty community, and the street-only Find is
                            // used when there is no house.
                            Location = MyFinder.Find(System.Convert.ToString(addressesToVerify.Tables[0].Rows[i]["House"]), System.Convert.ToString(addressesToVerify.Tables[0].Rows[i]["Suffix"]), System.Convert.ToString(addressesToVerify.Tables[0].Rows[i]["Direction"]), System.Convert.ToString(addressesToVerify.Tables[0].Rows[i]["Street"]), string.Empty);
                        }
                        else
                        {
                            Location = MyFinder.Find(System.Convert.ToString(addressesToVerify.Tables[0].Rows[i]["Street"]));
                        }
                    }
                    else
                    {
                        //use the complete Find
                        if( hasHouse )
                        {
                            // Full address with community: house, suffix, direction, street and
                            // community, in that order.
                            Location = MyFinder.Find(System.Convert.ToString(addressesToVerify.Tables[0].Rows[i]["House"]), System.Convert.ToString(addressesToVerify.Tables[0].Rows[i]["Suffix"]), System.Convert.ToString(addressesToVerify.Tables[0].Rows[i]["Direction"]), System.Convert.ToString(addressesToVerify.Tables[0].Rows[i]["Street"]), System.Convert.ToString(addressesToVerify.Tables[0].Rows[i]["Community"]));
                        }
                        else
                        {
                            // No house number, so only the street and community are passed.
                            Location = MyFinder.Find(System.Convert.ToString(addressesToVerify.Tables[0].Rows[i]["Street"]), System.Convert.ToString(addressesToVerify.Tables[0].Rows[i]["Community"]));
                        }
                    }

                    
                    // The finder's flags are read as bits of AddressFindResult and can combine;
                    // for example, 0x14 means the location was approximated and the community was
                    // assumed.
                    MyReason = (AddressFindResult)MyFinder.LastFindFlags;

                }
                catch(Exception)
                {
                    // A throwing Find leaves an empty point, and MyReason stays 0, so the row is
                    // recorded as not found.
                    Location = new MPoint();
                }

                // Result columns are reset first, so each row shows only this run's outcome.
                addressesToVerify.Tables[0].Rows[i]["Found"] = false;
                addressesToVerify.Tables[0].Rows[i]["Approximated"] = false;
                addressesToVerify.Tables[0].Rows[i]["AddressFound"] = string.Empty;

                // Approximated is set only when a point was actually found.
                if( (MyReason & AddressFindResult.LocationApproximated) == AddressFindResult.LocationApproximated && !Location.IsEmpty())
                {
                    addressesToVerify.Tables[0].Rows[i]["Approximated"] = true;
                }

                if( !Location.IsEmpty())
                {
                    addressesToVerify.Tables[0].Rows[i]["Found"] = true;
                    // LastFind holds the finder's text for the address it matched.
                    addressesToVerify.Tables[0].Rows[i]["AddressFound"] = MyFinder.LastFind;
                }
            }
            //write the results to another file:
            string ext = Path.GetExtension(fileLocation);
            string filename = Path.GetFileNameWithoutExtension(fileLocation);
            string folder = Path.GetDirectoryName(fileLocation);

            // The suffix goes before the extension; for example, data/list.xml produces
            // data/list_RESULTS.xml.
            string newFilename = Path.Combine(folder, filename + "_RESULTS" + ext);

            // The whole DataSet is written, so the results file keeps every input column alongside
            // the result columns.
            addressesToVerify.WriteXml(newFilename);
        }
        #endregion

    }
}
