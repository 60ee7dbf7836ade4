/*
 * Models an elementary data type and supplies a shared, fixed set of ids for the standard
 * elementary type names. ElementaryDataType narrows the inherited Id to ElementaryDataTypeId, so
 * its getter yields null when the stored id is of another class. ElementaryDataTypeIds holds one
 * read-only ElementaryDataTypeId per name. Each is created once, when the static class is first
 * used. Code outside this assembly cannot build these ids because the constructors are internal,
 * so it has to use these shared objects.
 */
namespace MELSALIO.Swf.VariableManagement
{
    public class ElementaryDataType : DataType
    {
        public new ElementaryDataTypeId Id
        {
            get { return base.Id as ElementaryDataTypeId; }
            // The setter is internal, so only this assembly can assign the id of an elementary
            // type.
            internal set { base.Id = value; }
        }
    }

    // placed here because there is barely anything to do with ElementaryDataTypeId 
    public static class ElementaryDataTypeIds
    {
        /// <summary>
        /// Each id's value is its type name. The pairs TOD/TIME_OF_DAY and DT/DATE_AND_TIME are
        /// separate objects holding different strings.
        /// </summary>
        public static ElementaryDataTypeId BOOL { get; } = new ElementaryDataTypeId("BOOL");
        public static ElementaryDataTypeId BYTE { get; } = new ElementaryDataTypeId("BYTE");
        public static ElementaryDataTypeId WORD { get; } = new ElementaryDataTypeId("WORD");
        public static ElementaryDataTypeId DWORD { get; } = new ElementaryDataTypeId("DWORD");
        public static ElementaryDataTypeId LWORD { get; } = new ElementaryDataTypeId("LWORD");
        public static ElementaryDataTypeId SINT { get; } = new ElementaryDataTypeId("SINT");
        public static ElementaryDataTypeId USINT { get; } = new ElementaryDataTypeId("USINT");
        public static ElementaryDataTypeId INT { get; } = new ElementaryDataTypeId("INT");
        public static ElementaryDataTypeId UINT { get; } = new ElementaryDataTypeId("UINT");
        public static ElementaryDataTypeId DINT { get; } = new ElementaryDataTypeId("DINT");
        public static ElementaryDataTypeId UDINT { get; } = new ElementaryDataTypeId("UDINT");
        public static ElementaryDataTypeId LINT { get; } = new ElementaryDataTypeId("LINT");
        public static ElementaryDataTypeId ULINT { get; } = new ElementaryDataTypeId("ULINT");
        public static ElementaryDataTypeId REAL { get; } = new ElementaryDataTypeId("REAL");
        public static ElementaryDataTypeId LREAL { get; } = new ElementaryDataTypeId("LREAL");
        public static ElementaryDataTypeId TIME { get; } = new ElementaryDataTypeId("TIME");
        public static ElementaryDataTypeId DATE { get; } = new ElementaryDataTypeId("DATE");
        public static ElementaryDataTypeId TOD { get; } = new ElementaryDataTypeId("TOD");
        public static ElementaryDataTypeId TIME_OF_DAY { get; } = new ElementaryDataTypeId("TIME_OF_DAY");
        public static ElementaryDataTypeId DT { get; } = new ElementaryDataTypeId("DT");
        public static ElementaryDataTypeId DATE_AND_TIME { get; } = new ElementaryDataTypeId("DATE_AND_TIME");
        public static ElementaryDataTypeId STRING { get; } = new ElementaryDataTypeId("STRING");
        public static ElementaryDataTypeId WSTRING { get; } = new ElementaryDataTypeId("WSTRING");
    }
}
