/*
 * Keeps a case-insensitive table from "Class.Function" names to compiled delegates and invokes
 * them by name. Register reflects over a type's public methods that carry FunctionAttribute. It
 * classifies each method by its return type and by whether it takes a single FunctionParameter,
 * giving one of twelve shapes, and stores a delegate of the matching Func type. Invocation first
 * runs a one-time scan of this type's assembly for classes marked with
 * CustomFunctionProviderAttribute. It then looks the name up, casts the delegate back to its
 * shape, awaits it if it returns a task, and hands the result back as object. The table is written
 * both by explicit Register calls and by that scan.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using static Bellero.Shared.Exceptions;

namespace Domain.Core.ValidationSystem
{
	/// <summary>
	/// Provides a function provider for invoking function expressions.
	/// To use your implementation, add the <see cref="CustomFunctionProviderAttribute"/> to your
	/// custom class. It will automatically get registered if <see cref="FunctionProvider"/> is used.
	/// </summary>
	internal class FunctionProvider : IFunctionProvider
	{
		/// <summary>
		/// Pairs a delegate with its shape, so InvokeCoreAsync can cast it back to the exact Func
		/// type without reflection at call time.
		/// </summary>
		private sealed class FunctionInfo
		{
			public FunctionType FunctionType { get; }

			public Delegate Delegate { get; }

			public FunctionInfo(Delegate @delegate, FunctionType functionType)
			{
				Delegate = @delegate;
				FunctionType = functionType;
			}
		}

		/// <summary>
		/// Shapes combine three choices: a result of plain object, a single ErrorInfo or a
		/// collection of ErrorInfo; synchronous or Task-returning; and one FunctionParameter
		/// argument or none. Each value maps to one entry of SupportedDelegateTypes.
		/// </summary>
		private enum FunctionType
		{
			WithParams,
			WithNoParams,
			AsyncWithParams,
			AsyncWithNoParams,
			ValidationWithParams,
			ValidationWithNoParams,
			AsyncValidationWithParams,
			AsyncValidationWithNoParams,
			MultipleValidationWithParams,
			MultipleValidationWithNoParams,
			AsyncMultipleValidationWithParams,
			AsyncMultipleValidationWithNoParams
		}

		/// <summary>
		/// Keys are "Class.Function" and compare without case, so "Screen.Exists" and
		/// "screen.exists" are the same function and cannot both be registered.
		/// </summary>
		private readonly ConcurrentDictionary<string, FunctionInfo> _functions
			= new ConcurrentDictionary<string, FunctionInfo>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Return types must match these exactly, so a method returning Task&lt;string&gt; or
		/// List&lt;ErrorInfo&gt; is rejected by GetFunctionInfo rather than mapped.
		/// </summary>
		private static readonly Dictionary<FunctionType, Type> SupportedDelegateTypes = new Dictionary<FunctionType, Type>
		{
			{ FunctionType.WithParams, typeof(Func<FunctionParameter, object>) },
			{ FunctionType.WithNoParams, typeof(Func<object>) },
			{ FunctionType.AsyncWithParams, typeof(Func<FunctionParameter, Task<object>>) },
			{ FunctionType.AsyncWithNoParams, typeof(Func<Task<object>>) },
			{ FunctionType.ValidationWithParams, typeof(Func<FunctionParameter, ErrorInfo>) },
			{ FunctionType.ValidationWithNoParams, typeof(Func<ErrorInfo>) },
			{ FunctionType.AsyncValidationWithParams, typeof(Func<FunctionParameter, Task<ErrorInfo>>) },
			{ FunctionType.AsyncValidationWithNoParams, typeof(Func<Task<ErrorInfo>>) },
			{ FunctionType.MultipleValidationWithParams, typeof(Func<FunctionParameter, ICollection<ErrorInfo>>) },
			{ FunctionType.MultipleValidationWithNoParams, typeof(Func<ICollection<ErrorInfo>>) },
			{ FunctionType.AsyncMultipleValidationWithParams, typeof(Func<FunctionParameter, Task<ICollection<ErrorInfo>>>) },
			{ FunctionType.AsyncMultipleValidationWithNoParams, typeof(Func<Task<ICollection<ErrorInfo>>>) }
		};

		private const string UnSupportedFunctionError = "Unsupported function syntax. See IFunctionProvider.Register for more information.";

		/// <inheritdoc />
		public void Register(Type providerType, object functionProvider = null)
		{
			if (providerType == null)
				throw ArgumentNull(nameof(providerType));

			// With an instance, its runtime type is scanned and providerType is only null-checked.
			// Without one, any attributed non-static method throws in CompileAndRegister.
			var type = functionProvider == null ? providerType : functionProvider.GetType();
			RegisterFunctions(type, functionProvider);
		}

		private void RegisterFunctions(Type type, object functionProvider)
		{
			// Each attributed method is registered as it is reached, so if one fails, those before
			// it stay registered. The shared ForEach returns a bool, and false ends in
			// NotSupported.
			if (!type.GetMethods()
					.Select(m => (method: m, function: m.GetCustomAttribute<FunctionAttribute>()))
					.Where(m => m.function != null)
					.ForEach(m => CompileAndRegister(type, m.method, m.function, functionProvider)))
				throw NotSupported($"Type '{type.FullName}' does not have any public methods with 'FunctionAttribute'.");
		}

		private void CompileAndRegister(Type type, MethodInfo method, FunctionAttribute functionAttribute, object functionProvider)
		{
			if (!method.IsStatic && functionProvider == null)
				throw ArgumentInvalid("functionProvider", "To register non static methods, the instance of the type must be passed.");

			var (functionType, delegateType) = GetFunctionInfo(method);
			// throwOnBindFailure is true, so a signature that does not bind to the delegate type
			// throws here instead of yielding null. Static methods bind with a null target.
			var functionDelegate = Delegate.CreateDelegate(delegateType, method.IsStatic ? null : functionProvider, method, true);

			// Attribute values override the defaults; with neither set, method Check on class
			// ScreenRules registers as "ScreenRules.Check".
			var className = string.IsNullOrEmpty(functionAttribute.ClassName)
								? type.Name : functionAttribute.ClassName;
			var functionName = string.IsNullOrEmpty(functionAttribute.FunctionName)
								? method.Name : functionAttribute.FunctionName;

			var functionInfo = new FunctionInfo(functionDelegate, functionType);
			// A second registration of the same name, even from a repeated Register call with the
			// same type, throws instead of replacing the first.
			if (!_functions.TryAdd(className + "." + functionName, functionInfo))
				throw InvalidOperation($"The function with name Class Name '{className}' and Function Name '{functionName}' already registered.");
		}

		private (FunctionType, Type) GetFunctionInfo(MethodInfo method)
		{
			if (method.IsGenericMethod)
				throw NotSupported(UnSupportedFunctionError);

			var parameters = method.GetParameters();
			// At most one parameter is allowed; that one is checked further below.
			if (parameters.Length > 1)
				throw NotSupported(UnSupportedFunctionError);

			// Only the generic Task<T> counts as async. A method returning non-generic Task is not
			// a generic type, so it falls into the synchronous branch and is rejected there.
			var isAsyncMethod = method.ReturnType.IsGenericType
								&& method.ReturnType.GetGenericTypeDefinition() == typeof(Task<>);

			bool isValidationMethod, isMultipleValidationMethod;
			if (isAsyncMethod)
			{
				// Only three async results are accepted: Task<ErrorInfo>,
				// Task<ICollection<ErrorInfo>> and Task<object>.
				isValidationMethod = typeof(Task<ErrorInfo>) == method.ReturnType;
				isMultipleValidationMethod = typeof(Task<ICollection<ErrorInfo>>) == method.ReturnType;
				if (!isValidationMethod && !isMultipleValidationMethod && (method.ReturnType != typeof(Task<object>)))
					throw NotSupported(UnSupportedFunctionError);
			}
			else
			{
				isValidationMethod = typeof(ErrorInfo) == method.ReturnType;
				isMultipleValidationMethod = typeof(ICollection<ErrorInfo>) == method.ReturnType;
				if (!isValidationMethod && !isMultipleValidationMethod && method.ReturnType != typeof(object))
					throw NotSupported(UnSupportedFunctionError);
			}

			FunctionType functionType;
			if (parameters.Length == 1)
			{
				// out and optional parameters are refused, and the type must be exactly
				// FunctionParameter, not a base or derived type.
				if (parameters[0].IsOut || parameters[0].IsOptional)
					throw NotSupported(UnSupportedFunctionError);

				if (parameters[0].ParameterType != typeof(FunctionParameter))
					throw NotSupported(UnSupportedFunctionError);

				if (isValidationMethod)
				{
					functionType = isAsyncMethod ? FunctionType.AsyncValidationWithParams : FunctionType.ValidationWithParams;
				}
				else if (isMultipleValidationMethod)
				{
					functionType = isAsyncMethod
						? FunctionType.AsyncMultipleValidationWithParams
						: FunctionType.MultipleValidationWithParams;
				}
				else
				{
					functionType = isAsyncMethod
						? FunctionType.AsyncWithParams
						: FunctionType.WithParams;
				}
			}
			else
			{
				if (isValidationMethod)
				{
					functionType = isAsyncMethod ? FunctionType.AsyncValidationWithNoParams : FunctionType.ValidationWithNoParams;
				}
				else if (isMultipleValidationMethod)
				{
					functionType = isAsyncMethod
						? FunctionType.AsyncMultipleValidationWithNoParams
						: FunctionType.MultipleValidationWithNoParams;
				}
				else
				{
					functionType = isAsyncMethod ? FunctionType.AsyncWithNoParams : FunctionType.WithNoParams;
				}
			}

			// Example: public static Task<ErrorInfo> Check(FunctionParameter p) is async, returns
			// a single validation and takes one parameter, so it maps to AsyncValidationWithParams
			// and Func<FunctionParameter, Task<ErrorInfo>>.
			return (functionType, SupportedDelegateTypes[functionType]);
		}

		/// <inheritdoc />
		/// <exception cref="ArgumentException"><paramref name="functionFullName"/> is null or empty.</exception>
		/// <exception cref="InvalidOperationException">The function could not be invoked.</exception>
		Task<object> IFunctionProvider.InvokeAsync(string functionFullName, FunctionParameter props)
		{
			// Checked here, outside the async method, so an empty name throws directly to the
			// caller rather than inside the returned task.
			if (string.IsNullOrEmpty(functionFullName))
				throw ArgumentCannotBeEmpty(nameof(functionFullName));

			return InvokeCoreAsync(functionFullName, props);
		}

		private async Task<object> InvokeCoreAsync(string functionFullName, FunctionParameter props)
		{
			// Must run before the lookup, so functions from the assembly scan are present on the
			// very first call.
			AutoRegisterFunctions();
			// The lookup ignores case, and an unknown name throws NotSupported rather than
			// returning null.
			if (!_functions.TryGetValue(functionFullName, out var functionInfo))
				throw NotSupported($"Function '{functionFullName}' is currently unavailable.");

			// Synchronous shapes return their value directly, and the async method wraps it in a
			// completed task. ErrorInfo and collection results come back boxed as object, so
			// callers tell them apart by type.
			switch (functionInfo.FunctionType)
			{
				case FunctionType.WithNoParams:
					{
						var func = (Func<object>)functionInfo.Delegate;
						return func.Invoke();
					}
				case FunctionType.AsyncWithParams:
					{
						// Shapes that take a parameter require non-null props; shapes without one
						// ignore props entirely.
						if (props == null)
							throw ArgumentNull(nameof(props), "Value for properties cannot be empty for non empty parameter functions.");

						var func = (Func<FunctionParameter, Task<object>>)functionInfo.Delegate;
						return await func.Invoke(props).ConfigureAwait(false);
					}
				case FunctionType.AsyncWithNoParams:
					{
						var func = (Func<Task<object>>)functionInfo.Delegate;
						return await func.Invoke().ConfigureAwait(false);
					}
				case FunctionType.ValidationWithParams:
					{
						if (props == null)
							throw ArgumentNull(nameof(props), "Value for properties cannot be empty for non empty parameter functions.");

						var func = (Func<FunctionParameter, ErrorInfo>)functionInfo.Delegate;
						return func.Invoke(props);
					}
				case FunctionType.ValidationWithNoParams:
					{
						var func = (Func<ErrorInfo>)functionInfo.Delegate;
						return func.Invoke();
					}
				case FunctionType.AsyncValidationWithParams:
					{
						if (props == null)
							throw ArgumentNull(nameof(props), "Value for properties cannot be empty for non empty parameter functions.");

						var func = (Func<FunctionParameter, Task<ErrorInfo>>)functionInfo.Delegate;
						return await func.Invoke(props).ConfigureAwait(false);
					}
				case FunctionType.AsyncValidationWithNoParams:
					{
						var func = (Func<Task<ErrorInfo>>)functionInfo.Delegate;
						return await func.Invoke().ConfigureAwait(false);
					}
				case FunctionType.MultipleValidationWithParams:
					{
						if (props == null)
							throw ArgumentNull(nameof(props), "Value for properties cannot be empty for non empty parameter functions.");

						var func = (Func<FunctionParameter, ICollection<ErrorInfo>>)functionInfo.Delegate;
						return func.Invoke(props);
					}
				case FunctionType.MultipleValidationWithNoParams:
					{
						var func = (Func<ICollection<ErrorInfo>>)functionInfo.Delegate;
						return func.Invoke();
					}
				case FunctionType.AsyncMultipleValidationWithParams:
					{
						if (props == null)
							throw ArgumentNull(nameof(props), "Value for properties cannot be empty for non empty parameter functions.");

						var func = (Func<FunctionParameter, Task<ICollection<ErrorInfo>>>)functionInfo.Delegate;
						return await func.Invoke(props).ConfigureAwait(false);
					}
				case FunctionType.AsyncMultipleValidationWithNoParams:
					{
						var func = (Func<Task<ICollection<ErrorInfo>>>)functionInfo.Delegate;
						return await func.Invoke().ConfigureAwait(false);
					}
				// Only WithParams reaches here, since every other shape has its own case.
				default:
					{
						if (props == null)
							throw ArgumentNull(nameof(props), "Value for properties cannot be empty for non empty parameter functions.");

						var func = (Func<FunctionParameter, object>)functionInfo.Delegate;
						return func.Invoke(props);
					}
			}
		}

		/// <summary>
		/// 0 means not started, 1 means the scan is running, and 2 means it has finished; only the
		/// value 2 lets callers skip the lock.
		/// </summary>
		private int _registrationStatus;
		private readonly object _registrationLock = new object();
		private void AutoRegisterFunctions()
		{
			// A cheap read skips the lock once registration has finished.
			if (Volatile.Read(ref _registrationStatus) == 2)
				return;

			// Only the first caller scans the assembly; concurrent callers wait on the lock until
			// the scan finishes.
			lock (_registrationLock)
			{
				// Because the lock is reentrant, a call made on the same thread during the scan
				// sees 1 and returns without waiting. If the scan throws, the status stays 1, so
				// later calls take the lock and return without scanning again.
				if (_registrationStatus != 0)
					return;

				_registrationStatus = 1;

				// Scans the assembly of this object's runtime type, not the assembly of the
				// calling code.
				foreach (var type in GetType().Assembly.GetTypes())
				{
					var customFunctionProviderAttribute = type.GetCustomAttribute<CustomFunctionProviderAttribute>();
					if (customFunctionProviderAttribute != null)
					{
						// NeedInstance types get an instance from DomainServiceProvider so that
						// their instance methods can bind; the other types are registered without
						// an instance and throw if they mark an instance method.
						if (customFunctionProviderAttribute.NeedInstance)
							Register(type, DomainServiceProvider.Instance.CreateInstance(type));
						else
							Register(type);
					}
				}

				// Written after every type is registered, so a caller that reads 2 on the fast
				// path also sees the complete table.
				Volatile.Write(ref _registrationStatus, 2);
			}
		}
	}
}
