namespace Domain.Core.VariableManagement
{
}
