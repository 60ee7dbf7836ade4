using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Domain.Core.Scripting
{
    /// <summary>
    /// Represents a screen object associated with a <see cref="ScriptDocument"/>.
    /// </summary>
    public class ScriptBlock : PropertyObject
    {
        private double _left;

        private double _top;

        private string _comment;

        /// <summary>
        /// A new block shows its comment, which matches DefaultValue(true).
        /// </summary>
        private bool _showComment = true;

        private int _zIndex;

        private IScriptSection _section;

        /// <summary>
        /// The property name joins the block type and type name; a null type name throws before the
        /// base constructor runs.
        /// </summary>
        protected internal ScriptBlock(ScriptBlockType scriptObjectType, string type)
            : base(
                ObjectType.Block,
                PropertyExtensions.JoinPropertyNames(
                    scriptObjectType.ToString(),
                    type ?? throw new ArgumentNullException(nameof(type))),
                "")
        {
            ScriptObjectType = scriptObjectType;
            ScriptTypeName = type;
        }

        /// <summary>
        /// Gets the left boundary of the screen object.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [DefaultValue(0.0)]
        public double Left
        {
            get => _left;
            set => SetProperty(ref _left, value, nameof(Left));
        }

        /// <summary>
        /// Gets the top boundary of the screen object.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [DefaultValue(0.0)]
        public double Top
        {
            get => _top;
            set => SetProperty(ref _top, value, nameof(Top));
        }

        /// <summary>
        /// Gets the z-index to apply to the block.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [DefaultValue(0)]
        public int ZIndex
        {
            get => _zIndex;
            set => SetProperty(ref _zIndex, value, nameof(ZIndex));
        }

        /// <summary>
        /// Gets the comment of the block.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [DefaultValue(null)]
        public string Comment
        {
            get => _comment;
            set => SetProperty(ref _comment, value, nameof(Comment));
        }

        /// <summary>
        /// Gets a comment flag. True to show the comment.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [DefaultValue(true)]
        public bool ShowComment
        {
            get => _showComment;
            set => SetProperty(ref _showComment, value, nameof(ShowComment));
        }

        /// <summary>
        /// Gets a value that represents type of the block.
        /// </summary>
        public ScriptBlockType ScriptObjectType { get; }

        /// <summary>
        /// Gets a value that represents type of the script block.
        /// </summary>
        public string ScriptTypeName { get; }

        /// <summary>
        /// A block cannot hold two connections on the same point and part; adding a duplicate
        /// throws.
        /// </summary>
        public IConnectionsCollection Connections { get; } = new ConnectionsCollection();

        public bool IsConnectedToTriggerWithOperation { get; internal set; }

        public bool IsRootBlock { get; internal set; }

        /// <summary>
        /// The section is null until SetParentSection is called; IsAddedToSection checks it.
        /// </summary>
        internal IScriptSection GetParentSection() => _section;

        internal void SetParentSection(IScriptSection section) => _section = section;

        public string GetDisplayName() => PropertyExtensions.JoinPropertyNames(ScriptObjectType.ToString(), ScriptTypeName);

        /// <summary>
        /// The full name is the joined block type and type name, the same as GetDisplayName.
        /// </summary>
        public override string FullName => GetDisplayName();

        public bool IsAddedToSection() => _section != null;
    }
}
