using Domain.Core.Common;

namespace Domain.Core.Scripting
{
#pragma warning disable CA1002
    /// <summary>
    /// Provides info about targets supported by script block.
    /// </summary>
    public class SupportedTargetInfo : FreezableBase
    {
        private string _targetOs;

        /// <summary>
        /// Gets or sets the target os info.
        /// </summary>
        public string TargetOs
        {
            get => _targetOs;
            set => SetProperty(ref _targetOs, value);
        }

        /// <summary>
        /// Gets the target types.
        /// </summary>
        public FreezableList<string> TargetTypes { get; } = new FreezableList<string>();

        /// <summary>
        /// Called when the object becomes read-only.
        /// </summary>
        protected override void FreezeOverride() => TargetTypes.Freeze();
    }
#pragma warning restore CA1002
}
