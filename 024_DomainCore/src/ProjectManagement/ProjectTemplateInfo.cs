/*
 * Describes a project template by name and display name. The file path is internal, and so is the
 * constructor, so instances can only be created inside the assembly.
 */
namespace Domain.Core.ProjectManagement
{
  public class ProjectTemplateInfo
  {
    internal ProjectTemplateInfo(string name, string displayName, string path)
    {
      ProjectTemplateName = name;
      ProjectTemplateDisplayName = displayName;
      ProjectTemplateFilePath = path;
    }

    public string ProjectTemplateDisplayName { get; }

    public string ProjectTemplateName { get; }

    internal string ProjectTemplateFilePath { get; }
  }
}
