/*
 * Supplies the single AllDataLogging object, fetched through the logging service, as a property
 * collection for the shared source-info base. The conversion extends the base result with a true
 * "@IgnoreNameValidation" boolean entry.
 */
using Domain.Core.Common;

namespace Domain.Core.DataLoggingManagement;

internal partial class AllLoggingSourceInfoProvider : SingleObjectSourceInfoProvider<AllDataLogging>
{
    private readonly ILoggingService _service;

    public AllLoggingSourceInfoProvider(ILoggingService service)
    {
        _service = service ?? throw new ArgumentNullException(nameof(service));
    }

    protected override Task<AllDataLogging> GetObjectAsync()
    {
        return _service.GetAllLoggingAsync();
    }

    public override PropertyInfoCollection ConvertToPropertyInfoCollection(AllDataLogging model)
    {
        var result = base.ConvertToPropertyInfoCollection(model);
        result.SetValue("@IgnoreNameValidation", true, PrimitiveType.Boolean);
        return result;
    }
}
