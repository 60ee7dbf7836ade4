using System;

namespace Domain.Core.Common
{
	/// <summary>
	/// Represents a string that should be output in lua personality.
	/// </summary>
	public class LuaString
	{
		/// <summary>
		/// Gets the value of string.
		/// </summary>
		public string Value { get; }

		/// <summary>
		/// Gets a value indicating whether to wrap result in quotes.
		/// </summary>
		public bool WrapInQuotes { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="LuaString" />.
		/// </summary>
		/// <param name="value">The value of string.</param>
		/// <param name="wrapInQuotes">
		/// <c>true</c> to wrap string in quotes when written into Lua personality, otherwise <c>false</c>.
		/// </param>
		public LuaString(string value, bool wrapInQuotes = false)
		{
			Value = value;
			WrapInQuotes = wrapInQuotes;
		}

		/// <summary>
		/// Performs an implicit conversion from <see cref="T:System.String"/> to <see cref="LuaString"/>.
		/// </summary>
		/// <param name="str">The string.</param>
		public static implicit operator LuaString(string str)
		{
			return new LuaString(str);
		}
	}
}
