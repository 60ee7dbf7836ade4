/*
 * Keeps this visual child collection and the owner's Model.Children list in step in both
 * directions: local inserts, removals and clears are copied into the model, and model
 * collection-change events are replayed as visual inserts and removals. The _changeSource flag
 * marks which side is currently propagating, so the other side's handler returns instead of
 * echoing the change back. Model events raised off the owner's thread are re-run synchronously on
 * the owner's dispatcher before they touch the collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using BelleRo.ScreenDesigner.Core.Contracts;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;

namespace BRASANO.Core.GraphicObjects
{
  /// <summary>
  /// <see cref="ElementCollection"/> with synchronization capabilities enabled. Model's children collection
  /// is not mandatory, any not related <see cref="GraphicObject"/> will not be synched into model's children.
  /// </summary>
  public class ContainerElementsCollection : ElementCollection, IContainerGraphicVisualChildren
  {
    #region Fields

    /// <summary>
    /// Its Model.Children is the mirrored list; it is set once in the constructor and can never be
    /// null.
    /// </summary>
    private readonly ContainerGraphicVisual _owner;
    private bool _isSyncEnabled;
    /// <summary>
    /// Reset to None in every finally block, so an exception thrown while propagating cannot leave
    /// one direction blocked.
    /// </summary>
    private ChangeSource _changeSource = ChangeSource.None;

    #endregion Fields

    #region Constructors

    public ContainerElementsCollection( ContainerGraphicVisual owner, System.Windows.Media.VisualCollection source, IElementContainer parent )
      : base( source, parent )
    {
      _owner = owner ?? throw new ArgumentNullException( nameof( owner ) );

      // The setter reads _owner.Model.Children, so the owner's model must already exist when the
      // collection is constructed.
      EnableModelChildrenSync = true;
    }

    #endregion Constructors

    #region Properties

    public bool EnableModelChildrenSync
    {
      get => _isSyncEnabled;
      set
      {
        // Returning on an unchanged value keeps the handler from being subscribed a second time.
        if ( _isSyncEnabled == value )
          return;

        // Unsubscribing first makes sure at most one handler is registered; when the new value is
        // false, it simply stays removed.
        CollectionChangedEventManager.RemoveHandler( _owner.Model.Children, OnModelChildrenChanged );
        _isSyncEnabled = value;
        if ( value )
          CollectionChangedEventManager.AddHandler( _owner.Model.Children, OnModelChildrenChanged );
      }
    }

    #endregion Properties

    #region Protected Methods

    /// <summary>
    /// Only GraphicVisualBase items carry a model, so other elements are inserted locally and never
    /// reach the model's children.
    /// </summary>
    protected override void OnItemInserted( int index, IElement item )
    {
      base.OnItemInserted( index, item );

      if ( !EnableModelChildrenSync )
        return;

      // The insertion came from OnModelChildrenChanged, and copying it back would add the model
      // item twice.
      if ( _changeSource == ChangeSource.Model )
        return;

      try
      {
        _changeSource = ChangeSource.Local;

        if ( _changeSource == ChangeSource.Local )
        {
          if ( item is GraphicVisualBase visual )
            _owner.Model.Children.TryInsert( index, visual.Model );
        }
      }
      finally
      {
        _changeSource = ChangeSource.None;
      }
    }

    protected override void OnItemRemoved( int index, IElement oldItem )
    {
      base.OnItemRemoved( index, oldItem );

      if ( !EnableModelChildrenSync )
        return;

      if ( _changeSource == ChangeSource.Model )
        return;

      try
      {
        _changeSource = ChangeSource.Local;

        // Removal in the model matches by model reference rather than by index, so differing
        // positions in the two lists do not matter.
        if ( oldItem is GraphicVisualBase visual && visual.Model != null )
          _owner.Model.Children.Remove( visual.Model );
      }
      finally
      {
        _changeSource = ChangeSource.None;
      }
    }

    protected override void OnClearItems( IElement[] oldItems )
    {
      base.OnClearItems( oldItems );

      if ( !EnableModelChildrenSync )
        return;

      if ( _changeSource == ChangeSource.Model )
        return;

      try
      {
        _changeSource = ChangeSource.Local;

        if ( _owner.Model.Children.Count > 0 )
          _owner.Model.Children.Clear();
      }
      finally
      {
        _changeSource = ChangeSource.None;
      }
    }

    #endregion Protected Methods

    #region Private Methods

    private void OnModelChildrenChanged( object sender, NotifyCollectionChangedEventArgs e )
    {
      if ( !EnableModelChildrenSync )
        return;

      if ( _changeSource == ChangeSource.Local )
        return;

      // Re-entering with the same arguments on the dispatcher lets the rest of the method assume
      // the owner's thread.
      if ( _owner?.CheckAccess() == false )
      {
        _owner.Dispatcher.Invoke( () => OnModelChildrenChanged( sender, e ) );
        return;
      }

      try
      {
        _changeSource = ChangeSource.Model;

        switch ( e.Action )
        {
          case NotifyCollectionChangedAction.Reset:
            Clear();
            break;
          default:
            // Every non-Reset action runs as remove-then-insert: a Replace of one item at index 2
            // becomes RemoveAt(2) followed by inserting the new visual at 2.
            if ( e.OldItems?.Count > 0 )
            {
              // A negative starting index means the event gave no position, so items are matched
              // by model instead.
              if ( e.OldStartingIndex >= 0 )
                RemoveItemsByIndex( e.OldStartingIndex, e.OldItems.Count );
              else
                RemoveItemsByModel( e.OldItems );
            }

            // Add new items started from start position to last (FIFO)
            if ( e.NewItems?.Count > 0 )
              CreateItems( e.NewStartingIndex, e.NewItems.OfType<GraphicObject>() );
            break;
        }
      }
      finally
      {
        _changeSource = ChangeSource.None;
      }
    }

    /// <summary>
    /// Each RemoveAt shifts the next item down to startIndex, so startIndex 2 with count 3 removes
    /// the items that were at 2, 3 and 4.
    /// </summary>
    private void RemoveItemsByIndex( int startIndex, int count )
    {
      for ( int i = 0; i < count; i++ )
        RemoveAt( startIndex );
    }

    private void RemoveItemsByModel( System.Collections.IList models )
    {
      RemoveAll( e =>
      {
        return ( e is GraphicVisualBase visual ) && models.Contains( visual.Model );
      } );
    }

    private void CreateItems( int startIndex, IEnumerable<GraphicObject> models )
    {
      int idx = startIndex;
      // Consecutive indices keep the event's order: startIndex 1 with models A and B puts A at 1
      // and B at 2.
      models.Select( GraphicObjectFactory.CreateVisual ).DoForAll( v => Insert( idx++, v ) );
    }

    #endregion Private Methods

    private enum ChangeSource
    {
      None,
      Local,
      Model
    }
  }
}
