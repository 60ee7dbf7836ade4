using System.Runtime.CompilerServices;

// The text script agent reads the validation context through the internal IValidationContextFactory
// and IValidationContext.
[assembly: InternalsVisibleTo("Bellero.TextScriptAgent")]
