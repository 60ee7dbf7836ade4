/*
 * Lists the binding kinds and a freezable, serializable collection of them with two fixed default
 * sets. Ingredient is an alias of IngredientOrRecipeControl, so both names share one value and
 * compare equal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Domain.Core.Common;

namespace Domain.Core.BindingSystem;

/// <summary>
/// None through AlarmGroups are pinned to 0 to 14; every later member is numbered by position from
/// 15, so inserting or reordering members there changes their numeric values.
/// </summary>
public enum BindingType
{
    /// <summary>
    /// None is zero, so an unset BindingType field reads as None.
    /// </summary>
    None = 0,
    Alarm = 1,
    Variable = 2,
    GraphicObject = 3,
    Target = 4,
    Recipe = 5,
    Expression = 6,
    LanguageTableId = 7,
    LanguageTableText = 8,
    LocalVariable = 9,
    Equipment = 10,
    ScanRate = 11,
    Logging = 12,
    LanguageTableLocalId = 13,
    AlarmGroups = 14,
    /// <summary>
    /// First implicitly numbered member: one more than AlarmGroups, so 15.
    /// </summary>
    Action,
    ActionParameterValue,
    AlarmBinding,
    AlarmGroup,
    AlarmGroupBasedBinding,
    AlarmManagement,
    AlarmOrAlarmGroupOrSystemErrorGroupOrOperationLog,
    AlarmPropertyBinding,
    AlarmSet,
    AlarmSummary,
    ApiParameterOutputValue,
    ApiParameterValue,
    ArrayExpressionBinding,
    Binding,
    BindingExpression,
    Bit,
    BoolVariableBinding,
    Boolean,
    BubbleText,
    Channels,
    Color,
    Common,
    ComponentVariableBinding,
    Condition,
    Conditional,
    ConditionalVariable,
    Constant,
    ConstantValue,
    ControlAction,
    ConverterInput,
    ConverterObjectId,
    Convertor,
    Custom,
    DataLogging,
    DataPanel,
    DataTriggering,
    Datalog,
    Default,
    Device,
    DigitalAlarm,
    DriverTableText,
    Dynamic,
    EquipmentAndDriverName,
    Evaluate,
    Execute,
    ExtendedProcedure,
    ExternalData,
    Field,
    Formula,
    Get,
    GlobalValue,
    GroupName,
    IFrame,
    IngredientOrRecipeControl,
    InputParameter,
    Int,
    Internal,
    Language,
    LanguageKey,
    LanguageText,
    LanguageTextConstVariable,
    LevelAlarm,
    LinkValue,
    List,
    LogData,
    Member,
    NavigateToScreen,
    Navigation,
    NotSet,
    Number,
    Numeric,
    Object,
    ObjectProperty,
    ObjectReference,
    ObjectTagPoint,
    OneWay,
    OpcUa,
    Panel,
    Parameter,
    ParameterBinding,
    Path,
    PivotColumn,
    Property,
    PropertyValue,
    QualityCode,
    Real,
    Report,
    Screen,
    ScreenLink,
    ScreenObject,
    ScreenOrGraphicObject,
    Script,
    Set,
    SimpleBinding,
    Source,
    SourceArrayIndex,
    SourceProperty,
    SourceUnderMachine,
    String,
    StringVariableBinding,
    System,
    SystemStateParameterBinding,
    SystemVariable,
    TargetArrayIndex,
    Text,
    TextScript,
    ToComponent,
    Unknown,
    Value,
    VariableFullName,
    VariableObject,
    VariableType,
    ContainerDataSource,
    DirectLink,
    ExternalViewDataSource,
    StaticResource,
    StyleTrigger,
    Evaluated,
    PriorityBinding,
    MultiBinding,
    DynamicResource,
    Project,
    Kernel,
    Framework,
    Resource,
    Filesystem,
    Section,
    /// <summary>
    /// Last positional member; Ingredient below adds no new value.
    /// </summary>
    Regex,
    // A binding to a recipe ingredient: its text starts with BindingConstants.IngredientKey, a kind the expression
    // prefixes give as IngredientOrRecipeControl.
    Ingredient = IngredientOrRecipeControl
}

/// <summary>
/// Adds an IsOverriden flag to a freezable list of binding types; the flag's setter calls
/// CheckFrozen before assigning.
/// </summary>
[Serializable]
public class BindingTypeCollection : FreezableCollection<BindingType>
{
    /// <summary>
    /// Shared read-only wrappers over fixed arrays, so callers cannot add to or change the
    /// defaults.
    /// </summary>
    public static readonly IReadOnlyCollection<BindingType> DefaultBindingTypes = new ReadOnlyCollection<BindingType>(new[]
    {
        BindingType.Alarm,
        BindingType.Variable,
        BindingType.GraphicObject,
        BindingType.Target,
        BindingType.Equipment,
        BindingType.Recipe
    });

    /// <summary>
    /// Same set as DefaultBindingTypes with LocalVariable added after Variable.
    /// </summary>
    public static readonly IReadOnlyCollection<BindingType> DefaultWithLocalVariableBindingTypes = new ReadOnlyCollection<BindingType>(new[]
    {
        BindingType.Alarm,
        BindingType.Variable,
        BindingType.LocalVariable,
        BindingType.GraphicObject,
        BindingType.Target,
        BindingType.Equipment,
        BindingType.Recipe
    });

    private bool _isOverriden;

    public bool IsOverriden
    {
        get => _isOverriden;
        set
        {
            CheckFrozen();
            _isOverriden = value;
        }
    }

    public BindingTypeCollection()
    {
    }

    /// <summary>
    /// Starts with the given items.
    /// </summary>
    public BindingTypeCollection(IEnumerable<BindingType> items) : base(items)
    {
    }

    /// <summary>
    /// Deserialization constructor, passing the data on to the base collection.
    /// </summary>
    protected BindingTypeCollection(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
