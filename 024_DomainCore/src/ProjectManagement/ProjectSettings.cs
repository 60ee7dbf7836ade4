/*
 * Project-level settings stored as a PropertyObject of type Project. Data-contract fields such as
 * brand, versions, dates, theme, colour set and free-form Parameters sit beside values held in the
 * property system, which raise change notifications. Setting Password also updates the stored
 * EnablePassword flag. The ProjectSettingParameters extensions read and write typed values in
 * Parameters by converting them to and from strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Security;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ProjectManagement
{
  [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
  public class ProjectSettings : PropertyObject
  {
    /// <summary>
    /// A null name becomes an empty string before it reaches the base, and the base is given
    /// "ProjectSettings" as the type name.
    /// </summary>
    protected internal ProjectSettings(String name) : base(ObjectType.Project, nameof(ProjectSettings), name ?? string.Empty)
    {
    }

    /// <summary>
    /// The property change notification of the settings, raised for every property value change.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged
    {
      // Forwards subscriptions to the explicitly implemented INotifyPropertyChanged event, which
      // makes that event public on the settings.
      add => ((INotifyPropertyChanged)this).PropertyChanged += value;
      remove => ((INotifyPropertyChanged)this).PropertyChanged -= value;
    }

    [DataMember]
    public String Brand { get; internal set; }

    [DataMember]
    public Version VersionCreated { get; internal set; }

    [DataMember]
    public DateTime CreatedDateTime { get; internal set; }

    [DataMember]
    public Version VersionModified { get; internal set; }

    [DataMember]
    public DateTime ModifiedDateTime { get; internal set; }

    [DataMember]
    public String AppVersion { get; internal set; }

    [DataMember]
    public String Theme { get; internal set; }

    [DataMember]
    public Int32 ColorSet { get; internal set; }

    private SecureString _password;

    /// <summary>
    /// The password itself is kept in a plain field, not in the property store. Only the derived
    /// EnablePassword goes through SetPropertyValue.
    /// </summary>
    public SecureString Password
    {
      get { return _password; }
      set
      {
        _password = value;
        // For example, null or a zero-length SecureString sets EnablePassword to false, and a
        // password of one or more characters sets it to true.
        EnablePassword = value != null && value.Length > 0;
      }
    }

    /// <summary>
    /// The private setter means this flag changes only through the Password setter.
    /// </summary>
    public Boolean EnablePassword
    {
      get { return GetPropertyValue<Boolean>(); }
      private set { SetPropertyValue(value); }
    }

    private Guid? _runtimeProjectId;

    [DataMember]
    public Guid RuntimeProjectId
    {
      // Falls back to UniqueId when no id was set or the id set was Guid.Empty. The result can
      // therefore be empty only if UniqueId itself is empty.
      get => _runtimeProjectId == null || _runtimeProjectId == Guid.Empty ? UniqueId : _runtimeProjectId.Value;
      internal set => _runtimeProjectId = value;
    }

    [DataMember]
    public IDictionary<string, string> Parameters { get; }  = new Dictionary<string, string>();

    public Boolean EnableComplexPassword
    {
      get { return GetPropertyValue<Boolean>(); }
      set { SetPropertyValue(value); }
    }

    public Boolean ShowMissingPasswordDialogOnSave
    {
      get { return GetPropertyValue<Boolean>(); }
      set { SetPropertyValue(value); }
    }

    public Boolean ShowMissingPasswordDialogOnDownload
    {
      get { return GetPropertyValue<Boolean>(); }
      set { SetPropertyValue(value); }
    }

    public String PasswordHint
    {
      get { return GetPropertyValue<String>(); }
      set { SetPropertyValue(value); }
    }

    /// <summary>
    /// The "Scripts" property group, holding the project scripts such as "Scripts.OnLoad" and
    /// "Scripts.ScriptMode".
    /// </summary>
    public IProperty Scripts => GetProperty(nameof(Scripts));

    /// <summary>
    /// Stored under the dotted path "Scripts.ScriptMode" inside the Scripts group, not under its
    /// own property name.
    /// </summary>
    public ScriptMode ScriptMode
    {
      get { return Properties.GetValueOrDefault<ScriptMode>("Scripts.ScriptMode"); }
      set { Properties.SetValue("Scripts.ScriptMode", value); }
    }
  }

  public static class ProjectSettingParameters
  {
    public const String ValidateTextScriptsOnLoad = "ValidateTextScriptsOnLoad";

    /// <summary>
    /// Returns defaultValue both when the key is missing and when TryConvert reports that the
    /// stored string cannot become T.
    /// </summary>
    public static T GetParameterValueOrDefault<T>(this ProjectSettings settings, String parameterName, T defaultValue = default)
    {
      if (settings == null)
      {
        throw new ArgumentNullException(nameof(settings));
      }

      if (parameterName == null)
      {
        throw new ArgumentNullException(nameof(parameterName));
      }

      if (settings.Parameters.TryGetValue(parameterName, out var stringValue))
      {
        return PrimitiveValueConverter.TryConvert(stringValue, out T value) ? value : defaultValue;
      }

      return defaultValue;
    }

    public static void SetParameterValue<T>(this ProjectSettings settings, String parameterName, T value)
    {
      if (settings == null)
      {
        throw new ArgumentNullException(nameof(settings));
      }

      if (parameterName == null)
      {
        throw new ArgumentNullException(nameof(parameterName));
      }

      // The value is stored as the string produced by ConvertToString, and it overwrites any
      // existing entry with the same name.
      settings.Parameters[parameterName] = PrimitiveValueConverter.ConvertToString(value);
    }
  }
}
