/*
 * Carries the state reached when opening a project, plus a list of error entries that each pair a
 * message key with its format parameters.
 */
using System.Collections.Generic;

namespace Domain.Core.ProjectManagement
{
  public class OpenProjectResult
  {
    public IList<OpenProjectResultErrorInfo> ErrorInfo { get; } = new List<OpenProjectResultErrorInfo>();

    public OpenProjectResult(ProjectOpenState status)
    {
      Status = status;
    }
    public ProjectOpenState Status { get; }
  }

  public class OpenProjectResultErrorInfo
  {
    public string ErrorMessageKey { get; set; }

    public IList<object> ErrorMessageParams { get; set; } = new List<object>();
  }
}
