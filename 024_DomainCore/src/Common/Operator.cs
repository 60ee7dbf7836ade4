namespace Domain.Core.Common
{
	/// <summary>
	/// Equal: "EQ"   =
	/// NotEqual: "NE"   &lt;&gt;
	/// Like: "LIKE"    full contains
	/// NotLike: "NLIKE" not contains
	/// RegularExpression: "RE" accept regular expression
	/// NotRegularExpression: "NRE" do not accept regular expression
	/// Contains: "C" accept wildcard * and ?
	/// NotContains: "NC" do not accept wildcard * and ?
	/// Between: "BT" number only
	/// NotBetween: "NBT" number only
	/// GreatThan: "GT" number and datetime
	/// GreaterThanOrEquals: "GTE" number and datetime
	/// LessThan: "LT" number and datetime
	/// LessThanOrEquals: "LTE" number and datetime
	/// In: "IN" collection
	/// NotIn: "NIN" collection
	/// IsEmpty:"IE"
	/// IsNotEmpty:"INE"
	/// </summary>
	public enum Operator
	{
		/// <summary>
		/// The codes in the summary above are the external forms of each member; the members rely
		/// on implicit values, so keep their order.
		/// </summary>
		Equals,
		NotEquals,
		Like,
		NotLike,
		RegularExpression,
		NotRegularExpression,
		Contains,
		NotContains,
		Between,
		NotBetween,
		GreaterThan,
		GreaterThanOrEquals,
		LessThan,
		LessThanOrEquals,
		In,
		NotIn,
		IsEmpty,
		IsNotEmpty,
		Empty,
		Equal,
		EqualTo,
		Exists,
		NotEmpty,
		NotEqual,
		NotEqualTo,
		NotOneOf,
		OneOf
	}
}
