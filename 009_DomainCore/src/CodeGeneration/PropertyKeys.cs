namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Properties the value change and target operation blocks carry, named as the blocks store
    /// them (see ScriptBlockConstants.TargetOperation and ValueChangeOperation).
    /// </summary>
    internal static class PropertyKeys
    {
        /// <summary>
        /// nameof makes each value equal to its member name, so renaming a member changes the key
        /// read from the block; the names must stay as the blocks store them.
        /// </summary>
        internal const string Operator = nameof(Operator);
        internal const string Target = nameof(Target);
        internal const string Value = nameof(Value);
        internal const string WhenOver = nameof(WhenOver);

        /// <summary>
        /// Properties of the target operation blocks; which of them a block has depends on its
        /// operation.
        /// </summary>
        internal const string Operation = nameof(Operation);
        internal const string Storage = nameof(Storage);
        internal const string BeepType = nameof(BeepType);
        internal const string AlwaysOnTop = nameof(AlwaysOnTop);
        internal const string CustomizeLocation = nameof(CustomizeLocation);
        internal const string LocationOnDesktop = nameof(LocationOnDesktop);
        internal const string X = nameof(X);
        internal const string Y = nameof(Y);
        internal const string Width = nameof(Width);
        internal const string Height = nameof(Height);
        internal const string Path = nameof(Path);
        internal const string Parameter = nameof(Parameter);
        internal const string PreventMultipleInstance = nameof(PreventMultipleInstance);
        internal const string WindowTitle = nameof(WindowTitle);
        internal const string FindWholeWindow = nameof(FindWholeWindow);
        internal const string SourceStorage = nameof(SourceStorage);
        internal const string SourceFullPath = nameof(SourceFullPath);
        internal const string DestinationStorage = nameof(DestinationStorage);
        internal const string DestinationFullPath = nameof(DestinationFullPath);
        internal const string WhenConflict = nameof(WhenConflict);
        internal const string PhysicalLedStatus = nameof(PhysicalLedStatus);
        internal const string PhysicalLedType = nameof(PhysicalLedType);
        internal const string Address = nameof(Address);
        internal const string Directory = nameof(Directory);
        internal const string UserName = nameof(UserName);
        internal const string Password = nameof(Password);
        internal const string Mode = nameof(Mode);
        internal const string PortNumber = nameof(PortNumber);
    }
}
