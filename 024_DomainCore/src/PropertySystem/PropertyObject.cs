/*
 * Models a named, typed node of a tree whose child nodes sit in Children and whose values sit in a
 * PropertyCollection. The node raises PropertyChanged with both old and new values whenever
 * UniqueId, Name or Parent changes. PropertyObjectCollection relies on these events to keep its
 * name keys in sync after a rename. The property collection must be attached once through
 * SetProperties before Properties, GetValue or SetValue can be used on anything except "Name".
 * ChangeSubType detaches the collection again so that a new one can be set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Domain.Core.Common;

namespace Domain.Core.PropertySystem {
    [DebuggerDisplay( "Name: {Name}, Type: {Type}" )]
    [PropertyObjectChildren( "Children" )]
    public class PropertyObject : IUniqueModel, INotifyPropertyChanged {
        /// <summary>
        /// Separates the names in an object's full name, e.g. "Folder.Variable".
        /// </summary>
        public const String ObjectSeparator = PropertyObjectExtensions.NameSeparator;

        private Guid _uniqueId;
        private String _name;
        private PropertyObject _parent;
        /// <summary>
        /// Stays null until SetProperties is called, and becomes null again after ChangeSubType.
        /// </summary>
        private PropertyCollection _properties;

        /// <summary>
        /// Handlers are not serialized with the object.
        /// </summary>
        [NonSerialized]
        private PropertyChangedEventHandler _propertyChanged;

        #region INotifyPropertyChanged

        /// <summary>
        /// Implemented explicitly, so subscribers must cast to INotifyPropertyChanged, as
        /// PropertyObjectCollection does.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }

        #endregion

        [IgnoreDataMember]
        public ObjectType Type { get; }

        public virtual String SubType { get; private set; }

        public Guid UniqueId {
            get => _uniqueId;
            set => SetProperty( ref _uniqueId, value );
        }

        public virtual String Name {
            get => _name;
            // A null name is rejected, so renames always carry a string old and new value in the
            // change event.
            set => SetProperty( ref _name, value ?? throw new ArgumentNullException( nameof( value ) ) );
        }

        [Obsolete( "This method is kept for lua compatibility. Use GetValue for getting the property value or SetValue to set the value instead." )]
        [EditorBrowsable( EditorBrowsableState.Never )]
        public object this[String propertyFullName] {
            get => Properties[propertyFullName];
            set => Properties[propertyFullName] = value;
        }

        public PropertyObjectCollection Children { get; }

        /// <summary>
        /// Throws rather than returning null when no collection is attached.
        /// </summary>
        public PropertyCollection Properties => _properties ?? throw new InvalidOperationException( "Properties are not set." );

        [IgnoreDataMember]
        public PropertyObject Parent {
            get => _parent;
            internal set => SetProperty( ref _parent, value );
        }

        [IgnoreDataMember]
        internal Boolean IsAddedInCollection { get; set; }

        [IgnoreDataMember]
        public virtual String FullName => Name;

        [IgnoreDataMember]
        public virtual IList<Guid> ParentIds => null;

        public virtual IEnumerable<PropertyObject> EnumerateChildren() {
            return Children;
        }

        protected internal PropertyObject( ObjectType type, String subType = null, String name = null ) {
            // A missing name becomes String.Empty, so Name is never null.
            _name = name ?? String.Empty;
            Type = type;
            SubType = subType;
            Children = new PropertyObjectCollection( this );
        }

        public IProperty GetProperty( String propertyFullName ) => Properties.GetProperty( propertyFullName );

        public virtual object GetValue( String propertyFullName ) {
            if ( propertyFullName == null )
                throw new ArgumentNullException( nameof( propertyFullName ) );

            // "Name" is matched ordinally and is served from the Name field rather than from the
            // property collection.
            return propertyFullName.Equals( PropertyExtensions.NameProperty, StringComparison.Ordinal )
                ? (object)Name
                : Properties.GetValue( propertyFullName );
        }

        public virtual Boolean SetValue( String propertyFullName, object value ) {
            if ( propertyFullName == null )
                throw new ArgumentNullException( nameof( propertyFullName ) );

            // Setting "Name" requires a string value. The same name returns false and raises no
            // event; a different name goes through the Name setter and its change notification.
            if ( propertyFullName.Equals( PropertyExtensions.NameProperty, StringComparison.Ordinal ) ) {
                if ( !( value is String newName ) )
                    throw new InvalidOperationException( "value has to be of string type" );

                if ( newName.Equals( Name, StringComparison.Ordinal ) )
                    return false;

                Name = newName;

                return true;
            }

            return Properties.SetValue( propertyFullName, value );
        }

        public Boolean ResetValue( String propertyFullName ) => Properties.ResetValue( propertyFullName );

        internal void SetProperties( IEnumerable<IProperty> properties ) {
            if ( properties == null )
                throw new ArgumentNullException( nameof( properties ) );

            // A second call is refused until ChangeSubType has cleared the collection.
            if ( _properties != null )
                throw new InvalidOperationException( "SetProperties cannot be called more than once." );

            _properties = new PropertyCollection( this, properties, 0 );
        }

        [Obsolete( "Only required when type is changed. Marked as obsolete for limiting the usages." )]
        internal void ChangeSubType( String newType ) {
            SubType = newType ?? throw new ArgumentNullException( nameof( newType ) );
            _properties = null;
        }

        /// <summary>
        /// When the values are equal, nothing is raised and false is returned. Otherwise the field
        /// is updated first and the event then carries the old and new values, with the caller's
        /// member name as the property name.
        /// </summary>
        protected virtual Boolean SetProperty<T>( ref T field, T value, [CallerMemberName] String propertyName = null ) {
            if ( Equals( field, value ) )
                return false;

            var oldValue = field;
            field = value;
            OnPropertyChanged( new PropertyValueChangedEventArgs( propertyName, oldValue, value ) );

            return true;
        }

        protected internal void RaisePropertyChanged( PropertyValueChangedEventArgs e ) {
            OnPropertyChanged( e );
        }

        protected virtual void OnPropertyChanged( PropertyValueChangedEventArgs e ) {
            _propertyChanged?.Invoke( this, e );
        }

        /// <summary>
        /// The calling member's name is used as the property key, and default(T) is the fallback.
        /// </summary>
        protected T GetPropertyValue<T>( [CallerMemberName] String propertyName = null ) {
            return this.GetValueOrDefault( propertyName, default( T ) );
        }

        protected void SetPropertyValue<T>( T value, [CallerMemberName] String propertyName = null ) {
            SetValue( propertyName, value );
        }
    }
}
