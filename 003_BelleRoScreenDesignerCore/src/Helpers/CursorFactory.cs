/*
 * Lazily loads the rotate cursor from the assembly's Rotate.cur resource and caches it in a static
 * field for later calls.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace BelleRo.ScreenDesigner.Core.Helpers
{
    internal class CursorFactory
    {
        private static Cursor _rotateCursor;

        public static Cursor RotateCursor
        {
            get
            {
                if (_rotateCursor != null)
                {
                    return _rotateCursor;
                }

                try
                {
                    var streamResourceInfo = Application.GetResourceStream(new Uri("pack://application:,,,/BelleRo.ScreenDesigner.Core;component/Rotate.cur")); 
                    var stream = streamResourceInfo?.Stream;
                    // If no stream comes back, the field stays null, null is returned, and the
                    // next access tries again.
                    if (stream != null)
                    {
                        _rotateCursor = new Cursor(stream);
                    }
                }
                catch
                {
                    // Any failure while loading falls back to the SizeAll cursor, which is then
                    // cached.
                    _rotateCursor = Cursors.SizeAll;
                }

                return _rotateCursor;
            }
        }
    }
}
