namespace Domain.Core.BindingSystem
{
    /// <summary>
    /// Keys are compared as plain strings, so renaming a value here breaks lookups in data that was
    /// stored with the old key.
    /// </summary>
    public static class BindingKey
    {
        #region Binding Keys

        /// <summary>
        /// The <c>'FullName'</c> property.
        /// </summary>
        public const string FullName = "FullName";

        /// <summary>
        /// The <c>'Actions'</c> property.
        /// </summary>
        public const string Actions = "Actions";

        /// <summary>
        /// The <c>'Alarm'</c> property. It is binding key and alarm lister.
        /// </summary>
        public const string Alarm = "Alarm";

        /// <summary>
        /// The <c>'Alarm.Binding.dat'</c> file name;
        /// </summary>
        public const string AlarmBinding = "Alarm.Binding.dat";

        /// <summary>
        /// The <c>'AlarmBindObjectType'</c> property. The binding object type of Alarm binding.
        /// </summary>
        public const string AlarmBindObjectType = "AlarmBindObjectType";

        /// <summary>
        /// The <c>'AlarmGroup'</c> property.
        /// </summary>
        public const string AlarmGroup = "AlarmGroup";

        /// <summary>
        /// The <c>'AlarmGroupId'</c> property.
        /// </summary>
        public const string AlarmGroupId = "AlarmGroupId";

        /// <summary>
        /// The <c>'AlarmGroupName'</c> property.
        /// </summary>
        public const string AlarmGroupName = "AlarmGroupName";

        /// <summary>
        /// The <c>'AlarmGroupObjects'</c> property.
        /// </summary>
        public const string AlarmGroupObjects = "AlarmGroupObjects";

        /// <summary>
        /// The <c>'AlarmRecord'</c> property.
        /// </summary>
        public const string AlarmRecord = "AlarmRecord";

        /// <summary>
        /// The <c>'Alarms'</c> property.
        /// </summary>
        public const string Alarms = "Alarms";

        /// <summary>
        /// The <c>'AlarmType'</c> property.
        /// </summary>
        public const string AlarmType = "Level";

        /// <summary>
        /// The <c>'Alarm'</c> property. It is binding key and alarm lister.
        /// </summary>
        public const string AllAlarms = "Alarm";

        /// <summary>
        /// The <c>'BindingDefaultType'</c> property.
        /// </summary>
        public const string BindingDefaultType = "BindingDefaultType";

        /// <summary>
        /// The <c>'binding.dat'</c> file name suffix.
        /// </summary>
        public const string BindingExtension = ".binding.dat";

        /// <summary>
        /// The <c>'*.binding.dat'</c> search file name pattern.
        /// </summary>
        public const string BindingExtensionPattern = "*.binding.dat";

        /// <summary>
        /// The <c>'Bindings'</c> property.
        /// </summary>
        public const string Bindings = "Bindings";

        /// <summary>
        /// The <c>'BindingType'</c> property.
        /// </summary>
        public const string BindingType = "BindingType";

        /// <summary>
        /// The <c>'Children'</c> property. It is binding source element list of BindingDirectionalOperationNode.
        /// </summary>
        public const string Children = "Children";

        /// <summary>
        /// The <c>'Contents'</c> property.
        /// </summary>
        public const string Contents = "Contents";

        /// <summary>
        /// The <c>'Converter'</c> property.
        /// </summary>
        public const string Converter = "Converter";

        /// <summary>
        /// The <c>'ConverterName'</c> property.
        /// </summary>
        public const string ConverterName = "ConverterName";

        /// <summary>
        /// The <c>'None'</c> property.
        /// </summary>
        public const string ConverterNone = "None";

        /// <summary>
        /// The <c>'Destination'</c> property.
        /// </summary>
        public const string Destination = "Destination";

        /// <summary>
        /// The <c>'DriverId'</c> property.
        /// </summary>
        public const string DriverId = "DriverId";

        /// <summary>
        /// The <c>'DriverName'</c> property.
        /// </summary>
        public const string DriverName = "DriverName";

        /// <summary>
        /// The <c>'EnumValuesList'</c> property.
        /// </summary>
        public const string EnumValuesList = "EnumValuesList";

