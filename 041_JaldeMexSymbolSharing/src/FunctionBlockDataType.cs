/*
 * Models a function block data type as four field lists (inputs, outputs, in-outs and parameters)
 * on top of the shared data type base. Every constructor builds the four lists and subscribes the
 * same two handlers to each, so a field edit or a change in list membership marks the type
 * modified; the public constructors then call AddToParent. Equality compares the base and all four
 * lists, while the hash mixes in only the input, output and in-out fields. Cloning into another
 * link first makes sure the owning group exists there. ResetModifiedFlag raises a suppression flag
 * so that resetting field flags does not mark the type modified again.
 */
using System;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    ///  DataType for FunctionBlock
    /// </summary>
    [System.CLSCompliant(false)]
    public class FunctionBlockDataType : DataTypeBase
    {

        #region private variables
        /// <summary>
        /// The four lists are readonly and built by every constructor; the output list is created
        /// with AccessMode.ReadOnly, while the other three are ReadWrite.
        /// </summary>
        private readonly FieldList _InputFields;
        private readonly FieldList _OutputFields;
        private readonly FieldList _InOutFields;
        private readonly FieldList _Parameters;
        /// <summary>
        /// True only while ResetModifiedFlag runs; while set, both list handlers skip
        /// HasBeenModified, but AFieldsAsBeenModified still raises OnFieldsChanged.
        /// </summary>
        private bool _DiscardFieldChangeEvent;
        #endregion

        #region Equals and Type Specific overrides

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
        /// <filterpriority>2</filterpriority>
        public override int GetHashCode()
        {
            // Starts from the base hash and XORs in one hash per field; Parameters is left out,
            // which still agrees with Equals because equal objects also have equal input, output
            // and in-out lists.
            int returnValue = base.GetHashCode();

            // XOR ignores order: fields hashing to 5 and 3 give 6 in either order, and two fields
            // with the same hash cancel to 0.
            int Sum = 0;
            foreach (Field Element in InputFields)
            {
                Sum ^= Element.GetHashCode();
            }

            foreach (Field Element in OutputFields)
            {
                Sum ^= Element.GetHashCode();
            }

            foreach (Field Element in InOutFields)
            {
                Sum ^= Element.GetHashCode();
            }

            returnValue ^= Sum;

            return returnValue;
        }

        /// <summary>
        /// Return True if the affected object contains the given object
        /// </summary>
        /// <param name="TheObject"></param>
        /// <returns></returns>
        public sealed override bool SubElementContainsReferenceTo(object TheObject)
        {
            // Always reports no reference, whatever the field lists hold.
            return false;
        }

        /// <summary>
        /// Returns a <see cref="bool"/> result of Value equivalency with the Object provided.
        /// </summary>
        /// <param name="With">The object to compare to the current symbol object.</param>
        /// <returns>true if Value and Object .Value match, otherwise false.</returns>
        /// <filterpriority>2</filterpriority>
        public override bool Equals(object With)
        {
            // Null and objects that are not function blocks are never equal to this one.
            if (With == null)
            {
                return false;
            }

            FunctionBlockDataType With2 = With as FunctionBlockDataType;
            if (With2 == null)
            {
                return false;
            }

            bool returnValue = base.Equals(With);

            // The lists are compared only once the base comparison has passed, and all four must
            // match, Parameters included.
            if (returnValue)
            {
                returnValue &= _InputFields.Equals(With2._InputFields);
                returnValue &= _OutputFields.Equals(With2._OutputFields);
                returnValue &= _InOutFields.Equals(With2._InOutFields);
                returnValue &= _Parameters.Equals(With2._Parameters);
            }

            return returnValue;
        }
        #endregion

        /// <summary>
        /// Event raised when Fields have changed.
        /// </summary>
        public event DataTypeEventHandler OnFieldsChanged;

        internal override void InternalSimpleCloneTo(InternalSymbolsLink DestinationLink)
        {
            // With no owner, the clone is created with a null group.
            DataTypesGroup ctg = null;
            if (GroupOwner != null)
            {
                // The owner is looked up in the destination by its ID; if it is missing there, it
                // is cloned first and then looked up again, so the new type can be attached to it.
                ctg = DestinationLink.IdGenerator.GetDataTypesGroupAssociatedToID(GroupOwner.ID);
                if (ctg == null)
                {
                    // need to clone it
                    GroupOwner.InternalSimpleCloneTo(DestinationLink);
                    ctg = DestinationLink.IdGenerator.GetDataTypesGroupAssociatedToID(GroupOwner.ID);
                }
            }

            // Keeps the same ID and name. The instance is neither returned nor stored here; this
            // constructor itself calls AddToParent.
            FunctionBlockDataType theFunction = new FunctionBlockDataType(DestinationLink, ctg, _ID, _Name);
            theFunction.Comment.CloneFrom(Comment);
            theFunction._Access = _Access;
            theFunction._Synchronous = _Synchronous;
            theFunction.Origin = Origin;

            // CloneFrom fills the lists that the constructor has already created and wired, so
            // their change subscriptions carry over.
            theFunction._InOutFields.CloneFrom(_InOutFields);
            theFunction._InputFields.CloneFrom(_InputFields);
            theFunction._OutputFields.CloneFrom(_OutputFields);
            theFunction._Parameters.CloneFrom(_Parameters);
        }

        internal void CopyPropertiesFrom(FunctionBlockDataType SourceFunctionBlockDataType, Utility.DataTypeCopyResolver UsingDataTypeCopyResolver, Utility.AddressCopyResolver UsingAddressCopyResolver)
        {
            // Base properties are copied first, then each list's content, with the same two
            // resolvers passed unchanged to every list.
            base.CopyPropertiesFrom(SourceFunctionBlockDataType);
            _InputFields.CopyContentFrom(SourceFunctionBlockDataType._InputFields, UsingDataTypeCopyResolver, UsingAddressCopyResolver);
            _OutputFields.CopyContentFrom(SourceFunctionBlockDataType._OutputFields, UsingDataTypeCopyResolver, UsingAddressCopyResolver);
            _InOutFields.CopyContentFrom(SourceFunctionBlockDataType._InOutFields, UsingDataTypeCopyResolver, UsingAddressCopyResolver);
            _Parameters.CopyContentFrom(SourceFunctionBlockDataType._Parameters, UsingDataTypeCopyResolver, UsingAddressCopyResolver);
        }

        internal override void ResetModifiedFlag()
        {
            // The flag is set before any field is touched, so notifications raised by the resets
            // do not call HasBeenModified, and it is cleared again before the base reset runs
            // last.
            _DiscardFieldChangeEvent = true;
            foreach (Field element in _InputFields)
            {
                element.ResetModifiedFlag();
            }

            foreach (Field element in _InOutFields)
            {
                element.ResetModifiedFlag();
            }

            foreach (Field element in _OutputFields)
            {
                element.ResetModifiedFlag();
            }

            foreach (Field element in _Parameters)
            {
                element.ResetModifiedFlag();
            }
            _DiscardFieldChangeEvent = false;
            base.ResetModifiedFlag();
        }

        /// <summary>
        /// Is the user allow to manage the sub element if any
        /// </summary>
        public sealed override bool ManageSubElements
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// This function is where to disconnect events
        /// </summary>
        protected override void OnClearSpecificDataAndEvents()
        {
            // For each list, the handlers are detached first so that emptying it raises nothing on
            // this type; the list is then cleared, disposed and stripped of its own data and
            // events.
            _InputFields.OnElementChanged -= AFieldsAsBeenModified;
            _InputFields.OnFieldListModified -= FieldsListAsBeenModified;
            _InputFields.Clear();
            _InputFields.Dispose();
            _InputFields.ClearSpecificDataAndEvents();

            _OutputFields.OnElementChanged -= AFieldsAsBeenModified;
            _OutputFields.OnFieldListModified -= FieldsListAsBeenModified;
            _OutputFields.Clear();
            _OutputFields.Dispose();
            _OutputFields.ClearSpecificDataAndEvents();

            _InOutFields.OnElementChanged -= AFieldsAsBeenModified;
            _InOutFields.OnFieldListModified -= FieldsListAsBeenModified;
            _InOutFields.Clear();
            _InOutFields.Dispose();
            _InOutFields.ClearSpecificDataAndEvents();

            _Parameters.OnElementChanged -= AFieldsAsBeenModified;
            _Parameters.OnFieldListModified -= FieldsListAsBeenModified;
            _Parameters.Clear();
            _Parameters.Dispose();
            _Parameters.ClearSpecificDataAndEvents();

            // Drops every OnFieldsChanged subscriber.
            OnFieldsChanged = null;
        }


        #region Constructor
        /// <summary>
        /// Initialize a new instance of the <see cref="FunctionBlockDataType"/> class.
        /// </summary>
        /// <param name="AttachedTo"></param>
        /// <param name="TheParentGroup"></param>
        public FunctionBlockDataType(ISymbolsLink AttachedTo, DataTypesGroup TheParentGroup)
            : base(ComplexDataTypeKind.FunctionBlock, AttachedTo, TheParentGroup)
        {
            // All four lists are created and wired before AddToParent, so the instance is fully
            // built when it is registered.
            _InputFields = new FieldList(this, AccessMode.ReadWrite, FieldListDirection.FieldsIn);
            _InputFields.OnElementChanged += AFieldsAsBeenModified;
            _InputFields.OnFieldListModified += FieldsListAsBeenModified;
            _OutputFields = new FieldList(this, AccessMode.ReadOnly, FieldListDirection.FieldsOut);
            _OutputFields.OnElementChanged += AFieldsAsBeenModified;
            _OutputFields.OnFieldListModified += FieldsListAsBeenModified;
            _InOutFields = new FieldList(this, AccessMode.ReadWrite, FieldListDirection.FieldsInOut);
            _InOutFields.OnElementChanged += AFieldsAsBeenModified;
            _InOutFields.OnFieldListModified += FieldsListAsBeenModified;
            _Parameters = new FieldList(this, AccessMode.ReadWrite, FieldListDirection.Parameters);
            _Parameters.OnElementChanged += AFieldsAsBeenModified;
            _Parameters.OnFieldListModified += FieldsListAsBeenModified;
            AddToParent();
        }
        /// <summary>
        /// Initialize a new instance of the <see cref="FunctionBlockDataType"/> class.
        /// </summary>
        /// <param name="AttachedTo"></param>
        /// <param name="TheParentGroup"></param>
        /// <param name="WithID"></param>
        public FunctionBlockDataType(ISymbolsLink AttachedTo, DataTypesGroup TheParentGroup, string WithID)
            : base(ComplexDataTypeKind.FunctionBlock, AttachedTo, TheParentGroup, WithID)
        {
            _InputFields = new FieldList(this, AccessMode.ReadWrite, FieldListDirection.FieldsIn);
            _InputFields.OnElementChanged += AFieldsAsBeenModified;
            _InputFields.OnFieldListModified += FieldsListAsBeenModified;
            _OutputFields = new FieldList(this, AccessMode.ReadOnly, FieldListDirection.FieldsOut);
            _OutputFields.OnElementChanged += AFieldsAsBeenModified;
            _OutputFields.OnFieldListModified += FieldsListAsBeenModified;
            _InOutFields = new FieldList(this, AccessMode.ReadWrite, FieldListDirection.FieldsInOut);
            _InOutFields.OnElementChanged += AFieldsAsBeenModified;
            _InOutFields.OnFieldListModified += FieldsListAsBeenModified;
            _Parameters = new FieldList(this, AccessMode.ReadWrite, FieldListDirection.Parameters);
            _Parameters.OnElementChanged += AFieldsAsBeenModified;
            _Parameters.OnFieldListModified += FieldsListAsBeenModified;
            AddToParent();
        }

        /// <summary>
        /// Initialize a new instance of the <see cref="FunctionBlockDataType"/> class.
        /// </summary>
        /// <param name="AttachedTo"></param>
        /// <param name="TheParentGroup"></param>
        /// <param name="WithID"></param>
        /// <param name="WithName"></param>
        public FunctionBlockDataType(ISymbolsLink AttachedTo, DataTypesGroup TheParentGroup, string WithID, string WithName)
            : base(ComplexDataTypeKind.FunctionBlock, AttachedTo, TheParentGroup, WithID, WithName)
        {
            _InputFields = new FieldList(this, AccessMode.ReadWrite, FieldListDirection.FieldsIn);
            _InputFields.OnElementChanged += AFieldsAsBeenModified;
            _InputFields.OnFieldListModified += FieldsListAsBeenModified;
            _OutputFields = new FieldList(this, AccessMode.ReadOnly, FieldListDirection.FieldsOut);
            _OutputFields.OnElementChanged += AFieldsAsBeenModified;
            _OutputFields.OnFieldListModified += FieldsListAsBeenModified;
            _InOutFields = new FieldList(this, AccessMode.ReadWrite, FieldListDirection.FieldsInOut);
            _InOutFields.OnElementChanged += AFieldsAsBeenModified;
            _InOutFields.OnFieldListModified += FieldsListAsBeenModified;
            _Parameters = new FieldList(this, AccessMode.ReadWrite, FieldListDirection.Parameters);
            _Parameters.OnElementChanged += AFieldsAsBeenModified;
            _Parameters.OnFieldListModified += FieldsListAsBeenModified;
            AddToParent();
        }

        internal FunctionBlockDataType(DataTypeBase ReplacedDataTypeBase)
            : base(ComplexDataTypeKind.FunctionBlock, ReplacedDataTypeBase)
        {
            // Builds and wires the lists like the public constructors, but this constructor does
            // not call AddToParent.
            _InputFields = new FieldList(this, AccessMode.ReadWrite, FieldListDirection.FieldsIn);
            _InputFields.OnElementChanged += AFieldsAsBeenModified;
            _InputFields.OnFieldListModified += FieldsListAsBeenModified;
            _OutputFields = new FieldList(this, AccessMode.ReadOnly, FieldListDirection.FieldsOut);
            _OutputFields.OnElementChanged += AFieldsAsBeenModified;
            _OutputFields.OnFieldListModified += FieldsListAsBeenModified;
            _InOutFields = new FieldList(this, AccessMode.ReadWrite, FieldListDirection.FieldsInOut);
            _InOutFields.OnElementChanged += AFieldsAsBeenModified;
            _InOutFields.OnFieldListModified += FieldsListAsBeenModified;
            _Parameters = new FieldList(this, AccessMode.ReadWrite, FieldListDirection.Parameters);
            _Parameters.OnElementChanged += AFieldsAsBeenModified;
            _Parameters.OnFieldListModified += FieldsListAsBeenModified;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Return the InputFields
        /// </summary>
        public FieldList InputFields
        {
            get { return _InputFields; }
        }

        /// <summary>
        /// Return the OutputFields
        /// </summary>
        public FieldList OutputFields
        {
            get { return _OutputFields; }
        }

        /// <summary>
        /// Return the InOutFields
        /// </summary>
        public FieldList InOutFields
        {
            get { return _InOutFields; }
        }

        /// <summary>
        /// Return the Parameters
        /// </summary>
        public FieldList Parameters
        {
            get { return _Parameters; }
        }

        /// <summary>
        /// Defines if the Functionblock is synchronous or asynchronous
        /// </summary>
        public override bool SupportsSynchronous
        {
            get { return true; }
        }

        #endregion

        /// <summary>
        /// Disposes of resources used by the type.
        /// </summary>
        public override void Dispose()
        {
            // Handlers are removed before the lists are disposed, and the base is disposed last.
            _InputFields.OnElementChanged -= AFieldsAsBeenModified;
            _InputFields.OnFieldListModified -= FieldsListAsBeenModified;
            _OutputFields.OnElementChanged -= AFieldsAsBeenModified;
            _OutputFields.OnFieldListModified -= FieldsListAsBeenModified;
            _InOutFields.OnElementChanged -= AFieldsAsBeenModified;
            _InOutFields.OnFieldListModified -= FieldsListAsBeenModified;
            _Parameters.OnElementChanged -= AFieldsAsBeenModified;
            _Parameters.OnFieldListModified -= FieldsListAsBeenModified;

            _InputFields.Dispose();
            _OutputFields.Dispose();
            _InOutFields.Dispose();
            _Parameters.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Raised when Fieldlist are modified (not their content)
        /// </summary>
        /// <param name="TheField"></param>
        private void FieldsListAsBeenModified(Field TheField)
        {
            // List membership changes mark the type modified unless a reset is in progress; this
            // handler does not raise OnFieldsChanged.
            if (_DiscardFieldChangeEvent)
            {
                return;
            }
            HasBeenModified();
        }
        /// <summary>
        /// Raised when Fields are modified
        /// </summary>
        /// <param name="TheField"></param>
        private void AFieldsAsBeenModified(Field TheField)
        {
            // Raised for every field edit, even during ResetModifiedFlag; only the HasBeenModified
            // call below is suppressed.
            if (OnFieldsChanged != null)
            {
                OnFieldsChanged(this);
            }

            if (_DiscardFieldChangeEvent)
            {
                return;
            }
            HasBeenModified();
        }
    }
}
