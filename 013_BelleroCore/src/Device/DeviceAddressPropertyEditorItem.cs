/*
 * Lets the user build a variable's device address from a set of driver-specific sub-properties
 * shown in a popup, then writes the composed address back. Opening the popup finds the equipment
 * named by the variable's binding and its parent driver, gets a property object and definitions
 * from a factory, builds editors, prefills them by splitting any existing address, and validates
 * them. Each edited sub-value goes into the shared property object, is revalidated and runs
 * condition actions. OK collects the editor values in order, has the driver manager compose the
 * address, and either raises AddressChanged or patches the variable, while closing detaches and
 * drops the editors.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using Bellero.Core.Localization;
using Bellero.Core.PropertyInspector;
using Bellero.Core.TabManagement;
using Domain.Core.VariableManagement;
using Bellero.Shared.Extensions;
using Bellero.UI.Shared.Common;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using Domain.Core.ValidationSystem;
namespace Bellero.Core.Device
{
    /// <summary>
    /// The device address property editor item.
    /// </summary>
    public class DeviceAddressPropertyEditorItem : SingleValuePropertyEditorItem, IPropertyEditorItemOwner
    {
        /// <summary>
        /// Raised only when OK yields a non-empty address; when a handler is attached the variable
        /// is not patched here, and the event carries everything needed to apply the change.
        /// </summary>
        public event System.EventHandler<AddressChangedEventArgs> AddressChanged;

        /// <summary>
        /// The _collection view source.
        /// </summary>
        private readonly CollectionViewSource _collectionViewSource = new CollectionViewSource();

        /// <summary>
        /// The _variable.
        /// </summary>
        private Variable _variable;

        /// <summary>
        /// The _service client factory.
        /// </summary>
        private readonly IServiceClientFactory _serviceClientFactory;

        /// <summary>
        /// The _device address object.
        /// </summary>
        private PropertyObject _deviceAddressObj;

        /// <summary>
        /// The _condition checker.
        /// </summary>
        private readonly IDeviceAddressConditionChecker _conditionChecker;

        /// <summary>
        /// The _device address validator.
        /// </summary>
        private readonly IDeviceAddressValidator _deviceAddressValidator;

        /// <summary>
        /// The _device address.
        /// </summary>
        private string _deviceAddress;

        /// <summary>
        /// The _localization provider.
        /// </summary>
        private ILocalizationTextProvider _localizationProvider;

        /// <summary>
        /// The _variable type.
        /// </summary>
        private VariableTypes _variableType;

        /// <summary>
        /// The _properties view.
        /// </summary>
        private ICollectionView _propertiesView;

        /// <summary>
        /// The _properties.
        /// </summary>
        private PropertyEditorItemCollection _properties;

        /// <summary>
        /// The _property editor builder.
        /// </summary>
        private readonly IPropertyEditorBuilder _propertyEditorBuilder;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceAddressPropertyEditorItem"/> class.
        /// </summary>
        /// <param name="editorItemContext">
        /// The editor item context.
        /// </param>
        public DeviceAddressPropertyEditorItem(PropertyEditorItemContext editorItemContext)
            : base(editorItemContext)
        {
            // The popup's open state arrives as the command parameter: true builds the editors,
            // false tears them down, and any non-bool value is ignored.
            OpenPopupCommand = new DelegateCommand(parameter =>
            {
                PopupOpenCommand(parameter);
            });
            // OK is enabled only while editors exist and none has an error level of Error; its
            // can-execute state is re-queried after editors are built and after each validation
            // pass.
            OnOkButtonClickCommand = new DelegateCommand(a =>
            {
                CreateAddress();
            }, CanExecuteDeviceAddressOk);
            // The item works on a single Variable, so the first property object must be one or
            // construction fails.
            _variable = Context.PropertyObjects[0] as Variable;

            if (_variable == null)
            {
                throw new System.InvalidOperationException("Expecting Variable as Property object");
            }

            // A null or non-string context value becomes an empty address.
            _deviceAddress = Context.Value as string ?? string.Empty;
            // These services are resolved once here and reused by every popup session of this
            // item.
            _propertyEditorBuilder = UIServiceProvider.Instance.Resolve<IPropertyEditorBuilder>();
            _serviceClientFactory = UIServiceProvider.Instance.Resolve<IServiceClientFactory>();
            _deviceAddressValidator = UIServiceProvider.Instance.GetDomainService<IDeviceAddressValidator>();
            _conditionChecker = UIServiceProvider.Instance.GetDomainService<IDeviceAddressConditionChecker>();
        }

        /// <summary>
        /// Gets the on ok button click command.
        /// </summary>
        public DelegateCommand OnOkButtonClickCommand { get; set; }

        /// <summary>
        /// The refresh value.
        /// </summary>
        public override void RefreshValue()
        {
            // Re-reads the variable after the base refresh and republishes the address through the
            // DeviceAddress setter so change notification fires; SetValueCoreAsync also calls this
            // after each sub-value edit.
            base.RefreshValue();
            _variable = Context.PropertyObjects[0] as Variable;

            if (_variable == null)
            {
                throw new System.InvalidOperationException("Expecting Variable as Property object");
            }

            DeviceAddress = Context.Value as string ?? string.Empty;
        }

        /// <summary>
        ///  The create address.
        /// </summary>
        private async Task CreateAddress()
        {
            // Nothing to compose when no editors were built or the popup has been closed.
            if (_properties == null)
            {
                return;
            }

            // Values are collected in editor order, which is the order the driver manager receives
            // them; every editor in the flat collection is visited, hidden ones and nested
            // children included.
            var propertyValueList = new List<string>();
            foreach (var propertyEditor in _properties)
            {
                // Enum choices contribute their underlying value rather than the display object.
                if (propertyEditor.Value is EnumDisplayValue enumDisplayValue)
                {
                    propertyValueList.Add(PrimitiveValueConverter.ConvertToString(enumDisplayValue.Value));
                    continue;
                }

                if (propertyEditor.Context.PrimitiveType == PrimitiveType.Boolean)
                {
                    // Booleans are encoded as "1" or "0": only a value whose text equals "True"
                    // gives "1", so a null value gives "0".
                    var isBoolValue = propertyEditor.Value?.ToString() == bool.TrueString ? "1" : "0";
                    propertyValueList.Add(isBoolValue);
                    continue;
                }

                // Other editors with a null value are skipped, so later values move up one
                // position. Example: A=5, B=null, C=7 produce ["5","7"].
                if (propertyEditor.Value != null)
                {
                    propertyValueList.Add(PrimitiveValueConverter.ConvertToString(propertyEditor.Value));
                }
            }

            await SetDeviceAddress(propertyValueList).ConfigureAwait(true);
        }


        /// <summary>
        /// Looks up driver and equipment again from the binding, then composes the address from the
        /// ordered sub-values and the element type stored when the popup opened.
        /// </summary>
        private async Task SetDeviceAddress(IList<string> propertyValuesList)
        {
            var (driver, equipment) = await GetDriverAndEquipment().ConfigureAwait(true);
            // Without both a driver and equipment there is nothing to compose against, and the
            // current address stays unchanged.
            if (driver == null || equipment == null)
            {
                return;
            }

            var driverManagerInterface = _serviceClientFactory.GetInstance<IDriverManagerInterface>();
            var deviceAddress = driverManagerInterface.CreateAddress(
                equipment,
                propertyValuesList.ToArray(),
                _variableType,
                driver);

            // A null or empty result leaves both the displayed address and the variable untouched.
            if (!string.IsNullOrEmpty(deviceAddress))
            {
                DeviceAddress = deviceAddress;
                // A subscriber takes over: it receives driver, equipment, new address, element
                // type name and variable, and no patch is applied here.
                if (AddressChanged != null)
                {
                    AddressChanged(this, new AddressChangedEventArgs(driver, equipment, DeviceAddress, _variableType.ToString(), _variable));
                }
                else
                {
                    // With no subscriber, the variable's DeviceAddress property is patched
                    // directly through the current application context.
                    ApplyPatchParams applyPatchParams = ApplyPatchParamsBase.Create(_variable, "DeviceAddress", deviceAddress);
                    await AppContextProvider.CurrentContext.ApplyPatchAsync(applyPatchParams).ConfigureAwait(true);
                }
            }
        }

        /// <summary>
        /// The device address ok command on can execute method.
        /// </summary>
        /// <param name="arg">
        /// The arg.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private bool CanExecuteDeviceAddressOk(object arg)
        {
            // All returns true on an empty collection, so a driver that defines no address
            // properties still enables OK once editors are built.
            return _properties != null && _properties.All(property => property.ErrorLevel != ErrorLevel.Error);
        }

        /// <summary>
        /// Gets the List of Properties
        /// </summary>
        public ICollectionView Properties
        {
            get => _propertiesView;
            private set => SetProperty(ref _propertiesView, value);
        }

        /// <summary>
        /// The get driver and equipment metod.
        /// </summary>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        private async Task<(Driver, Equipment)> GetDriverAndEquipment()
        {
            // The driver service is obtained per call for the store of this editor's context.
            var driverService = _serviceClientFactory.GetInstance<IDriverService>(Context.StoreInfo);
            Driver driver = null;
            // The equipment name comes from the variable's source binding; with no BindingValue,
            // or an undefined one, both results are null.
            var addressDefinition = _variable.Source as BindingValue;
            if (addressDefinition == null || addressDefinition.IsUndefined)
            {
                return (null, null);
            }

            // Only the first binding source's ObjectFullName and the first equipment with that
            // name are used; the driver is then fetched by the equipment's ParentId.
            var equipment = await driverService.GetEquipmentByName(addressDefinition.BindingSources.First().ObjectFullName).FirstOrDefaultAsync().ConfigureAwait(true);
            if (equipment != null)
            {
                driver = await driverService.GetByIdAsync<Driver>(equipment.ParentId).ConfigureAwait(true);
            }

            return (driver, equipment);
        }

        private async Task PopupOpenCommand(object isOpenParameter)
        {
            if (!(isOpenParameter is bool isOpen))
            {
                return;
            }

            if (isOpen)
            {
                await ShowDeviceAddress().ConfigureAwait(true);
                return;
            }
            else
            {
                CloseDeviceAddress();
            }
        }

        private IVariableService VariableService => _serviceClientFactory.GetInstance<IVariableService>(Context.StoreInfo);
        /// <summary>
        /// Starts a popup session: resolves driver and equipment, determines the variable's first
        /// primitive element type, asks the factory for a property object and definitions in the
        /// current UI culture, then builds and validates editors.
        /// </summary>
        private async Task ShowDeviceAddress()
        {
            var (driver, equipment) = await GetDriverAndEquipment().ConfigureAwait(true);
            if (driver == null || equipment == null)
            {
                return;
            }

            var deviceAddressPropertyObjectFactory = _serviceClientFactory.GetInstance<IDeviceAddressPropertyObjectFactory>();
            var currentLanguage = WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture.Name;
            // Kept in a field because the address split in PrepareProperties and the composition
            // in SetDeviceAddress both need it later.
            _variableType = await DeviceAddressHelper.GetFirstPrimitiveElementTypeAsync(VariableService, _variable.DataType);

            var (deviceAddressObj, propertyDefinitions) = deviceAddressPropertyObjectFactory.CreatePropertyObject(
                driver.ModuleName,
                driver.Id,
                equipment.Id,
                equipment.UniqueId,
                _variableType.ToString(),
                currentLanguage);

            _deviceAddressObj = deviceAddressObj;
            // Each open gets a fresh UniqueId, which becomes the identity of the ObjectInfo passed
            // to the validator and condition actions.
            _deviceAddressObj.UniqueId = System.Guid.NewGuid();
            // DeviceAddressPropertyEditorProvider reads DeviceAddressDataType to pick choice
            // options, so it must be set before PrepareProperties builds the editors.
            _deviceAddressObj.SetValue("DeviceAddressDataType", _variableType.ToString());

            var driverManagerInterface = _serviceClientFactory.GetInstance<IDriverManagerInterface>();
            // LoadProperties passes this provider into the editor build options, so it must exist
            // before PrepareProperties runs.
            _localizationProvider = new DeviceAddressCustomLocalizationProvider(
                driver.Id,
                equipment.Id,
                driver.ModuleName,
                currentLanguage,
                driverManagerInterface);

            await PrepareProperties(driver, equipment, _deviceAddressObj, propertyDefinitions).ConfigureAwait(true);
            // Validation comes after PrepareProperties because it iterates the editor collection
            // that method assigns.
            await PrepareDeviceAddressValidationErrorsAsync();
        }


        /// <summary>
        /// Validates the whole property object and copies each editor's errors into its context,
        /// raising change notifications so the UI refreshes; it does nothing without editors, a
        /// property object or a store.
        /// </summary>
        private async Task PrepareDeviceAddressValidationErrorsAsync()
        {
            if (_properties != null && _deviceAddressObj != null && Context.StoreInfo != null)
            {
                var addressConfigurationErrors = await GetAddressConfigurationErrorsAsync(_deviceAddressObj, Context.StoreInfo).ConfigureAwait(true);
                foreach (PropertyEditorItem propertyEditor in _properties)
                {
                    // Validator errors are grouped by property full name, so each editor is
                    // matched to its errors by FullName.
                    var errors = addressConfigurationErrors[propertyEditor.FullName];
                    var errorLevel = PropertyItemValidationHelper.GetErrorLevelIndicator(errors);
                    propertyEditor.Context.ErrorLevel = errorLevel;
                    propertyEditor.Context.ErrorMessage = PropertyItemValidationHelper.BuildErrorMessage(errors);
                    propertyEditor.RaisePropertyChanged(nameof(propertyEditor.ErrorLevel));
                    propertyEditor.RaisePropertyChanged(nameof(propertyEditor.ErrorMessage));
                }

                // Error levels just changed, so OK's can-execute state is re-evaluated.
                OnOkButtonClickCommand.InvalidateCanExecute();
            }
        }

        /// <summary>
        ///  The close device address.
        /// </summary>
        private void CloseDeviceAddress()
        {
            // The editors stop referring to this item as their owner before the collection is
            // dropped.
            var properties = _properties;
            properties?.ForEach(
                propertyInfo =>
                {
                    propertyInfo.PropertyItemOwner = null;
                });
            // With _properties null, CreateAddress, validation and SetValueAsync do nothing and
            // OK's can-execute returns false.
            _properties = null;
            Properties = null;
            _collectionViewSource.Source = null;
        }

        /// <summary>
        /// Gets or sets the DeviceAddress
        /// </summary>
        public string DeviceAddress
        {
            get => _deviceAddress;
            set => SetProperty(ref _deviceAddress, value);
        }

        /// <summary>
        /// Gets or sets the OpenPopupCommand
        /// </summary>
        public DelegateCommand OpenPopupCommand { get; set; }

        /// <summary>
        /// The prepare properties.
        /// </summary>
        /// <param name="driver">
        /// The driver.
        /// </param>
        /// <param name="equipment">
        /// The equipment.
        /// </param>
        /// <param name="deviceAddressObject">
        /// The device address object.
        /// </param>
        /// <param name="propertyDefinitions">
        /// The property definitions.
        /// </param>
        private async Task PrepareProperties(Driver driver, Equipment equipment, PropertyObject deviceAddressObject, PropertyDefinitionCollection propertyDefinitions)
        {
            // Without a store no editors are built and _properties keeps its previous value.
            if (Context.StoreInfo == null)
            {
                return;
            }

            var properties = LoadProperties(deviceAddressObject, propertyDefinitions);
            // An existing stored address is split into sub-values to prefill the editors; the
            // split itself reads the DeviceAddress property.
            if (!string.IsNullOrEmpty(_variable.DeviceAddress))
            {
                var driverManagerInterface = _serviceClientFactory.GetInstance<IDriverManagerInterface>();
                var propertyValues = driverManagerInterface.SplitAddress(driver, equipment, DeviceAddress, _variableType);
                var index = 0;

                // Split values go positionally to visible editors only and are mirrored into the
                // property object; extra editors keep their defaults and extra values are ignored.
                // Example: ["1","20"] with three visible editors fills the first two.
                var visibleProperties = properties.Where(p => p.Context.IsVisible);
                foreach (var item in visibleProperties)
                {
                    if (index < propertyValues.Length)
                    {
                        item.Context.Value = propertyValues[index++];
                        deviceAddressObject.SetValue(item.FullName, item.Context.Value);
                    }
                }
            }

            _properties = properties;

            // For a variable with no stored address, condition actions may not set any value, so
            // editors keep their built defaults; with an address they may.
            var shouldSetDefaultValue = string.IsNullOrEmpty(_variable.DeviceAddress);

            await ConditionActionExecutor
                .ApplyActionsAsync(
                    PrepareDeviceAddressObjectInfo(deviceAddressObject),
                    properties,
                    Context.StoreInfo,
                    conditionChecker: _conditionChecker,
                    canExecuteSetValue: _ => !shouldSetDefaultValue)
                .ConfigureAwait(true);

            // Hidden editors are filtered out of the published view, and the filter is in place
            // before Properties is assigned.
            _collectionViewSource.Source = _properties;

            _collectionViewSource.View.Filter = (o) =>
            {
                return o.Cast<PropertyEditorItem>().Context.IsVisible;
            };
            Properties = _collectionViewSource.View;
            OnOkButtonClickCommand.InvalidateCanExecute();
        }

        private PropertyEditorItemCollection LoadProperties(PropertyObject propertyObject, PropertyDefinitionCollection propertyDefinitions)
        {
            // An empty collection is returned when there is no store.
            var storeInfo = Context.StoreInfo;
            if (storeInfo == null)
            {
                return new PropertyEditorItemCollection();
            }

            var editors = new PropertyEditorItemCollection();
            // The device address provider supplies the choice and formatted-number editors for
            // matching presentation types.
            var options = new PropertyItemBuildOptions(storeInfo, propertyDefinitions: propertyDefinitions)
            {
                CustomEditorProvider = PropertyEditorProvider.Default<DeviceAddressPropertyEditorProvider>(),
                LocalizationProvider = _localizationProvider,
            };

            // Editors are built for the property object and the hierarchy is flattened into one
            // collection; each editor gets this item as its owner.
            _propertyEditorBuilder.BuildEditors(propertyObject, options)
                                 .EnumerateHierarchy(propertyEditor => propertyEditor.GetChildren())
                                 .ForEach(propertyEditor =>
                                 {
                                     editors.Add(propertyEditor);
                                     propertyEditor.PropertyItemOwner = this;
                                 });

            return editors;
        }

        /// <summary>
        /// Sets the value of the property DeviceAddressPropertyEditorItem.PropertyItemValue.
        /// </summary>
        /// <param name="propertyItem"></param>
        /// <returns></returns>
        public Task SetValueAsync(PropertyEditorItem propertyItem, object value)
        {
            // Edits arriving while no session is open are accepted and ignored.
            if (propertyItem == null)
            {
                throw new System.ArgumentNullException(nameof(propertyItem));
            }

            if (_properties != null)
            {
                return SetValueCoreAsync(propertyItem, value);
            }

            return Task.CompletedTask;
        }

        private async Task SetValueCoreAsync(PropertyEditorItem propertyItem, object value)
        {
            if (Context.StoreInfo == null || _deviceAddressObj == null || _properties == null)
            {
                return;
            }

            // Only single-value editors are written: the value goes into the editor context and
            // the property object, the address is refreshed from the context and the whole object
            // is revalidated.
            if (propertyItem is SingleValuePropertyEditorItem) 
            {
                propertyItem.Context.Value = value;
                _deviceAddressObj.SetValue(propertyItem.FullName, value);
                RefreshValue();
                await PrepareDeviceAddressValidationErrorsAsync();
            }

            // Condition actions may then set a value on the edited editor, and on any other editor
            // only when it has no error and a non-null value.
            await ConditionActionExecutor.ApplyActionsAsync(
                    PrepareDeviceAddressObjectInfo(_deviceAddressObj),
                    _properties,
                    Context.StoreInfo,
                    conditionChecker: _conditionChecker,
                    canExecuteSetValue: prop => !(prop != propertyItem && (prop.ErrorLevel != ErrorLevel.None || prop.Value == null)))
                .ConfigureAwait(true);
        }

        /// <summary>
        /// Gets the Configuration errors for the propertyObject
        /// </summary>
        /// <param name="deviceAddressObject">The business object whose properies are being set</param>
        /// <returns>A dictionary containing the PropertyFullName as keys and collection of ErrorInfo containg more info about errors</returns>
        private async Task<MultiValueDictionary<string, ErrorInfo>> GetAddressConfigurationErrorsAsync(PropertyObject deviceAddressObject, StoreInfo storeInfo)
        {
            // Validates the object against the store and groups the errors by property full name;
            // errors without a full name are dropped, and a null result gives an empty dictionary.
            var objectInfo = PrepareDeviceAddressObjectInfo(deviceAddressObject);
            var allErrors = await _deviceAddressValidator.ValidateAsync(objectInfo, storeInfo).ConfigureAwait(false);
            var errorDictionary = new MultiValueDictionary<string, ErrorInfo>();

            allErrors?.ForEach(e =>
            {
                if (e.PropertyFullName != null)
                {
                    errorDictionary.Add(e.PropertyFullName, e);
                }
            });

            return errorDictionary;
        }

        /// <summary>
        /// Snapshots the type, subtype and UniqueId together with each leaf property's full name,
        /// current value and type; nested groups contribute only their leaves.
        /// </summary>
        private static ObjectInfo PrepareDeviceAddressObjectInfo(PropertyObject deviceAddressObject)
        {
            var objectInfo = new ObjectInfo(deviceAddressObject.Type, deviceAddressObject.SubType, deviceAddressObject.UniqueId);
            var propertyInfos = new PropertyInfoCollection();

            propertyInfos.AddRange(deviceAddressObject.EnumerateLeafProperties().Select(p => new PropertyInfo(p.FullName, p.GetValue(), p.Type)));
            objectInfo.Properties = propertyInfos;
            return objectInfo;
        }
    }
}
