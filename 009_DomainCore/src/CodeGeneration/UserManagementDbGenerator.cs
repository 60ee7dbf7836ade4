/*
 * Produces Security.db through a single table writer, UserGroupTableWriter, which writes the
 * groups and their users. Its status key is MSG_GENERATE_USERS.
 */
using Domain.Core.Common;

namespace Domain.Core.CodeGeneration;

internal class UserManagementDbGenerator : DbCodeGeneratorBase
{
    protected override bool HasDbTemplate
    {
        get;
        set;
    }

    protected override string CodeGeneratorStatusKey =>
        "MSG_GENERATE_USERS";

    public UserManagementDbGenerator(IServiceFactory serviceFactory, CodeGenerationContext context)
        : base(serviceFactory, context, "Security.db")
    {
    }

    protected override IEnumerable<ITableWriter> GetTableGenerators(string dbOutputPath)
    {
        return new List<ITableWriter>
        {
            new UserGroupTableWriter(ServiceFactory, CodeGenerationContext, dbOutputPath)
        };
    }
}
