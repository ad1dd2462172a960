// Stand-in for the configuration part of the maker's DORRELIO.Enterprise.Core library (not to be had).
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace DORRELIO.Enterprise.Core.Configuration
{
    /// <summary>An object whose connection parameters can be read and changed.</summary>
    public interface IConfigurable
    {
        /// <summary>The current parameters, as a DataProviderParameterTypeCollection.</summary>
        object GetCurrentConfiguration();

        /// <summary>Takes the parameters back, as a DataProviderParameterTypeCollection.</summary>
        void SetCurrentConfiguration(object configuration);
    }

    /// <summary>One named parameter and its value.</summary>
    public class DataProviderParameterType
    {
        public DataProviderParameterType(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; set; }
    }

    /// <summary>The parameters handed between a configurable object and the dialog.</summary>
    public class DataProviderParameterTypeCollection : Collection<DataProviderParameterType>
    {
        /// <summary>The parameter of that name, or null.</summary>
        public DataProviderParameterType this[string name]
        {
            get
            {
                foreach (DataProviderParameterType parameter in this)
                {
                    if (parameter.Name == name)
                    {
                        return parameter;
                    }
                }
                return null;
            }
        }
    }
}

namespace DORRELIO.Enterprise.Core.Configuration.Presentation.WindowsForms
{
    /// <summary>Lists the parameters as names with editable values; OK applies them, Cancel does not.</summary>
    public class ConfigurationDialog : Form
    {
        private readonly TableLayoutPanel _rows = new TableLayoutPanel();

        public ConfigurationDialog()
        {
            Text = "Configure Interface";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 110);
            _rows.Dock = DockStyle.Top;
            _rows.AutoSize = true;
            _rows.ColumnCount = 2;
            Button ok = new Button { Text = "OK", Name = "btnOK", Location = new Point(250, 75) };
            Button cancel = new Button { Text = "Cancel", Name = "btnCancel", Location = new Point(335, 75) };
            ok.Click += delegate
            {
                for (int row = 0; row < Parameters.Count; row++)
                {
                    Parameters[row].Value = _rows.GetControlFromPosition(1, row).Text;
                }
                ApplyChanges = true;
                Close();
            };
            cancel.Click += delegate { Close(); };
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { _rows, ok, cancel });
        }

        /// <summary>True only after OK was clicked.</summary>
        public bool ApplyChanges { get; private set; }

        /// <summary>The parameters shown, a DataProviderParameterTypeCollection; edited in place by OK.</summary>
        public object AvailableParameters
        {
            get { return Parameters; }
            set
            {
                Parameters = (DataProviderParameterTypeCollection)value;
                _rows.Controls.Clear();
                foreach (DataProviderParameterType parameter in Parameters)
                {
                    _rows.Controls.Add(new Label { Text = parameter.Name, AutoSize = true });
                    _rows.Controls.Add(new TextBox { Text = parameter.Value, Width = 300 });
                }
            }
        }

        private DataProviderParameterTypeCollection Parameters { get; set; }
    }
}