        /// <summary>
        /// The <c>'Expression'</c> property.
        /// </summary>
        public const string Expression = "Expression";

        /// <summary>
        /// The <c>'FallbackValue'</c> property.
        /// </summary>
        public const string FallbackValue = "FallbackValue";

        /// <summary>
        /// The <c>'FamilyId'</c> property.
        /// </summary>
        public const string FamilyId = "FamilyId";

        /// <summary>
        /// The <c>'FamilyName'</c> property.
        /// </summary>
        public const string FamilyName = "FamilyName";

        /// <summary>
        /// The <c>'GraphicObject'</c> property.
        /// </summary>
        public const string GraphicObject = "GraphicObject";

        /// <summary>
        /// The <c>'GroupId'</c> property.
        /// </summary>
        public const string GroupId = "GroupId";

        /// <summary>
        /// The <c>'GroupName'</c> property.
        /// </summary>
        public const string GroupName = "GroupName";

        /// <summary>
        /// The <c>'Id'</c> property.
        /// </summary>
        public const string Id = "Id";

        /// <summary>
        /// The <c>'IngredientName'</c> property.
        /// </summary>
        public const string IngredientName = "IngredientName";

        /// <summary>
        /// The <c>'IsArrayIndirect'</c> property. It is binding key and array flag.
        /// </summary>
        public const string IsArrayIndirect = "IsArrayIndirect";

        /// <summary>
        /// The <c>'IsBlockTrend'</c> property. It is binding key and block trend flag.
        /// </summary>
        public const string IsBlockTrend = "IsBlockTrend";

        /// <summary>
        /// The <c>'IsExpression'</c> property. It is binding key and expression flag.
        /// </summary>
        public const string IsExpression = "IsExpression";

        /// <summary>
        /// The <c>'IsLanguageTable'</c> property. It is binding key and language table flag.
        /// </summary>
        public const string IsLanguageTable = "IsLanguageTable";

        /// <summary>
        /// The <c>'IsReferenceVariable'</c> property.
        /// </summary>
        public const string IsReferenceVariable = "IsReferenceVariable";

        /// <summary>
        /// The <c>'IsUndefined'</c> property.
        /// </summary>
        public const string IsUndefined = "IsUndefined";

        /// <summary>
        /// The <c>'LeftValue'</c> property.
        /// </summary>
        public const string LeftValue = "LeftValue";

        /// <summary>
        /// The <c>'ListOperations'</c> property.
        /// </summary>
        public const string ListOperations = "ListOperations";

        /// <summary>
        /// The <c>'Mode'</c> property. It is binding key and driver model.
        /// </summary>
        public const string Mode = "Mode";

        /// <summary>
        /// The <c>'Name'</c> property.
        /// </summary>
        public const string Name = "Name";

        /// <summary>
        /// The <c>'ObjectType'</c> property.
        /// </summary>
        public const string ObjectType = "ObjectType";

        /// <summary>
        /// The <c>'OperationLog'</c> property. It is binding key and operation log.
        /// </summary>
        public const string OperationLog = "OperationLog";

        /// <summary>
        /// The <c>'PanelId'</c> property.
        /// </summary>
        public const string PanelId = "PanelId";

        /// <summary>
        /// The <c>'PanelName'</c> property.
        /// </summary>
        public const string PanelName = "PanelName";

        /// <summary>
        /// The <c>'Properties'</c> property.
        /// </summary>
        public const string Properties = "Properties";

        /// <summary>
        /// The <c>'Property'</c> property.
        /// </summary>
        public const string Property = "Property";

        /// <summary>
        /// The <c>'RecipeBindingIdentifier'</c> property. The Recipe Binding converter type.
        /// </summary>
        public const string RecipeBindingIdentifier = "RecipeBindingIdentifier";

        /// <summary>
        /// The <c>ControlId</c> property
        /// </summary>
        public const string RecipeControlId = "ControlId";

        /// <summary>
        /// The <c>'RightValue'</c> property.
        /// </summary>
        public const string RightValue = "RightValue";

        /// <summary>
        /// The <c>'ScreenDesignItemType'</c> property.
        /// </summary>
        public const string ScreenDesignItemType = "ScreenDesignItemType";

