/*
 * Parses and builds function-call expressions of the form $Class.Function(arg, ...), turning text
 * into a full function name plus a list of constant values and property references. Create trims
 * the text and caches one parsed instance per exact string, so repeated conditions share it. Parse
 * splits the class, function and argument parts, and ToFunctionExpressionParameter turns each
 * argument into either a constant or a FunctionExpressionParameter. The nested builder works in
 * the other direction, writing a name and parameters into the same text form that Parse reads.
 * FormatValue decides whether a stored string is an expression or an escaped literal.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Domain.Core.Common;

using static Bellero.Shared.Exceptions;
using static Domain.Core.Common.PrimitiveValueConverter;
using static Domain.Core.PropertySystem.PropertyExtensions;

namespace Domain.Core.ValidationSystem
{
	internal class FunctionExpression
	{
		/// <summary>
		/// Builds expression text piece by piece. Name must be set to "Class.Function" for Create
		/// to parse the output, because ToString only adds the leading "$" and wraps the parameters
		/// in parentheses.
		/// </summary>
		internal class FunctionExpressionBuilder
		{
			/// <summary>
			/// Stays null until the first parameter is added. This is how the first parameter
			/// avoids a leading separator, and how ToString yields "$Name()" when there are no
			/// parameters.
			/// </summary>
			private StringBuilder? _stringBuilder;
			public string? Name { get; set; }

#nullable enable
			public void AddPropertyParameter(string propertyName, string? sourceIdentifier = null)
			{
				if (propertyName == null)
					throw new ArgumentNullException(nameof(propertyName));
#nullable disable
				// The first call creates an empty builder; each later call appends the ','
				// separator before the new parameter.
				_stringBuilder = _stringBuilder?.Append(ParameterSeparator) ?? new StringBuilder();
				if (string.IsNullOrEmpty(sourceIdentifier))
				{
					// A name without a source identifier is made local by prefixing "$Self.",
					// unless it already carries that prefix in any case, so "Id" and "$self.Id"
					// both produce a local reference.
					if (!propertyName.StartsWith("$Self.", StringComparison.OrdinalIgnoreCase))
						_stringBuilder.Append("$Self.");
				}
				else
				{
					// The identifier is written directly in front of the name with nothing in
					// between, so it must end with its own dot for Parse to split it again.
					_stringBuilder.Append(sourceIdentifier);
				}
				_stringBuilder.Append(propertyName);
			}

			public void AddConstantParameter(object parameter)
			{
				// Strings are wrapped in single quotes so Parse reads them back as constants; null
				// becomes the literal null, and other values go through PrimitiveValueConverter.
				var parameterString = parameter is string stringParameter
										? "'" + stringParameter + "'"
										: parameter == null ? "null" : PrimitiveValueConverter.ConvertToString(parameter);
				_stringBuilder = _stringBuilder?.Append(ParameterSeparator) ?? new StringBuilder();
				_stringBuilder.Append(parameterString);
			}

			public override string ToString()
			{
				// Example: Name "Screen.Exists", a property "Id" and a constant "x" give
				// "$Screen.Exists($Self.Id,'x')".
				return string.Format("{0}{1}{2}{3}{4}", FunctionExpressionIdentifier, Name, OpenParenthesis, _stringBuilder, CloseParenthesis);
			}
		}

		public const string FunctionExpressionIdentifier = "$";
		public const char OpenParenthesis = '(';
		public const char CloseParenthesis = ')';
		public static readonly char[] ParameterSeparator = new[] { ',' };
		private const int Two = 2;
		/// <summary>
		/// Keyed by the trimmed expression with ordinal comparison, so texts that differ only in
		/// letter case or inner spacing are parsed and stored separately. Nothing in this class
		/// removes entries.
		/// </summary>
		private static readonly ConcurrentDictionary<string, FunctionExpression> ExpressionsCache
			= new ConcurrentDictionary<string, FunctionExpression>(StringComparer.Ordinal);

		public string Name { get; }

		public IList<object> Parameters { get; }

		/// <summary>
		/// True once any parameter is a FunctionExpressionParameter without an object identifier.
		/// </summary>
		public bool HasLocalParameters { get; }

		private FunctionExpression(string name, IEnumerable<object> parameters)
		{
			Name = name ?? throw new ArgumentNullException(nameof(name));

			var paramList = new List<object>();
			if (parameters != null)
			{
				foreach (var param in parameters)
				{
					paramList.Add(param);
					// The !HasLocalParameters guard keeps the flag true once it is set, so a later
					// global parameter cannot reset it to false.
					if (!HasLocalParameters && param is FunctionExpressionParameter functionParam)
						HasLocalParameters = functionParam.IsLocalParameter;
				}
			}

			// Cached instances are shared by all callers of Create, so the list is exposed
			// read-only. A null parameters sequence yields an empty list.
			Parameters = paramList.AsReadOnly();
		}

		public IEnumerable<string> GetLocalPropertyNames()
		{
			// Constants and global references are skipped; for "$A.B($Self.Id, 5)" this yields
			// just "Id".
			return Parameters.OfType<FunctionExpressionParameter>().Where(p => p.IsLocalParameter).Select(p => p.PropertyName);
		}

		public static FunctionExpression Create(string expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			expression = expression.Trim();
			// Parse runs only on a cache miss. If it throws, nothing is cached and the exception
			// reaches the caller.
			return ExpressionsCache.GetOrAdd(expression, Parse);
		}

		private static FunctionExpression Parse(string expression)
		{
			// Only the leading "$" is checked here; the class and function parts are validated
			// below.
			if (!expression.StartsWith(FunctionExpressionIdentifier, StringComparison.OrdinalIgnoreCase))
				throw InvalidFormat($"Expression '{expression}' is not supported. Only simple function invocations are supported.");

			// The first dot splits the class from the function, so "$A.B.C(x)" gives class "A" and
			// function part "B.C(x)", and the full name becomes "A.B.C".
			var dotIndex = expression.IndexOf('.');
			// A missing dot, or a dot as the last character as in "$Screen.", leaves no function
			// part.
			if (dotIndex < 0 || dotIndex == expression.Length - 1)
			{
				throw InvalidFormat($"Expression '{expression}' is invalid. Function Expression must have Class Name and " +
					"Function Name. Ex: @ScreenFunctions.DoesScreenExists.");
			}

			var classNamePart = expression.Substring(1, dotIndex - 1).Trim();
			var functionPart = expression.Substring(dotIndex + 1).Trim();
			var openParenIndex = functionPart.IndexOf(OpenParenthesis);

			// Without "(" the expression is a bare call such as "$A.B", which takes no parameters.
			if (openParenIndex < 0)
				return new FunctionExpression(GetFunctionFullName(expression, classNamePart, functionPart), null);

			// The text must end in ")", so "$A.B(x" and "$A.B(x) y" both fail here.
			if (functionPart[functionPart.Length - 1] != CloseParenthesis)
				throw InvalidFormat($"Expression '{expression}' is invalid. Missing or improper position of Close Parenthesis.");

			var functionName = functionPart.Substring(0, openParenIndex).Trim();
			var functionFullName = GetFunctionFullName(expression, classNamePart, functionName);

			// check if just parentheses provided. no parameters
			if (openParenIndex + Two == functionPart.Length)
				return new FunctionExpression(functionFullName, null);

			// Cuts out the text between "(" and the final ")". For "Exists(Id)", openParenIndex is
			// 6 and the length is 10, so Substring(7, 2) gives "Id".
			var propPart = functionPart.Substring(openParenIndex + 1, functionPart.Length - openParenIndex - Two).Trim();
			var parameters = ParseParameters(propPart);
			return new FunctionExpression(functionFullName, parameters);
		}

		private static string GetFunctionFullName(string expression, string className, string functionName)
		{
			// Rejects parts that are empty after trimming, such as "$.B" or "$A.()".
			if (className.Length == 0 || functionName.Length == 0)
			{
				throw InvalidFormat($"Expression '{expression}' is invalid. Function Expression must have Class Name and " +
					"Function Name. Ex: @ScreenFunctions.DoesScreenExists.");
			}

			return $"{className}.{functionName}";
		}

		private static IEnumerable<object> ParseParameters(string parametersPart)
		{
			// An argument list of only whitespace, as in "$A.B( )", ends up with no parameters.
			if (parametersPart.Length == 0)
				return null;

			// The sequence is lazy and is consumed once when the constructor copies it, so a
			// format error in any argument surfaces from Create.
			return parametersPart.EnumerateSubstring(ParameterSeparator[0], true).Select(p => ToFunctionExpressionParameter(p, true));
		}

		/// <summary>
		/// A text is tried as a constant first, so "5", "true", "null" and quoted text never become
		/// property references. With mustHaveTypeSpecifier, as used for parsed arguments, a bare
		/// name such as "Id" is rejected; otherwise it becomes a local reference.
		/// </summary>
		public static object ToFunctionExpressionParameter(string parameter, bool mustHaveTypeSpecifier = false)
		{
			parameter = parameter.Trim();
			if (TryConvertToConstant(parameter, out var constant))
				return constant;

			if (!parameter.StartsWith(FunctionExpressionIdentifier, StringComparison.OrdinalIgnoreCase))
			{
				if (mustHaveTypeSpecifier)
				{
					throw InvalidFormat($"Property format '{parameter}' is not valid. " +
					"Specify property with @self prefix for self properties.");
				}

				return new FunctionExpressionParameter(parameter, null);
			}

			var dotIndex = parameter.IndexOf('.');
			// Because the text starts with "$", a dot can never be at index 0, so this catches
			// texts with no dot at all, such as "$Id".
			if (dotIndex <= 0)
				throw InvalidFormat($"Property format '{parameter}' is not valid.");

			// The identifier keeps its trailing dot, so "$Self.Id" gives identifier "$Self." and
			// property "Id".
			dotIndex++;
			var propertyName = dotIndex == parameter.Length ? null : parameter.Substring(dotIndex);
			if (string.IsNullOrWhiteSpace(propertyName))
				throw InvalidFormat($"Property format '{parameter}' is not valid. A valid property name must be specified.");

			var typeIdentifier = parameter.Substring(0, dotIndex);
			// Known global identifiers are kept on the parameter, so it is not local. "$Self." in
			// any case is stored with a null identifier, which makes it local. Any other prefix is
			// rejected.
			if (!GlobalSourceIdentifiers.ContainsKey(typeIdentifier))
			{
				if (!typeIdentifier.Equals("$Self.", StringComparison.OrdinalIgnoreCase))
					throw NotSupported($"Global Property Identifier '{typeIdentifier}' not supported.");

				return new FunctionExpressionParameter(propertyName, null);
			}

			return new FunctionExpressionParameter(propertyName, typeIdentifier);
		}

		private static bool TryConvertToConstant(string parameter, out object constant)
		{
			// Quote checks come first, so "'5'" stays the string "5". Trim strips every leading
			// and trailing quote of that kind, so "''x''" also gives "x".
			if (parameter.StartsWith("\"", StringComparison.OrdinalIgnoreCase))
			{
				constant = parameter.Trim('"');
				return true;
			}

			if (parameter.StartsWith("'", StringComparison.OrdinalIgnoreCase))
			{
				constant = parameter.Trim('\'');
				return true;
			}

			if (TryConvertToNumber(parameter, out var number))
			{
				constant = number;
				return true;
			}

			if (TryConvertToBool(parameter, out var boolean))
			{
				constant = boolean;
				return true;
			}

			// "null" in any case is a constant. The method reports success with a null value,
			// unlike the failure path below, which also leaves null but reports failure.
			if (IsNullValue(parameter))
			{
				constant = null;
				return true;
			}

			constant = null;
			return false;
		}

		private static bool IsNullValue(string parameter)
		{
			return parameter.Equals("null", StringComparison.OrdinalIgnoreCase);
		}

		#region micro-optimized code for handling datatypes.

		/// <summary>
		/// Types are tried from narrowest to widest, and the code relies on TryConvert returning
		/// null on failure: "7" becomes a byte, "300" an Int32, "5000000000" an Int64 and "1.5" a
		/// double.
		/// </summary>
		private static bool TryConvertToNumber(string parameter, out object result)
		{
			result = PrimitiveValueConverter.TryConvert(PrimitiveType.Byte, parameter);
			if (result != null)
				return true;

			result = PrimitiveValueConverter.TryConvert(PrimitiveType.Int32, parameter);
			if (result != null)
				return true;

			result = PrimitiveValueConverter.TryConvert(PrimitiveType.Int64, parameter);
			if (result != null)
				return true;

			result = PrimitiveValueConverter.TryConvert(PrimitiveType.Double, parameter);
			if (result != null)
				return true;

			return false;
		}

		private static bool TryConvertToBool(string parameter, out object result)
		{
			result = PrimitiveValueConverter.TryConvert(PrimitiveType.Boolean, parameter);
			return result != null;
		}

		#endregion

		/// <summary>
		/// Strings shorter than two characters, or not starting with "$", are returned unchanged as
		/// literals. "$$x" is an escaped literal and comes back as "$x". Any other "$..." text,
		/// such as "$A.B", is flagged as an expression and returned as is.
		/// </summary>
		public static string FormatValue(string value, out bool isExpression)
		{
			isExpression = false;
			if (value == null || value.Length < Two || value[0] != FunctionExpressionIdentifier[0])
				return value;

			if (value[1] == FunctionExpressionIdentifier[0])
				return value.Substring(1);

			isExpression = true;
			return value;
		}

		public static FunctionExpressionBuilder CreateExpressionBuilder()
		{
			return new FunctionExpressionBuilder();
		}
	}
}
