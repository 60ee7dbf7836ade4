using System;
using System.Windows;

namespace BelleRo.ScreenDesigner.Core.Extensions
{
    /// <summary>Extension methods for interacting with drag and drop data.</summary>
    public static class DragDropExtensions
    {
        /// <summary>Gets the drag/drop data from the <paramref name="dataObject"/>.</summary>
        /// <typeparam name="T">
        ///   Specifies the <see cref="Type"/> of data that should be in <paramref name="dataObject"/>.
        /// </typeparam>
        /// <param name="dataObject">
        ///   Specifies the <see cref="IDataObject"/> containing the drag/drop data.
        /// </param>
        /// <returns>
        ///   The value of type <typeparamref name="T"/> containing the drag/drop data.
        ///   Returns <value>null</value> if <paramref name="dataObject"/> has no data for the specified <typeparamref name="T"/>.
        /// </returns>
        public static T GetDragDropData<T>(this IDataObject dataObject)
            where T : class
        {
            // GetData can throw for data formats that cannot be read, so any error is treated as
            // no data.
            try
            {
                // Data of another type gives null, the same as missing data.
                return dataObject?.GetData(typeof(T)) as T;
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}
