namespace MELSALIO.Swf.Infrastructure.Contracts
{
    /// <summary>
    /// Marks the services of the infrastructure brick (caching, logging).
    /// </summary>
    public interface IInfrastructureService
    {
    }
}
