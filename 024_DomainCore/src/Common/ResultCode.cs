namespace Domain.Core.Common
{
	/// <summary>
	/// Identify a result status code
	/// </summary>
	public enum ResultCode : uint
	{
		/// <summary>
		/// Zero is Ok, so a default value reads as success; the rest are error codes.
		/// </summary>
		Ok = 0,
		ParameterError = 1, // invalid data: datatype, format
		FormatError = 2, // invalid data: datatype, format
		OverRangeError = 3, // data out of predefined range. e.g. number exceeds data bit length
		InvalidDataTypeError = 4,
		UnsupportedDataTypeError = 5,
		MismatchDataTypeError = 6,
		InvalidAddress,
		// The name the device-address validation gives success.
		SUCCESS = Ok
	}
}