        /// <summary>
        /// The <c>'ScreenId'</c> property.
        /// </summary>
        public const string ScreenId = "ScreenId";

        /// <summary>
        /// The <c>'ScreenType'</c> property.
        /// </summary>
        public const string ScreenType = "ScreenType";

        /// <summary>
        /// The <c>'Script'</c> property.
        /// </summary>
        public const string Script = "Script";

        /// <summary>
        /// The <c>'Source'</c> property.
        /// </summary>
        public const string Source = "Source";

        /// <summary>
        /// The <c>'TargetName'</c> property.
        /// </summary>
        public const string TargetName = "TargetName";

        /// <summary>
        /// The <c>'TargetProperty'</c> property.
        /// </summary>
        public const string TargetProperty = "TargetProperty";

        /// <summary>
        /// The <c>'Trigger'</c> property.
        /// </summary>
        public const string Trigger = "Trigger";

        /// <summary>
        /// The <c>'Type'</c> property.
        /// </summary>
        public const string Type = "Type";

        /// <summary>
        /// The <c>'Binding'</c> property.
        /// </summary>
        public const string TypeValue = "Binding";

        /// <summary>
        /// The <c>'[undefined]'</c> property. Used to map '?[undefined]Color1.Blink' as '?'.
        /// </summary>
        public const string UndefinedValue = "[undefined]";

        /// <summary>
        /// The <c>'ValidationID'</c> property.
        /// </summary>
        public const string ValidationID = "ValidationID";

        /// <summary>
        /// The <c>'Value'</c> property. It is value of binding.
        /// </summary>
        public const string Value = "Value";

        /// <summary>
        /// The <c>'Variable'</c> property.
        /// </summary>
        public const string Variable = "Variable";

        /// <summary>
        /// The <c>'Variable.binding.dat'</c> file name;
        /// </summary>
        public const string VariableBinding = "Variable.binding.dat";

        /// <summary>
        /// The <c>'VariableName'</c> property. It is binding key and variable name lister.
        /// </summary>
        public const string VariableName = "VariableName";

        /// <summary>
        /// The <c>'Parent'</c> property
        /// </summary>
        public const string VariableParent = "Parent";

        /// <summary>
        /// The <c>'Variables'</c> property.
        /// </summary>
        public const string Variables = "Variables";

        /// <summary>
        /// The <c>'IecAddress'</c> property.
        /// </summary>
        public const string Address = "IecAddress";

        /// <summary>
        /// The <c>'@AllAlarm.'</c> prefix for AlarmVariable.
        /// </summary>
        public const string AlarmKey = "@AllAlarm.";
        /// <summary>
        /// The RecipeControl key for RecipeControl
        /// </summary>
        public const string RecipeControl = "RecipeControl";

        /// <summary>
        /// The RecipeControl key name for RecipeControl name
        /// </summary>
        public const string RecipeControlName = "RecipeControl1";

        /// <summary>
        /// The RecipeFamily key name for RecipeFamily
        /// </summary>
        public const string RecipeFamily = "RecipeFamily";

        /// <summary>
        /// The RecipeGroup key name for RecipeGroup
        /// </summary>
        public const string RecipeGroup = "RecipeGroup";

        /// <summary>
        /// The RecipeIngredient key name for RecipeIngredient
        /// </summary>
        public const string RecipeIngredient = "RecipeIngredient";

        /// <summary>
        /// The RecipeVariable key for RecipeVariable.
        /// </summary>
        public const string RecipeKey = "@recipe.";

        /// <summary>
        /// The <c>'@screen.'</c> prefix for ScreenVariable. Ex: Text.Value
        /// </summary>
        public const string ScreenKey = "@screen.";

        /// <summary>
        /// The <c>'@content.'</c> prefix for ContentVariable. Ex: Screen1.Text.Value  
        /// </summary>
        public const string ContentKey = "@content.";

        /// <summary>
        /// The <c>'@target.'</c> prefix.
        /// </summary>
        public const string TargetKey = "@target.";

        /// <summary>
        /// The <c>'@var.'</c> prefix for Variable in script. Ex: ?var.Var1=20 
        /// </summary>
        public const string VariableKey = "@var.";

        #endregion // Binding Keys
    }
}
