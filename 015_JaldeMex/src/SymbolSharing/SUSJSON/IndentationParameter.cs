/*
 * Defines an optional, non-private Yes/No selection parameter for indentation that starts at No
 * and takes its label from the caller.
 */
namespace JaldeMex.SymbolSharing.SUSJSON
{
	/// <summary>JSON connection Indentation parameter</summary>
	internal class IndentationParameter : ConnectionParameter
	{
		/// <summary>Class builder</summary>
		internal IndentationParameter(string WithLabel)
		{
			Name = "Indentation";
			Mandatory = false;
			Type = "Selection";
			Label = WithLabel;
			DefaultValue = "No";
			Value = "No";
			Private = false;
			IsConnectionIdentifier = false;
			// Any value other than the exact string Yes counts as no indentation.
			ValueList = new string[] { "No","Yes" };
		}
	}
}
