using System.Windows;

namespace Bellero.Core.ApplicationServices
{
    /// <summary>
    ///     Holds the <see cref="DialogWindow" /> options like whether to show Ok and/or Cancel button,
    ///     number of columns, rows etc.
    /// </summary>
    public class DialogOptions
    {
        public string DialogTitle { get; set; }

        /// <summary>
        /// Default, along with the other initialisers below, applies when no options object is
        /// passed to the dialog service.
        /// </summary>
        public ResizeMode ResizeMode { get; set; } = ResizeMode.CanResizeWithGrip;

        /// <summary>
        ///     Gets or sets the window style for the dialog window.
        /// <para> NOTE: When set to <see cref="WindowStyle.None"/>, sets following properties to default values-</para>
        /// <para> <see cref="DialogOptions.ShowOkCancelButtonPanel"/> to <c>false.</c></para> 
        /// <para><see cref="DialogOptions.EnableOwnerWindowBlur"/> to <c>false.</c></para> 
        /// </summary>
        /// <value>
        ///     The window style.
        /// </value>
        public WindowStyle WindowStyle { get; set; }

        /// <summary>
        ///     Gets a value indicating whether ok and/or cancel button should be shown in the button panel.
        ///     <para>By default it is set to True.</para>
        /// </summary>
        /// <value>
        ///     <c>true</c> if show ok cancel button panel; otherwise, <c>false</c>.
        /// </value>
        public bool ShowOkCancelButtonPanel => this.ShowCancelButton || this.ShowOkButton;

        /// <summary>
        ///     Gets the size to content.
        /// </summary>
        /// <value>
        ///     The size to content.
        /// </value>
        public SizeToContent SizeToContent { get; set; } = SizeToContent.WidthAndHeight;

        /// <summary>
        ///     Gets the startup location.
        /// </summary>
        /// <value>
        ///     The startup location.
        /// </value>
        public WindowStartupLocation StartupLocation { get; set; } = WindowStartupLocation.CenterOwner;

        /// <summary>
        ///     Gets a value indicating whether the dialog window is draggable.
        ///     By default it is Draggable
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is draggable; otherwise, <c>false</c>.
        /// </value>
        public bool IsDraggable { get; set; } = true;

        /// <summary>
        ///     Gets a value indicating whether [show cancel button] is should be shown.
        /// </summary>
        /// <value>
        ///     <c>true</c> if [show cancel button]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowCancelButton { get; set; } = true;

        /// <summary>
        ///     Gets a value indicating whether [show ok button] is should be shown.
        /// </summary>
        /// <value>
        ///     <c>true</c> if [show ok button]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowOkButton { get; set; } = true;

        /// <summary>
        ///     Gets the minimum height.
        /// </summary>
        /// <value>
        ///     The minimum height.
        /// </value>
        public double MinHeight { get; set; } = 40;

        /// <summary>
        ///     Gets the minimum width.
        /// </summary>
        /// <value>
        ///     The minimum width.
        /// </value>
        public double MinWidth { get; set; } = 100;

        /// <summary>
        ///     Gets the maximum height.
        /// </summary>
        /// <value>
        ///     The maximum height.
        /// </value>
        public double MaxHeight { get; set; } = double.PositiveInfinity;

        /// <summary>
        ///     Gets the maximum width.
        /// </summary>
        /// <value>
        ///     The maximum width.
        /// </value>
        public double MaxWidth { get; set; } = double.PositiveInfinity;

        /// <summary>
        ///     Gets or sets a value indicating whether [enable owner window blur] while opening dialog.
        /// </summary>
        /// <value>
        ///     <c>true</c> if [enable owner window blur]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableOwnerWindowBlur { get; set; }

        /// <summary>
        ///     Gets or sets the width of the dialog.
        ///     If both width and height are set to non zero, then the dialog will be fixed size(since resizing won't be possible).
        /// </summary>
        /// <value>
        ///     The width.
        /// </value>
        public double? Width { get; set; }

        /// <summary>
        ///     Gets or sets the height of the dialog.
        ///     If both width and height are set to non zero, then the dialog will be fixed size(since resizing won't be possible).
        /// </summary>
        /// <value>
        ///     The height.
        /// </value>
        public double? Height { get; set; }

    }
}
