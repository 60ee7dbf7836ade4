/*
 * Wraps a screen-design model object as a drawable element whose property reads and writes are
 * resolved across several sources. GetValueOverride and SetValueOverride first try local values
 * and the model's boolean flags, then the model's properties (Left and Top are mapped to
 * Location.Left and Location.Top), then a lazily built script's view model, private properties,
 * and per-state or validation functions. Model change events are subscribed in InitializeOverride
 * and removed in CleanupOverride. They are moved onto the dispatcher thread, mapped back to
 * element names and forwarded to OnPropertyChanged, while the element's own size changes are
 * copied into the model. Script, ViewModel and PrivateProperties share three cached fields that
 * are built on first access and cleared by ResetTheme. Drawing sets a shadow effect rotated by the
 * summed ancestor angle and an opacity taken from Transparency.
 */
using BelleRo.ScreenDesigner.Core.Contracts;
using Bellero.ScriptServices.Interfaces;
using Domain.Core.Common;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace BRASANO.Core.GraphicObjects
{
    public abstract partial class GraphicVisualBase : ElementBase
    {
        /// <summary>
        /// Table returned by CreateScript(Type); null until InitializeScript first runs, and again
        /// after ResetTheme. When RequireScript is false it stays null.
        /// </summary>
        private dynamic _script;
        /// <summary>
        /// Wrapped BTViewModel table of the script, or a fresh empty table when the script has none
        /// or RequireScript is false.
        /// </summary>
        private object _viewModelScript;
        private object _privatePropertiesScript;
        /// <summary>
        /// Values stored by SetPrivateProperty; GetPrivateProperty checks them before the script's
        /// PrivatePropertyValues table. ResetTheme does not clear this dictionary, so they outlive
        /// a theme reset.
        /// </summary>
        private readonly Dictionary<string, object> _localPrivateProperties = new Dictionary<string, object>();
        /// <summary>
        /// Both lookups are built once per type and compare names case-insensitively, so
        /// "location.left" maps like "Location.Left".
        /// </summary>
        private static readonly Dictionary<string, string> MappingToBaseProperties = GetMappingToBaseProperty();
        private static readonly Dictionary<string, string> MappingToModelProperties = GetMappingToModelProperty();
        /// <summary>
        /// Model key whose integer value above 0 makes HasOperation true; a change to this key also
        /// raises a HasOperation notification.
        /// </summary>
        private const string OperationTypeProperty = "ClickTrigger.OperationType";

        /// <summary>
        /// Create script table that should be stored in <see cref="Script"/> property
        /// </summary>       
        protected abstract IScriptTable CreateScript(string typeName);

        /// <summary>
        /// Whether this element requires script table. When false, <see cref="GetValueOverride(string)"/> and 
        /// <see cref="SetValueOverride(object, string)"/> will use the ViewModel instead.
        /// </summary>
        protected virtual bool RequireScript
        {
            // When overridden to false, InitializeScript only creates an empty view model table,
            // leaving Script and PrivateProperties null.
            get { return true; }
        }

        public Domain.Core.ScreenDesign.GraphicObject Model { get; }
        public override System.Guid Id => Model.UniqueId;
        /// <summary>
        /// Always 0 inside a SingleElementHost; otherwise the shared current state, which
        /// GetValueOverride passes to the script's state function.
        /// </summary>
        public int State => Host is SingleElementHost ? 0 : Contracts.DependencyProvider.CurrentState;
        /// <summary>
        /// A missing key yields the default 0, so HasOperation is false.
        /// </summary>
        public bool HasOperation => Model.GetValueOrDefault(OperationTypeProperty, 0) > 0;
        public int DesiredWidth => Model.DesiredWidth;
        public int DesiredHeight => Model.DesiredHeight;
        /// <summary>
        /// Each of these three accessors calls InitializeScript first, so the first read builds the
        /// cached tables and later reads return them unchanged.
        /// </summary>
        public dynamic ViewModel
        {
            get
            {
                InitializeScript();
                return _viewModelScript;
            }
        }
        public dynamic PrivateProperties
        {
            get
            {
                InitializeScript();
                return _privatePropertiesScript;
            }
        }
        public IScriptTable Script
        {
            get
            {
                InitializeScript();
                return _script;
            }
        }
        public Domain.Core.PropertySystem.IPropertyCollection Properties => Model.Properties;
        /// <summary>
        /// A non-empty SubType wins over the enum Type; this name also selects the script via
        /// CreateScript(Type) and the last BelleRo script folder.
        /// </summary>
        public override string Type => !string.IsNullOrEmpty(Model.SubType) ? Model.SubType : Model.Type.ToString();

        /// <summary>
        /// Redraws only when the rendered size differs from the actual size, flagging the draw as
        /// coming from arrange.
        /// </summary>
        public virtual void arrangeOverride(int width, int height, GraphicVisualBase child = null)
        {
            if (!IsRenderedSizeSameAsActualSize())
            {
                Draw(new DrawingParams { IsCalledByArrange = true });
            }
        }

        public object FindBy(string lookup)
        {
            return Model.GetProperty(lookup);
        }

        public string ResourcePath(string lookup)
        {
            return PrimitiveValueConverter.ConvertToString(Model.GetValue(lookup));
        }

        #region Overriden members

        /// <summary>
        /// Seeds the model with the element's current actual size so the model holds a size before
        /// any change notification arrives.
        /// </summary>
        protected GraphicVisualBase(Domain.Core.ScreenDesign.GraphicObject model)
        {
            Model = model ?? throw new System.ArgumentNullException(nameof(model));
            model.ActualWidth = ActualWidth;
            model.ActualHeight = ActualHeight;
        }

        private void UnsubscribeModelChanges()
        {
            PropertyChangedEventManager.RemoveHandler(Model, OnModelPropertyChanged, string.Empty);
        }
        /// <summary>
        /// Removing first keeps at most one subscription when this runs repeatedly; the empty
        /// property name means every model property change is delivered.
        /// </summary>
        private void SubscribeModelChanges()
        {
            UnsubscribeModelChanges();
            PropertyChangedEventManager.AddHandler(Model, OnModelPropertyChanged, string.Empty);
        }
        /// <summary>
        /// Invoked when local property value changed 
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            // A change to either Width or ActualWidth pushes ActualWidth into the model, and
            // likewise for height, so the model's actual size follows the element.
            switch (propertyName)
            {
                case nameof(ActualWidth):
                case nameof(Width):
                    Model.ActualWidth = ActualWidth;
                    break;
                case nameof(ActualHeight):
                case nameof(Height):
                    Model.ActualHeight = ActualHeight;
                    break;
            }
            base.OnPropertyChanged(propertyName);
        }


        /// <summary>
        /// Invoked from event subscribed. Designers can override this method in order to stop the subscription
        /// or to translate some values. By default, invalidate arrange when needed and invalidate visual when 
        /// not.
        /// </summary>
        protected virtual void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e == null) throw new System.ArgumentNullException(nameof(e));
            // Model changes may come from another thread; InvokeAsync queues the handling on the
            // UI thread without waiting for it to finish.
            if (Dispatcher.CheckAccess())
            {
                InvalidatePropertyChange(e);
            }
            else
            {
                Dispatcher.InvokeAsync(() => InvalidatePropertyChange(e));
            }
        }

        private void InvalidatePropertyChange(PropertyChangedEventArgs e)
        {

            // Turns model names into element names, e.g. "Location.Top" becomes "Top"; names
            // without a mapping pass through unchanged.
            string propertyName = MapToBaseProperty(e.PropertyName);

            InvalidateDependencies(propertyName);
            CheckAndRaiseActualSizeChanging(e);

            OnPropertyChanged(propertyName);

            // OperationTypeProperty has no mapping, so the mapped name still matches it here.
            if(propertyName == OperationTypeProperty)
            {
                RaisePropertyChanged(nameof(HasOperation));
            }
        }

        private void CheckAndRaiseActualSizeChanging(PropertyChangedEventArgs e)
        {
            // Only value-change arguments carry OldValue; plain notifications skip the size check.
            var args = e as Domain.Core.PropertySystem.PropertyValueChangedEventArgs;
            if (args == null) return;

            // For a bound property the old numeric value is read from the binding's fallback
            // value.
            var bindingValue = args.OldValue as Domain.Core.PropertySystem.BindingValue;
            int? oldValue = PrimitiveValueConverter.TryConvertToNumber<int>(bindingValue != null ? bindingValue.FallbackValue : args.OldValue);
            switch (e.PropertyName)
            {
                // Example: Width changes from 100 while the model's Height reads 50, giving
                // OnActualSizeChanging(100, 50). If Height does not convert to a number, the
                // element's Height is used instead.
                case "Width":
                    int? currentHeight = PrimitiveValueConverter.TryConvertToNumber<int>(Model.GetValue("Height"));
                    int? height = currentHeight.HasValue ? currentHeight : Height;
                    OnActualSizeChanging(oldValue, height);
                    break;
                case "Height":
                    int? currentWidth = PrimitiveValueConverter.TryConvertToNumber<int>(Model.GetValue("Width"));
                    int? width = currentWidth.HasValue ? currentWidth : Width;
                    OnActualSizeChanging(width, oldValue);
                    break;
            }
        }

        private void InvalidateDependencies(string propertyName)
        {
            // Only "Columns" or an indexed name such as "Columns[2]" go on; all other properties
            // leave the private properties untouched.
            if (propertyName != "Columns" && !propertyName.StartsWith("Columns[", System.StringComparison.Ordinal)) return;

            // Reading PrivateProperties builds the script if needed; it is null when RequireScript
            // is false. The flag is stored in the local dictionary, which takes precedence over
            // the script's value.
            if (PrivateProperties != null)
            {
                SetPrivateProperty("InitTextLayoutsComplete", false);
            }
        }

        protected static string MapToBaseProperty(string propertyName)
        {
            if (!MappingToBaseProperties.TryGetValue(propertyName, out var newValue))
                return propertyName;
            return newValue;
        }

        protected static string MapToModelProperty(string objectType, string propertyName)
        {
            // BlockTrend alone maps TimeScale to HScale; every other type uses the shared map.
            if (objectType == "BlockTrend" && propertyName == "TimeScale")
                return "HScale";

            return MapToModelProperty(propertyName);
        }

        private static string MapToModelProperty(string propertyName)
        {
            if (!MappingToModelProperties.TryGetValue(propertyName, out var newValue))
                return propertyName;
            return newValue;
        }

        private static Dictionary<string, string> GetMappingToBaseProperty()
        {
            return new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
            {
                {
                    "Location.Left", nameof(Left)
                },
                {
                    "Location.Top", nameof(Top)
                }
            };
        }

        private static Dictionary<string, string> GetMappingToModelProperty()
        {
            return new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
            {
                { nameof(Left), "Location.Left" },
                { nameof(Top), "Location.Top" }
            };
        }

        /// <summary>
        /// Return value of property with name <paramref name="propertyName"/>.
        /// </summary>
        protected override object GetValueOverride(string propertyName)
        {
            // Element-local values come first, then model flags; a flag that is false is still
            // non-null and is returned.
            var localValue = GetLocalValue(propertyName) ?? TryGetGraphicObjectFlag(propertyName);
            if (localValue != null)
                return localValue;

            // The mapping uses Model.SubType, so the BlockTrend special case depends on the
            // subtype, not the enum type.
            propertyName = MapToModelProperty(Model.SubType, propertyName);
            if (!RequireScript)
            {
                // Without a script the model value wins, and the view model is only the fallback.
                return Model[propertyName] ?? ViewModel[propertyName];
            }

            // GetFunction calls the script's "State" member with this element and the name and
            // accepts only a function result; that function is then called with the current State.
            // A non-null table it returns is used directly and skips validation.
            var stateTable = GetStateFunction(propertyName)?.Invoke(null, State);
            if (stateTable != null)
            {
                return stateTable.ToData();
            }
            // Obtained by calling the script's "PropertyValidationFunction" member with the
            // property name; null when the member is missing or does not return a function.
            var validationFunction = GetValidationFunction(propertyName);
            //Model property can be null if it has errors during validation (or binding evaluation)
            //In that case use private property value
            object value = Model[propertyName]
                        ?? ViewModel[propertyName]
                        ?? GetPrivateProperty(propertyName);

            // A non-null result from the validation function replaces the raw value; otherwise the
            // raw value is returned as is.
            var result = validationFunction?.Invoke(null, value);
            return result != null ? result.ToData() : value;
        }


        /// <summary>
        /// Returns null for any name that is not one of these eight flags, letting GetValueOverride
        /// continue.
        /// </summary>
        private bool? TryGetGraphicObjectFlag(string propertyName)
        {
            switch(propertyName)
            {
                case nameof(Model.IsMovable): return Model.IsMovable;
                case nameof(Model.IsResizable): return Model.IsResizable;
                case nameof(Model.IsRotatable): return Model.IsRotatable;
                case nameof(Model.IsVisible): return Model.IsVisible;
                case nameof(Model.IsSystem): return Model.IsSystem;
                case nameof(Model.CanUserAddChildren): return Model.CanUserAddChildren;
                case nameof(Model.ArePropertiesEditable): return Model.ArePropertiesEditable;
                case nameof(Model.IsRemovable): return Model.IsRemovable;
            }
            return null;
        }
        
        /// <summary>
        /// Returns false for unknown names so SetValueOverride falls through to the normal property
        /// path.
        /// </summary>
        private bool TrySetGraphicObjectFlag(string propertyName, bool value)
        {
            switch (propertyName)
            {
                case nameof(Model.IsMovable):
                    Model.IsMovable = value;
                    break;
                case nameof(Model.IsResizable):
                    Model.IsResizable = value;
                    break;
                case nameof(Model.IsRotatable):
                    Model.IsRotatable = value;
                    break;
                case nameof(Model.IsVisible):
                    Model.IsVisible = value;
                    break;
                case nameof(Model.IsSystem):
                    Model.IsSystem = value;
                    break;
                case nameof(Model.CanUserAddChildren): 
                    Model.CanUserAddChildren = value;
                    break;
                case nameof(Model.ArePropertiesEditable): 
                    Model.ArePropertiesEditable = value;
                    break;
                case nameof(Model.IsRemovable): 
                    Model.IsRemovable = value;
                    break;
                default:
                    return false;
            }
            return true;
        }

        private void SetPrivateProperty(string propertyName, object value)
        {
            _localPrivateProperties[propertyName] = value;
        }

        private object GetPrivateProperty(string propertyName)
        {
            if (_localPrivateProperties.TryGetValue(propertyName, out var privateValue))
            {
                return privateValue;
            }
            return PrivateProperties[propertyName];
        }

        private object GetLocalValue(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(GraphicObjects):
                    return Children;
                case nameof(DesiredWidth):
                    return DesiredWidth;
                case nameof(DesiredHeight):
                    return DesiredHeight;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Set <paramref name="value"/> to property with name <paramref name="propertyName"/>.
        /// </summary>
        protected override void SetValueOverride(object value, string propertyName)
        {
            // Only bool values can target a flag; a bool for any other name continues below.
            if(value is bool flagValue)
            {
                if (TrySetGraphicObjectFlag(propertyName, flagValue))
                {
                    return;
                }
            }

            string modelPropertyName = MapToModelProperty(propertyName);
            Domain.Core.PropertySystem.IProperty property = Model.GetProperty(modelPropertyName);
            if (property != null)
            {
                // A bound property keeps its binding: only the fallback value changes.
                var bindingValue = property.GetValue() as Domain.Core.PropertySystem.BindingValue;
                if (bindingValue != null)
                {
                    bindingValue.FallbackValue = value;
                }
                else
                {
                    Model[modelPropertyName] = value;
                }
                return;
            }

            // With no model property, a script-backed element writes to the view model only if it
            // already holds a non-null value there; otherwise the value goes to the local private
            // dictionary.
            if (RequireScript)
            {
                //Lazy load viewmodel script
                if (ViewModel[propertyName] == null)//If it is null, sets the value in PrivateProperty 
                {
                    SetPrivateProperty(propertyName, value);
                    return;
                }

                ViewModel[propertyName] = value;
            }
            else
            {
                // Without a script, any name is written straight into the view model table.
                ViewModel[propertyName] = value;
            }
        }

        /// <summary>
        /// Reset element theme such as <see cref="ResourcePath(string)"/> or <see cref="GetValue{T}(string, T)"/>
        /// </summary>
        public virtual void ResetTheme()
        {
            // Clearing the three caches makes the next access to Script, ViewModel or
            // PrivateProperties call CreateScript again.
            _script = null;
            _viewModelScript = null;
            _privatePropertiesScript = null;

            SetArrangeFlagToFalse();
            Invalidate();
        }        

        protected override bool ShouldArrange(string propertyName)
        {
            return ArrangeHelper.ShouldArrange(propertyName);
        }
        protected override bool ShouldArrangeParent(string propertyName)
        {
            return ArrangeHelper.ShouldArrangeParent(propertyName);
        }


        protected override bool IsVisibleOverride()
        {
            // Visibility 2 hides the element; a missing key reads as 0 and defers to the base
            // result.
            return base.IsVisibleOverride() && Model.GetValueOrDefault("Visibility", 0) != 2;
        }

        protected override void DrawOverride(System.Windows.Media.DrawingContext dc, DrawingParams drawingParams)
        {
            DrawShadow();
            ApplyTransparency();
        }

        #region Shadow

        private Internals.QGraphicsDropShadowEffect _dropShadowEffect;
        private void DrawShadow()
        {
            VisualEffect = GetShadowEffect();
        }

        private System.Windows.Media.Effects.Effect GetShadowEffect()
        {
            // Any non-null Shadow value enables the effect; null removes it by returning no
            // effect.
            var shadow = this["Shadow"];
            if (shadow == null)
                return null;

            // The effect object is created once and reused for later draws.
            if (_dropShadowEffect == null)
            {
                _dropShadowEffect = new Internals.QGraphicsDropShadowEffect();
            }

            var angle = GetAngle();
            return _dropShadowEffect.GetImplementation(shadow, angle);
        }

        private int GetAngle()
        {
            int angle = 0;
            // Adds the Angle of every IElement from the enumeration of this element and its
            // ancestors, e.g. angles 30 and 15 give 45.
            this.EnumerateSelfAndAncestors(e => e is IElementHost).OfType<IElement>()
                .DoForAll(e => angle += e.Angle);
            return angle;
        }

        #endregion

        private void ApplyTransparency()
        {
            var transparency = this.GetValueOrNull<int>("Transparency");
            if (!transparency.HasValue)
            {
                Opacity = 1;
                return;
            }

            // Example: Transparency 30 gives opacity 0.7; a negative value is raised to 0, giving
            // opacity 1.
            if (transparency < 0) transparency = 0;

            Opacity = (100d - transparency.Value) / 100d;
        }

        #endregion

        /// <summary>
        /// Description displayed in block outline
        /// </summary>
        public override string GetElementDescription()
        {
            return Model.Name;
        }

        /// <summary>
        /// Used only for watermark. Valus is set from view after adding it to parent container
        /// </summary>
        [System.Obsolete("Used only for watermark. Value is set from view after adding it to parent container")]
        public void SetActualWidthAndHeight()
        {
            Model.ActualWidth = ActualWidth;
            Model.ActualHeight = ActualHeight;
        }

        protected override void InitializeOverride()
        {
            // Model change events are subscribed before base initialization runs.
            SubscribeModelChanges();
            base.InitializeOverride();
        }

        protected override void CleanupOverride()
        {
            UnsubscribeModelChanges();
        }
    }
}
