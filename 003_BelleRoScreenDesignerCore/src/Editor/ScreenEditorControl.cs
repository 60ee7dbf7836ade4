/*
 * A WPF control that creates one ScreenCanvas in its constructor and exposes it through a
 * read-only dependency property, passing its Children and Extensions straight through to that
 * canvas. The canvas Style follows this control's ScreenCanvasStyle through a one-way binding.
 * Command bindings come from the canvas's IEditorCommands extension. They are rebuilt on Loaded
 * and whenever Extensions changes while the control is loaded, and cleared on Unloaded.
 */
#nullable enable

using BelleRo.ScreenDesigner.Core.Contracts;
using BelleRo.ScreenDesigner.Core.Extensions;
using Bellero.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;

namespace BelleRo.ScreenDesigner.Core.Editor
{
    /// <summary>
    /// Child elements written in XAML go into Children, which is the canvas's own element
    /// collection, not a collection held by this control.
    /// </summary>
    [ContentProperty(nameof(Children))]
    public class ScreenEditorControl : System.Windows.Controls.Control
    {
        public static readonly DependencyProperty ScreenCanvasStyleProperty;
        public static readonly DependencyProperty IsRulerVisibleProperty;
        static ScreenEditorControl()
        {
            ScreenCanvasStyleProperty = DependencyProperty.Register("ScreenCanvasStyle",
                                                                    typeof(Style),
                                                                    typeof(ScreenEditorControl),
                                                                    new FrameworkPropertyMetadata((Style?)null));
            IsRulerVisibleProperty = DependencyProperty.Register("IsRulerVisible",
                                                                 typeof(bool),
                                                                 typeof(ScreenEditorControl),
                                                                 new FrameworkPropertyMetadata(true));

            // The key stays private, so only this class can set ScreenCanvas; outside code gets
            // only the read-only ScreenCanvasProperty.
            ScreenCanvasPropertyKey = DependencyProperty.RegisterReadOnly("ScreenCanvas", typeof(ScreenCanvas), typeof(ScreenEditorControl), new FrameworkPropertyMetadata(null));
            ScreenCanvasProperty = ScreenCanvasPropertyKey.DependencyProperty;
            // With the default style key overridden, WPF looks up a theme style keyed by
            // ScreenEditorControl rather than by the base Control type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ScreenEditorControl), new FrameworkPropertyMetadata(typeof(ScreenEditorControl)));
        }

        public Style ScreenCanvasStyle
        {
            get { return (Style)GetValue(ScreenCanvasStyleProperty); }
            set { SetValue(ScreenCanvasStyleProperty, value); }
        }

        public bool IsRulerVisible
        {
            get { return (bool)GetValue(IsRulerVisibleProperty); }
            set { SetValue(IsRulerVisibleProperty, value); }
        }

        private static readonly DependencyPropertyKey ScreenCanvasPropertyKey;
        public static readonly DependencyProperty ScreenCanvasProperty;
        public ScreenCanvas ScreenCanvas => (ScreenCanvas)GetValue(ScreenCanvasProperty);

        /// <summary>
        /// This can read through ScreenCanvas without a null check because the constructor always
        /// sets the canvas.
        /// </summary>
        public ElementCollection Children => ScreenCanvas.Children;

        public IEditorExtensions? Extensions
        {
            get => ScreenCanvas.Extensions;
            set
            {
                var screenCanvas = ScreenCanvas;
                // Assigning the same instance again returns here, so the command bindings are not
                // rebuilt for nothing.
                if (screenCanvas.Extensions == value) return;
                screenCanvas.Extensions = value;
                // Before the control is loaded, OnLoaded applies the bindings later, so they are
                // rebuilt here only when the control is already live.
                if (IsLoaded) ApplyCommandBindings();
            }
        }

        public ScreenEditorControl()
        {
            SetValue(ScreenCanvasPropertyKey, new ScreenCanvas());
            // The binding's source is this control, so later changes to ScreenCanvasStyle flow to
            // the canvas. OneWay means a style set on the canvas directly is never written back.
            ScreenCanvas.SetBinding(StyleProperty, new Binding("ScreenCanvasStyle") { Mode = BindingMode.OneWay, Source = this });
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e) => ApplyCommandBindings();

        private void ApplyCommandBindings()
        {
            // Clearing first makes each load or extension change replace the bindings rather than
            // add a second copy of them.
            CommandBindings.Clear();
            CommandBindings.AddRange(new List<CommandBinding>(GetCommandBindingsFromExtensions()));
        }

        private void OnUnloaded(Object sender, RoutedEventArgs e) => CommandBindings.Clear();

        /// <summary>
        /// Returns an empty array when the canvas has no IEditorCommands extension or the extension
        /// returns null.
        /// </summary>
        public IList<CommandBinding> GetCommandBindingsFromExtensions() =>
            ScreenCanvas
                .GetExtension<IEditorCommands>()
                ?.GetCommandBindings()
                ?? Array.Empty<CommandBinding>();
    }
}
