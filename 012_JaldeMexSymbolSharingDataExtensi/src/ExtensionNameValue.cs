using System;

namespace JaldeMex.SymbolSharing.DataExtension
{
    /// <summary>
    /// This class implements <see cref="IExtensionNameValue"/> interface to be used for application needs.
    /// </summary>
    public class ExtensionNameValue : IExtensionNameValue
    {
        String _Name;
        String _Value;

        /// <summary>
        /// Constructor
        /// </summary>
        public ExtensionNameValue()
        {
        }

        /// <summary>
        /// Constructor with preset value
        /// </summary>
        /// <param name="WithName">name of the value</param>
        /// <param name="WithValue">value to set</param>
        public ExtensionNameValue(String WithName, String WithValue)
        {
            _Name = WithName;
            _Value = WithValue;
        }

        #region IExtensionNameValue INTERFACE

        /// <summary>
        /// Gets or sets the name of the value.
        /// </summary>
        /// <value>The name identifying the value</value>
        /// <remarks>
        /// <para>
        /// NOTE : The form of a Name is using in object like Property or Event config attribute, so we recommend to fit with C# syntax recommendations on such object See msdn documentation for more information, otherwise this will rise a Exception of CodeDOM interface on code generation
        /// </para>
        /// <para>
        /// WARNING : If use on code generation, in case of using a FormatGenerateCode interface the name must be compliant with interface FormatSyntaxValidation gives by the format.
        /// </para>
        /// </remarks>
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                // Setting the same name again raises no events. The request handler may throw to
                // cancel the rename before _Name is assigned.
                if (_Name != value)
                {
                    if (OnExtensionNameRequestNameChange != null)
                    {
                        OnExtensionNameRequestNameChange(this, value);
                    }

                    _Name = value;

                    if (OnExtensionNameValueSettingChanged != null)
                    {
                        OnExtensionNameValueSettingChanged(this);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value associated to the <see cref="Name">name</see></value>
        public string Value
        {
            get
            {
                return _Value;
            }
            set
            {
                // OnExtensionNameValueValueChanged is raised before SettingChanged, so a
                // collection first reports a value change and then a list modification.
                if (_Value != value)
                {
                    _Value = value;

                    if (OnExtensionNameValueValueChanged != null)
                    {
                        OnExtensionNameValueValueChanged(this);
                    }

                    if (OnExtensionNameValueSettingChanged != null)
                    {
                        OnExtensionNameValueSettingChanged(this);
                    }
                }
            }
        }

        /// <summary>
        /// ToString implementation
        /// </summary>
        /// <returns>The name and value.</returns>
        public override string ToString()
        {
            // Quotes inside Name or Value are not escaped, so such text does not read back through
            // the string parser.
            return "{Name:\"" + _Name + "\",Value:\"" + _Value + "\"}";
        }

        #endregion

        #region EVENTS HANDLERS

        /// <summary>
        /// Raised wheneever a request name to proposed a name has been changed
        /// </summary>
        public event ExtensionNameNameChangeRequestedEventHandler OnExtensionNameRequestNameChange;

        /// <summary>
        /// Raised wheneever the object has been modified either name or value
        /// </summary>
        public event ExtensionNameValueEventHandler OnExtensionNameValueSettingChanged;

        /// <summary>
        /// Raised wheneever the Value has been changed
        /// </summary>
        public event ExtensionNameValueEventHandler OnExtensionNameValueValueChanged;

        #endregion
    }
}
