// Stand-in for the configuration part of the maker's DORRELIO.Enterprise.Core library (not to be had).
using System;
using System.Collections.Generic;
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
        private readonly List<TextBox> _values = new List<TextBox>();
        private readonly Button _ok = new Button { Text = "OK", Name = "btnOK" };
        private readonly Button _cancel = new Button { Text = "Cancel", Name = "btnCancel" };
        private DataProviderParameterTypeCollection _parameters;

        public ConfigurationDialog()
        {
            Text = "Configure Interface";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            _ok.Click += delegate
            {
                for (int row = 0; row < _parameters.Count; row++)
                {
                    _parameters[row].Value = _values[row].Text;
                }
                ApplyChanges = true;
                Close();
            };
            _cancel.Click += delegate { Close(); };
            AcceptButton = _ok;
            CancelButton = _cancel;
            Controls.AddRange(new Control[] { _ok, _cancel });
        }

        /// <summary>True only after OK was clicked.</summary>
        public bool ApplyChanges { get; private set; }

        /// <summary>The parameters shown, a DataProviderParameterTypeCollection; edited in place by OK.</summary>
        public object AvailableParameters
        {
            get { return _parameters; }
            set
            {
                _parameters = (DataProviderParameterTypeCollection)value;
                foreach (DataProviderParameterType parameter in _parameters)
                {
                    int top = 10 + 30 * _values.Count;
                    Controls.Add(new Label { Text = parameter.Name, Location = new Point(10, top + 3), AutoSize = true });
                    _values.Add(new TextBox { Text = parameter.Value, Location = new Point(100, top), Width = 310 });
                    Controls.Add(_values[_values.Count - 1]);
                }
                _ok.Location = new Point(250, 15 + 30 * _values.Count);
                _cancel.Location = new Point(335, 15 + 30 * _values.Count);
                ClientSize = new Size(420, 50 + 30 * _values.Count);
            }
        }
    }
}
