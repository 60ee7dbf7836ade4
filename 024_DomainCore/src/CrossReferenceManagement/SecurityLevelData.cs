/*
 * Immutable pair of a comparison operator text and a security level value. The constructor stores
 * both without checking them.
 */
namespace Domain.Core.CrossReferenceManagement
{
	public class SecurityLevelData
	{
		public string Operator { get; }

		public int Value { get; }

		public SecurityLevelData(string securityLevelOperator, int securityLevelValue)
		{
			Operator = securityLevelOperator;
			Value = securityLevelValue;
		}
	}
}
