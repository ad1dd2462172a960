/*
 * Dialog that edits a set of application settings without touching the object it was given. The
 * constructor copies the incoming values into two new instances. The first fills the controls on
 * Load, and the second receives the edited values on Save and is exposed through ModifiedSettings.
 * Load lists the units returned by Program.GetGPSInterfaces and selects the one whose ID matches
 * the stored GUID text. Save copies the controls into the working copy and closes the form, while
 * Cancel closes it without writing anything. The caller reads ModifiedSettings after the form
 * closes.
 */
namespace DORRELIO.FindLocation
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Collections.ObjectModel;

    using DORRELIO.GPS.Core.Interfaces;
    using Enterprise.Core.CommonTools;

    public class wfConfigureApplication : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ComboBox cmbAvailableGPSInterfaces;
        private System.Windows.Forms.Label lblAvailableGPSInterfaces;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnConfigureInterface;
        private System.Windows.Forms.TextBox txtTMMapFileLocation;
        private System.Windows.Forms.Label lblTMMapLocation;
        private System.Windows.Forms.Button btnLocateMapFile;
        private System.Windows.Forms.Button btnLocateXMLFileFolder;
        private System.Windows.Forms.Label lblXMLFileLocation;
        private System.Windows.Forms.TextBox txtXMLFileLocation;
        private System.Windows.Forms.Button btnFindProgramFileLocation;
        private System.Windows.Forms.Label lblTM4ProgramLocation;
        private System.Windows.Forms.TextBox txtProgramFileLocation;
        private System.Windows.Forms.Label lblTGISIP;
        private System.Windows.Forms.TextBox txtTGISIP;
        private System.Windows.Forms.Label lblTGISPort;
        private System.Windows.Forms.TextBox txtTGISPort;

        /// <summary>
        /// These are the units shown in the combo box, filled on each Load.
        /// </summary>
        private Collection<IGPSUnit> _gpsInterfaces;
        /// <summary>
        /// This copy is read only in Load to fill the controls.
        /// </summary>
        private ApplicationSettings _originalSettings;
        /// <summary>
        /// This is the working copy that btnSave_Click writes to and ModifiedSettings returns.
        /// Until Save succeeds, it holds the values passed to the constructor.
        /// </summary>
        private ApplicationSettings _modifiedSettings;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(wfConfigureApplication));
            this.cmbAvailableGPSInterfaces = new System.Windows.Forms.ComboBox();
            this.lblAvailableGPSInterfaces = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnConfigureInterface = new System.Windows.Forms.Button();
            this.txtTMMapFileLocation = new System.Windows.Forms.TextBox();
            this.lblTMMapLocation = new System.Windows.Forms.Label();
            this.btnLocateMapFile = new System.Windows.Forms.Button();
            this.btnLocateXMLFileFolder = new System.Windows.Forms.Button();
            this.lblXMLFileLocation = new System.Windows.Forms.Label();
            this.txtXMLFileLocation = new System.Windows.Forms.TextBox();
            this.btnFindProgramFileLocation = new System.Windows.Forms.Button();
            this.lblTM4ProgramLocation = new System.Windows.Forms.Label();
            this.txtProgramFileLocation = new System.Windows.Forms.TextBox();
            this.lblTGISIP = new System.Windows.Forms.Label();
            this.txtTGISIP = new System.Windows.Forms.TextBox();
            this.lblTGISPort = new System.Windows.Forms.Label();
            this.txtTGISPort = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // cmbAvailableGPSInterfaces
            // 
            this.cmbAvailableGPSInterfaces.FormattingEnabled = true;
            this.cmbAvailableGPSInterfaces.Location = new System.Drawing.Point(15, 25);
            this.cmbAvailableGPSInterfaces.Name = "cmbAvailableGPSInterfaces";
            this.cmbAvailableGPSInterfaces.Size = new System.Drawing.Size(251, 21);
            this.cmbAvailableGPSInterfaces.TabIndex = 0;
            // 
            // lblAvailableGPSInterfaces
            // 
            this.lblAvailableGPSInterfaces.AutoSize = true;
            this.lblAvailableGPSInterfaces.Location = new System.Drawing.Point(12, 9);
            this.lblAvailableGPSInterfaces.Name = "lblAvailableGPSInterfaces";
            this.lblAvailableGPSInterfaces.Size = new System.Drawing.Size(125, 13);
            this.lblAvailableGPSInterfaces.TabIndex = 1;
            this.lblAvailableGPSInterfaces.Text = "Available GPS Interfaces";
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(272, 273);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(69, 25);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(197, 273);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(69, 25);
            this.btnSave.TabIndex = 3;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnConfigureInterface
            // 
            this.btnConfigureInterface.Location = new System.Drawing.Point(272, 22);
            this.btnConfigureInterface.Name = "btnConfigureInterface";
            this.btnConfigureInterface.Size = new System.Drawing.Size(69, 25);
            this.btnConfigureInterface.TabIndex = 4;
            this.btnConfigureInterface.Text = "Setup";
            this.btnConfigureInterface.UseVisualStyleBackColor = true;
            this.btnConfigureInterface.Click += new System.EventHandler(this.btnConfigureInterface_Click);
            // 
            // txtTMMapFileLocation
            // 
            this.txtTMMapFileLocation.Location = new System.Drawing.Point(15, 113);
            this.txtTMMapFileLocation.Name = "txtTMMapFileLocation";
            this.txtTMMapFileLocation.Size = new System.Drawing.Size(251, 20);
            this.txtTMMapFileLocation.TabIndex = 5;
            // 
            // lblTMMapLocation
            // 
            this.lblTMMapLocation.AutoSize = true;
            this.lblTMMapLocation.Location = new System.Drawing.Point(12, 97);
            this.lblTMMapLocation.Name = "lblTMMapLocation";
            this.lblTMMapLocation.Size = new System.Drawing.Size(110, 13);
            this.lblTMMapLocation.TabIndex = 6;
            this.lblTMMapLocation.Text = "TM Map File Location";
            // 
            // btnLocateMapFile
            // 
            this.btnLocateMapFile.Location = new System.Drawing.Point(272, 110);
            this.btnLocateMapFile.Name = "btnLocateMapFile";
            this.btnLocateMapFile.Size = new System.Drawing.Size(69, 25);
            this.btnLocateMapFile.TabIndex = 7;
            this.btnLocateMapFile.Text = "Find";
            this.btnLocateMapFile.UseVisualStyleBackColor = true;
            this.btnLocateMapFile.Click += new System.EventHandler(this.btnLocateMapFile_Click);
            // 
            // btnLocateXMLFileFolder
            // 
            this.btnLocateXMLFileFolder.Location = new System.Drawing.Point(272, 154);
            this.btnLocateXMLFileFolder.Name = "btnLocateXMLFileFolder";
            this.btnLocateXMLFileFolder.Size = new System.Drawing.Size(69, 25);
            this.btnLocateXMLFileFolder.TabIndex = 10;
            this.btnLocateXMLFileFolder.Text = "Find";
            this.btnLocateXMLFileFolder.UseVisualStyleBackColor = true;
            this.btnLocateXMLFileFolder.Click += new System.EventHandler(this.btnLocateXMLFileFolder_Click);
            // 
            // lblXMLFileLocation
            // 
            this.lblXMLFileLocation.AutoSize = true;
            this.lblXMLFileLocation.Location = new System.Drawing.Point(12, 141);
            this.lblXMLFileLocation.Name = "lblXMLFileLocation";
            this.lblXMLFileLocation.Size = new System.Drawing.Size(136, 13);
            this.lblXMLFileLocation.TabIndex = 9;
            this.lblXMLFileLocation.Text = "XML Location File Location";
            // 
            // txtXMLFileLocation
            // 
            this.txtXMLFileLocation.Location = new System.Drawing.Point(15, 157);
            this.txtXMLFileLocation.Name = "txtXMLFileLocation";
            this.txtXMLFileLocation.Size = new System.Drawing.Size(251, 20);
            this.txtXMLFileLocation.TabIndex = 8;
            // 
            // btnFindProgramFileLocation
            // 
            this.btnFindProgramFileLocation.Location = new System.Drawing.Point(272, 66);
            this.btnFindProgramFileLocation.Name = "btnFindProgramFileLocation";
            this.btnFindProgramFileLocation.Size = new System.Drawing.Size(69, 25);
            this.btnFindProgramFileLocation.TabIndex = 14;
            this.btnFindProgramFileLocation.Text = "Find";
            this.btnFindProgramFileLocation.UseVisualStyleBackColor = true;
            this.btnFindProgramFileLocation.Click += new System.EventHandler(this.btnFindProgramFileLocation_Click);
            // 
            // lblTM4ProgramLocation
            // 
            this.lblTM4ProgramLocation.AutoSize = true;
            this.lblTM4ProgramLocation.Location = new System.Drawing.Point(12, 53);
            this.lblTM4ProgramLocation.Name = "lblTM4ProgramLocation";
            this.lblTM4ProgramLocation.Size = new System.Drawing.Size(128, 13);
            this.lblTM4ProgramLocation.TabIndex = 13;
            this.lblTM4ProgramLocation.Text = "TM Program File Location";
            // 
            // txtProgramFileLocation
            // 
            this.txtProgramFileLocation.Location = new System.Drawing.Point(15, 69);
            this.txtProgramFileLocation.Name = "txtProgramFileLocation";
            this.txtProgramFileLocation.Size = new System.Drawing.Size(251, 20);
            this.txtProgramFileLocation.TabIndex = 12;
            // 
            // lblTGISIP
            // 
            this.lblTGISIP.AutoSize = true;
            this.lblTGISIP.Location = new System.Drawing.Point(12, 183);
            this.lblTGISIP.Name = "lblTGISIP";
            this.lblTGISIP.Size = new System.Drawing.Size(45, 13);
            this.lblTGISIP.TabIndex = 16;
            this.lblTGISIP.Text = "TGIS IP";
            // 
            // txtTGISIP
            // 
            this.txtTGISIP.Location = new System.Drawing.Point(15, 199);
            this.txtTGISIP.Name = "txtTGISIP";
            this.txtTGISIP.Size = new System.Drawing.Size(133, 20);
            this.txtTGISIP.TabIndex = 15;
            // 
            // lblTGISPort
            // 
            this.lblTGISPort.AutoSize = true;
            this.lblTGISPort.Location = new System.Drawing.Point(12, 224);
            this.lblTGISPort.Name = "lblTGISPort";
            this.lblTGISPort.Size = new System.Drawing.Size(54, 13);
            this.lblTGISPort.TabIndex = 18;
            this.lblTGISPort.Text = "TGIS Port";
            // 
            // txtTGISPort
            // 
            this.txtTGISPort.Location = new System.Drawing.Point(15, 240);
            this.txtTGISPort.Name = "txtTGISPort";
            this.txtTGISPort.Size = new System.Drawing.Size(133, 20);
            this.txtTGISPort.TabIndex = 17;
            // 
            // wfConfigureApplication
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(353, 310);
            this.Controls.Add(this.lblTGISPort);
            this.Controls.Add(this.txtTGISPort);
            this.Controls.Add(this.lblTGISIP);
            this.Controls.Add(this.txtTGISIP);
            this.Controls.Add(this.btnFindProgramFileLocation);
            this.Controls.Add(this.lblTM4ProgramLocation);
            this.Controls.Add(this.txtProgramFileLocation);
            this.Controls.Add(this.btnLocateXMLFileFolder);
            this.Controls.Add(this.lblXMLFileLocation);
            this.Controls.Add(this.txtXMLFileLocation);
            this.Controls.Add(this.btnLocateMapFile);
            this.Controls.Add(this.lblTMMapLocation);
            this.Controls.Add(this.txtTMMapFileLocation);
            this.Controls.Add(this.btnConfigureInterface);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblAvailableGPSInterfaces);
            this.Controls.Add(this.cmbAvailableGPSInterfaces);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "wfConfigureApplication";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Configure Application";
            this.Load += new System.EventHandler(this.wfConfigureApplication_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// InitializeComponent runs first so the controls exist before Load fills them. The same
        /// seven properties are copied into each instance, and the dialog writes only to its own
        /// instances, never to settingsToUse.
        /// </summary>
        public wfConfigureApplication(ApplicationSettings settingsToUse)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            _originalSettings = new ApplicationSettings();
            _originalSettings.GPSInterface = settingsToUse.GPSInterface;
            _originalSettings.TM5MapFileLocation = settingsToUse.TM5MapFileLocation;
            _originalSettings.WriteXML = settingsToUse.WriteXML;
            _originalSettings.XMLLocation = settingsToUse.XMLLocation;
            _originalSettings.TMProgramLocation = settingsToUse.TMProgramLocation;
            _originalSettings.TGISIP = settingsToUse.TGISIP;
            _originalSettings.TGISPort = settingsToUse.TGISPort;


            _modifiedSettings = new ApplicationSettings();
            _modifiedSettings.GPSInterface = settingsToUse.GPSInterface;
            _modifiedSettings.TM5MapFileLocation = settingsToUse.TM5MapFileLocation;
            // No control edits WriteXML, so it passes through to ModifiedSettings unchanged.
            _modifiedSettings.WriteXML = settingsToUse.WriteXML;
            _modifiedSettings.XMLLocation = settingsToUse.XMLLocation;
            _modifiedSettings.TMProgramLocation = settingsToUse.TMProgramLocation;
            _modifiedSettings.TGISIP = settingsToUse.TGISIP;
            _modifiedSettings.TGISPort = settingsToUse.TGISPort;
        }

        private void wfConfigureApplication_Load(object sender, System.EventArgs e)
        {
            _gpsInterfaces = Program.GetGPSInterfaces();

            cmbAvailableGPSInterfaces.Items.Clear();
            foreach (IGPSUnit currUnit in _gpsInterfaces)
            {
                // Each unit object itself is added, so the combo shows its ToString text and
                // SelectedItem can be cast back to IGPSUnit in Save and Setup.
                cmbAvailableGPSInterfaces.Items.Add(currUnit);
            } //for

            // The search runs only for a non-null, non-empty value that isn't the empty GUID. For
            // example, "00000000-0000-0000-0000-000000000000" equals Guid.Empty.ToString(), so no
            // unit is selected. Text that is not in GUID form makes new Guid throw
            // FormatException.
            if (_originalSettings.GPSInterface != null)
            {
                if (_originalSettings.GPSInterface != Guid.Empty.ToString())
                {
                    if (_originalSettings.GPSInterface != string.Empty)
                    {
                        foreach (IGPSUnit currUnit in _gpsInterfaces)
                        {
                            // The stored text is parsed again for each unit. The first unit whose
                            // ID matches is selected and the loop stops, and if none matches the
                            // combo stays unselected.
                            if (currUnit.ID == new Guid(_originalSettings.GPSInterface))
                            {
                                cmbAvailableGPSInterfaces.SelectedItem = currUnit;
                                break;
                            }//id
                        }//for
                    }//string.empty
                }//emptyguid
            }//gpsinterface

            txtTMMapFileLocation.Text = _originalSettings.TM5MapFileLocation;
            txtProgramFileLocation.Text = _originalSettings.TMProgramLocation;
            txtXMLFileLocation.Text = _originalSettings.XMLLocation;
            txtTGISIP.Text = _originalSettings.TGISIP;
            // The port is shown as text, and btnSave_Click parses it back with Convert.ToInt32.
            txtTGISPort.Text = _originalSettings.TGISPort.ToString();

            UpdateDisplay();

            // With StartPosition set to Manual, the dialog opens 50 pixels right of and below the
            // owner's top-left corner. Owner is dereferenced here, so the form must be shown with
            // an owner.
            this.Left = this.Owner.Left + 50;
            this.Top = this.Owner.Top + 50;
        }



        /// <summary>
        /// Closing here leaves the working copy untouched, so ModifiedSettings still returns the
        /// values passed to the constructor.
        /// </summary>
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void btnSave_Click(object sender, System.EventArgs e)
        {
            // The port is read first: non-numeric or empty text throws FormatException, and text
            // outside the Int32 range throws OverflowException, before any field of the working
            // copy is written, so ModifiedSettings keeps the input values.
            int tgisPort = Convert.ToInt32(txtTGISPort.Text);
            // With no unit selected, GPSInterface keeps its earlier value rather than being
            // cleared.
            if (cmbAvailableGPSInterfaces.SelectedItem != null)
            {
                _modifiedSettings.GPSInterface = ((IGPSUnit)cmbAvailableGPSInterfaces.SelectedItem).ID.ToString();
            }
            // The text boxes are copied as they stand, with no check on paths or the IP text.
            _modifiedSettings.TM5MapFileLocation = txtTMMapFileLocation.Text;
            _modifiedSettings.XMLLocation = txtXMLFileLocation.Text;
            _modifiedSettings.TMProgramLocation = txtProgramFileLocation.Text;
            _modifiedSettings.TGISIP = txtTGISIP.Text;
            _modifiedSettings.TGISPort = tgisPort;
            this.Close();
        }

        private void btnConfigureInterface_Click(object sender, System.EventArgs e)
        {
            if (cmbAvailableGPSInterfaces.SelectedItem != null)
            {
                // The selected unit is handed to Program.ConfigureObject, and with no selection
                // the click does nothing.
                Program.ConfigureObject((IGPSUnit)cmbAvailableGPSInterfaces.SelectedItem);
            }
        }

        private void btnFindProgramFileLocation_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlgFindFile = new OpenFileDialog();
            dlgFindFile.Title = "Locate the TGIS Program file";
            dlgFindFile.Filter = "TGIS Program File (*.exe)|*.exe";
            // The dialog starts from the current text, and the text box changes only when the user
            // confirms with OK.
            dlgFindFile.InitialDirectory = txtProgramFileLocation.Text;

            if (dlgFindFile.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
            {
                txtProgramFileLocation.Text = dlgFindFile.FileName;
            }
            dlgFindFile.Reset();
            dlgFindFile.Dispose();
        }

        private void btnLocateMapFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlgFindFile = new OpenFileDialog();
            dlgFindFile.Title = "Locate the TGIS Map file";
            dlgFindFile.Filter = "TGIS Map File (*.tma)|*.tma";
            dlgFindFile.InitialDirectory = txtTMMapFileLocation.Text;

            if (dlgFindFile.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
            {
                txtTMMapFileLocation.Text = dlgFindFile.FileName;
            }
            dlgFindFile.Reset();
            dlgFindFile.Dispose();
        }

        private void btnLocateXMLFileFolder_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dlgLocateFolder = new FolderBrowserDialog();
            dlgLocateFolder.Description = "Locate the folder to write the xml location file.";
            // The folder browser opens at the current text, and the text box is replaced only on
            // OK.
            dlgLocateFolder.SelectedPath = txtXMLFileLocation.Text;

            if (dlgLocateFolder.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
            {
                txtXMLFileLocation.Text = dlgLocateFolder.SelectedPath;
            }
            dlgLocateFolder.Reset();
            dlgLocateFolder.Dispose();
        }

        private void UpdateDisplay()
        {
        }

        public ApplicationSettings ModifiedSettings
        {
            get { return _modifiedSettings; }
        }

        private void chkUseGPS_CheckedChanged(object sender, EventArgs e)
        {
            UpdateDisplay();
        }

        private void chkUseTGIS_CheckedChanged(object sender, EventArgs e)
        {
            UpdateDisplay();
        }
    }
}
