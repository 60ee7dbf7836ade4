/*
 * Lists the current color set's elements and tracks one selected entry by its ColorIndex. A
 * selection can arrive from the template's PART_ListBox, from the SelectedIndex dependency
 * property or from the SelectedColor setter, and all of these converge in that setter, which
 * _selectingColor keeps from re-entering. While loaded, the control subscribes to color-set change
 * events, reloads ColorList and re-resolves an ID-based selection against the new palette. Each
 * selection that passes through the setter raises SelectedColorChanged with ColorChangedEventArgs.
 */
using Bellero.UI.Shared.Common;
using Domain.Core.Common;
using Domain.Core.ScreenDesign;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Bellero.Core.Controls
{
    public sealed class ColorSetControl : Control, IColorControl, INotifyPropertyChanged
    {
        public event EventHandler SelectedColorChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        #region Dependency Properties

        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(
            "SelectedIndex",
            typeof(int),
            typeof(ColorSetControl),
            new PropertyMetadata(OnSelectedIndexChanged));

        #endregion

        #region Constructor and Destructor

        static ColorSetControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorSetControl), new FrameworkPropertyMetadata(typeof(ColorSetControl)));
        }
        public ColorSetControl()
        {
            // ColorType is get-only, so this value never changes.
            ColorType = ColorSelectorType.ID.ToString();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // The palette is read here and replaced only when a color-set change event arrives.
            ColorList = ColorUtility.GetCurrentColorList();
        }

        #endregion

        #region Properties

        /// <summary>
        /// A plain property, so a new list reaches bindings only through the PropertyChanged raised
        /// in OnColorSetChanged.
        /// </summary>
        public IEnumerable<ColorElement> ColorList { get; private set; }

        /// <summary>
        /// Holds a palette ColorIndex rather than a list position; -1 means no palette entry is
        /// selected.
        /// </summary>
        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        #endregion

        #region IColorControl

        /// <summary>
        /// Clears the index only when nothing is selected; an existing selection is kept.
        /// </summary>
        public void ActivateControl()
        {
            if (SelectedColor == null)
            {
                SelectedIndex = -1;
            }
        }

        public string ColorType { get; }

        public ColorElement SelectedColor
        {
            get => _selectedColor;
            // Central selection path. An ID-based value is looked up in ColorList by ColorIndex
            // and stored as a fresh element carrying the palette's color. Any other value,
            // including null, is stored as given and leaves SelectedIndex at -1.
            set
            {
                // Ignores assignments made while a selection is already being applied, such as one
                // from the SelectedIndex callback.
                if (_selectingColor)
                {
                    return;
                }

                try
                {
                    _selectingColor = true;
                    var selectedIndex = -1;

                    if (value != null && value.UseColorId)
                    {
                        // Try Get ID Value
                        var selectedItem = ColorList.FirstOrDefault(x => x.ColorIndex.Equals(value.ColorIndex));

                        // If no entry matches the index, the stored color keeps its previous
                        // value, yet the event below is still raised and SelectedIndex becomes -1.
                        if (selectedItem != null)
                        {
                            _selectedColor = new ColorElement(selectedItem.Color, selectedItem.ColorIndex)
                            {
                                UseColorId = true
                            };
                            selectedIndex = selectedItem.ColorIndex;
                        }
                    }
                    else
                    {
                        _selectedColor = value;
                    }

                    // SelectedIndex is written while _selectingColor is still true, so
                    // OnSelectedIndexChanged returns without calling back into this setter.
                    OnSelectedColorChanged();
                    SelectedIndex = selectedIndex;
                }
                finally
                {
                    _selectingColor = false;
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reloads the palette after a color-set change. Only ID-based selections are re-resolved:
        /// the old color is passed along, but the setter replaces it with the color the new palette
        /// holds for that index. Direct RGB selections are left untouched.
        /// </summary>
        private void OnColorSetChanged(ColorSetChangedEventArgs obj)
        {
            ColorList = ColorUtility.GetCurrentColorList();
            OnPropertyChanged(nameof(ColorList));

            if (SelectedColor == null)
            {
                return;
            }

            var colorIndex = SelectedColor.ColorIndex;
            if (SelectedColor.UseColorId)
            {
                _isColorChangedByColorSetChanged = true;
                // The setter resolves ColorIndex against the new palette by index, not by list
                // position.
                SelectedColor = new ColorElement(SelectedColor.Color, colorIndex) { UseColorId = true };
                _isColorChangedByColorSetChanged = false;
            }
        }

        /// <summary>
        /// Detaching from the previous list box before looking up the new part keeps handlers off
        /// stale templates.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (_listBox != null)
            {
                _listBox.SelectionChanged -= OnSelectionChanged;
            }

            _listBox = GetTemplateChild("PART_ListBox") as Selector;

            if (_listBox != null)
            {
                _listBox.SelectionChanged += OnSelectionChanged;
            }

            base.OnApplyTemplate();
        }

        /// <summary>
        /// Sets the flag only while building the event arguments, so IsColorChangedByColorSet is
        /// always true in the events raised here.
        /// </summary>
        private void OnSelectedColorChanged()
        {
            _isColorChangedByColorSetChanged = true;
            SelectedColorChanged?.Invoke(this, new ColorChangedEventArgs() { IsColorChangedByColorSet = _isColorChangedByColorSetChanged });
            _isColorChangedByColorSetChanged = false;
        }
        #endregion

        #region Event Methods

        /// <summary>
        /// Handles outside writes to SelectedIndex, such as from a binding, by picking the palette
        /// entry with that ColorIndex; an index with no matching entry changes nothing.
        /// </summary>
        private static void OnSelectedIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!(obj is ColorSetControl control))
            {
                return;
            }

            if (control._selectingColor)
            {
                return;
            }

            var selectedColor = control.ColorList.FirstOrDefault(x => x.ColorIndex.Equals(control.SelectedIndex));

            if (selectedColor != null)
            {
                control.SelectedColor = selectedColor;
            }
        }

        /// <summary>
        /// Only the first newly selected item is used. A copy with UseColorId set makes the setter
        /// resolve it by index.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count <= 0)
            {
                return;
            }

            if (e.AddedItems[0] is ColorElement element)
            {
                SelectedColor = new ColorElement(element.Color, element.ColorIndex) { UseColorId = true };
            }
        }

        /// <summary>
        /// Re-attaches the list box handler that OnUnloaded removed, removing it first to avoid a
        /// double subscription. It also subscribes to color-set changes until the control unloads.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_listBox != null)
            {
                _listBox.SelectionChanged -= OnSelectionChanged;
                _listBox.SelectionChanged += OnSelectionChanged;
            }

            var eventManager = UIServiceProvider.Instance.Resolve<IDomainServiceProvider>()
                .GetService<IEventManager>();

            _subscriptionToken = eventManager.Subscribe<ColorSetChangedEventArgs>(OnColorSetChanged);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_listBox != null)
            {
                _listBox.SelectionChanged -= OnSelectionChanged;
            }

            // Disposing the token ends the color-set subscription taken in OnLoaded.
            _subscriptionToken?.Dispose();
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region Private Fields

        private IDisposable _subscriptionToken;
        private ColorElement _selectedColor;
        private bool _selectingColor;
        private Selector _listBox;
        private bool _isColorChangedByColorSetChanged;
        #endregion

    }
}
