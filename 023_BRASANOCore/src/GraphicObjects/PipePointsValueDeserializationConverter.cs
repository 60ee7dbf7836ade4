/*
 * Turns raw deserialized values whose type name is exactly "PipePoints" into PipePointsValue
 * objects; Covert wraps whatever value it is given without checking it.
 */
using Domain.Core.Serialization;

namespace BRASANO.Core.GraphicObjects
{
    public class PipePointsValueDeserializationConverter : IDeserializationPropertyValueConverter
    {
        #region Implementation of IDeserializationPropertyValueConverter

        public bool CanCovert(string typeName)
        {
            return typeName == "PipePoints";
        }

        public object Covert(string typeName, object value)
        {
            return new PipePointsValue(value);
        }

        #endregion
    }
}
