/*
 * Registers function providers by type with an optional instance, while invoking a function by its
 * full name stays internal.
 */
using System;
using System.Threading.Tasks;

namespace Domain.Core.ValidationSystem
{
	public interface IFunctionProvider
    {
        void Register(Type providerType, object functionProvider = null);

        internal Task<object> InvokeAsync(string functionFullName, FunctionParameter props);
    }
}
