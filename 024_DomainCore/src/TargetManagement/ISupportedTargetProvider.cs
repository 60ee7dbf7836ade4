/*
 * Answers whether a runtime series and model pair can be supported.
 */
namespace Domain.Core.TargetManagement
{
	public interface ISupportedTargetProvider
    {
        bool CanSupportModel(string runtimeSeries, string runtimeModel);
    }
}
