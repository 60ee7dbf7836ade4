namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Runtime objects the navigation operations address.
    /// </summary>
    internal static class ObjectConstant
    {
        internal const string Container = ExpressionConstants.ContainerObject;
        internal const string Scripts = ExpressionConstants.ScriptsObject;
    }

    /// <summary>
    /// Events and properties of screen objects the navigation operations use.
    /// </summary>
    internal static class PropertyConstant
    {
        internal const string Click = nameof(UIEvent.Click);
        internal const string IsChecked = nameof(IsChecked);
        internal const string Visibility = nameof(Visibility);
    }

    /// <summary>
    /// Methods called on screen objects; the names are the runtime method names.
    /// </summary>
    internal enum ScreenMethod
    {
        setValue
    }

    /// <summary>
    /// Pointer events of a screen object; the names are the runtime event names.
    /// </summary>
    internal enum UIEvent
    {
        Click,
        Press,
        Release
    }

    /// <summary>
    /// Properties of the slide content display of a slide navigation screen.
    /// </summary>
    internal static class SlideShow
    {
        internal const string Loop = nameof(Loop);
    }

    /// <summary>
    /// Where a picture display reads its pictures at runtime. SameAsPC, the first entry, uses the
    /// folder the project carries; the other entries are the target's drives.
    /// </summary>
    internal enum DataDriveInRuntime
    {
        SameAsPC
    }

    /// <summary>
    /// Keys of the dictionary the expression generator returns for an indirect variable access.
    /// </summary>
    internal static class VariableLuaPropertyNames
    {
        internal const string ObjectType = CodeGeneratorHelper.ObjectType;
        internal const string ObjectName = CodeGeneratorHelper.ObjectName;
        internal const string TargetProperty = CodeGeneratorHelper.TargetProperty;
    }
}
