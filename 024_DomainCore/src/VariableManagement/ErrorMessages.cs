/*
 * Internal catalogue of error texts for variable management. Fixed messages are static readonly
 * strings, and messages that need a value are methods that insert it with string.Format.
 */
using System;

namespace Domain.Core.VariableManagement
{
    internal static class ErrorMessages
    {

        public static readonly string PatchItemCannotBeNull = "Patch item cannot be null";
        
        /// <summary>
        /// The argument is formatted into the quotes; for example, 42 gives "Variable not found Id:
        /// '42'". A null argument leaves the quotes empty.
        /// </summary>
        public static string VariableNotFound(object param) => string.Format("Variable not found Id: '{0}'", param);
       
        public static readonly string PatchHasNoOperation = "No Operation defined in Patch";
        
        public static readonly string PatchHasDuplicateOperations = "Duplicate Operations defined in Patch";
        
        public static readonly string CannotHaveDimensionForNonArray = "Dimension cannot be set for non array variable";
        
        public static readonly string VariableNameCannotBeEmpty = "Variable name cannot be empty";
        
        public static readonly string InvalidVariableName = "Invalid Variable Name - Name cannot be empty and cannot contain special characters";

        public static readonly string DataTypeCannotBeEmpty = "Data type cannot be empty";

        public static readonly string InvalidDimensionFormat = "Dimension format is invalid";

        public static readonly string DimensionCannotBeZeroOrNegative = "Dimension cannot be zero or negative";

        public static readonly string ChildCannotBeDeleted = "Cannot delete child variables";

        public static readonly string InvalidDataType = "Invalid Data Type";

        /// <summary>
        /// The limit is inserted as given; for example, 3 gives "Dimension level exceeded the max
        /// limit. Max limit is '3'."
        /// </summary>
        public static string ArrayDimensionLimitExceeded(object param) => string.Format("Dimension level exceeded the max limit. Max limit is '{0}'.", param);

        public static string ArrayElementLimitExceeded(object param) => string.Format("Max array element limit exceeded. Max limit is '{0}'.", param);

        /// <summary>
        /// The unsupported model type is inserted between quotes, formatted through string.Format.
        /// </summary>
        public static string InvalidModel(object param) => string.Format("Model type '{0}' is not supported.", param);
    }
}
