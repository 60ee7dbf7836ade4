/*
 * Holds a PropertyObject's child objects, keyed by Name with ordinal, case-sensitive comparison.
 * The string indexer resolves dotted relative paths through nested Children collections.
 * Insertion, replacement, removal and clearing keep each child's Parent and IsAddedInCollection in
 * step and subscribe or unsubscribe the rename handler. That handler calls ChangeKey when a
 * child's name changes, so key lookups keep working after renames.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Domain.Core.Common;

namespace Domain.Core.PropertySystem {
    public class PropertyObjectCollection : ObservableKeyedCollectionBase<string, PropertyObject> {
        public PropertyObject Owner { get; }

        /// <summary>
        /// Unlike a plain key lookup, this returns null for a missing name instead of throwing.
        /// </summary>
        public override PropertyObject this[String relativeName] => GetNested( relativeName );

        /// <summary>
        /// Without an owner, SetParent assigns a null Parent to added items.
        /// </summary>
        public PropertyObjectCollection() {}

        public PropertyObjectCollection( PropertyObject owner )
        {
            this.Owner = owner ?? throw new ArgumentNullException( nameof( owner ) );
        }

        protected override IEqualityComparer<string> GetEqualityComparer() {
            return StringComparer.Ordinal;
        }

        /// <summary>
        /// Each dot-separated segment is looked up in the previous match's Children. For example,
        /// "A.B" finds child A here and then B among A's children. Null is returned as soon as a
        /// segment is missing.
        /// </summary>
        private PropertyObject GetNested( string relativeName ) {
            if ( relativeName == null )
                throw new ArgumentNullException( nameof( relativeName ) );

            var currentCollection = this;
            PropertyObject propertyObject = null;
            foreach ( var name in relativeName.EnumerateSubstring( PropertyExtensions.PropertySeparator ) ) {
                var item = currentCollection.GetDirectChild( name );
                if ( item == null )
                    return null;

                propertyObject = item;
                currentCollection = item.Children;
            }

            return propertyObject;
        }

        private PropertyObject GetDirectChild( string name ) {
            return KeyValueMap.TryGetValue( name, out var item ) ? item : null;
        }

        protected override String GetKey( PropertyObject item ) {
            if ( item == null )
                throw new ArgumentNullException( nameof( item ) );

            return item.Name;
        }

        public Boolean ContainsByName( String relativeName ) => GetNested( relativeName ) != null;

        /// <summary>
        /// Parents are unset before the base clear, while the items can still be enumerated.
        /// </summary>
        protected override void ClearItems() {
            foreach ( var item in this )
                UnsetParent( item );

            base.ClearItems();
        }

        protected override Boolean InsertItem( Int32 index, PropertyObject item, Boolean throwException ) {
            if ( item == null )
                throw new ArgumentNullException( nameof( item ) );

            var sucess = base.InsertItem( index, item, throwException );
            if ( sucess )
                SetParent( item );

            return sucess;
        }

        protected override void RemoveItem( Int32 index ) {
            // The old item is read before removal, because the index no longer refers to it
            // afterwards.
            var oldValue = this[index];
            base.RemoveItem( index );
            UnsetParent( oldValue );
        }

        protected override void SetItem( Int32 index, PropertyObject item ) {
            if ( item == null )
                throw new ArgumentNullException( nameof( item ) );

            var oldValue = this[index];
            base.SetItem( index, item );

            UnsetParent( oldValue );
            SetParent( item );
        }

        /// <summary>
        /// Only rename events that carry a non-null old value move the key. PropertyObject raises
        /// PropertyValueChangedEventArgs for Name, so both old and new values are available here.
        /// </summary>
        private void OnItemPropertyChanged( object sender, PropertyChangedEventArgs e ) {
            if ( e.PropertyName == PropertyExtensions.NameProperty ) {
                // Swap when renaming.
                if ( e is PropertyValueChangedEventArgs args )
                    if ( args.OldValue != null )
                        ChangeKey( ( String )args.OldValue, ( String )args.NewValue );
            }
        }

        private void SetParent( PropertyObject item ) {
            item.Parent = this.Owner;
            item.IsAddedInCollection = true;
            ( ( INotifyPropertyChanged )item ).PropertyChanged += OnItemPropertyChanged;
        }

        private void UnsetParent( PropertyObject item ) {
            ( ( INotifyPropertyChanged )item ).PropertyChanged -= OnItemPropertyChanged;
            item.Parent = null;
            item.IsAddedInCollection = false;
        }

        /// <summary>
        /// Both indexes must lie in [0, Count). The positions are exchanged directly in Items
        /// without calling SetItem, so parent links and rename subscriptions remain as they are.
        /// </summary>
        public void Swap( Int32 index1, Int32 index2 ) {
            if ( index1 < 0 || index1 >= this.Count ) {
                throw new ArgumentOutOfRangeException( nameof( index1 ) );
            }

            if ( index2 < 0 || index2 >= this.Count ) {
                throw new ArgumentOutOfRangeException( nameof( index2 ) );
            }

            ( this.Items[index1], this.Items[index2] ) = ( this.Items[index2], this.Items[index1] );
        }
    }
}
