/*
 * Event arguments carrying a flag that ColorSetControl sets when it raises its color change.
 */
using System;

namespace Bellero.Core.Controls
{
    public class ColorChangedEventArgs : EventArgs
    {
        public bool IsColorChangedByColorSet { get; set; }
    }
}
