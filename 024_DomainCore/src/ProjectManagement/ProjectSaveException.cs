/*
 * An exception for failed project saves that carries a ProjectSaveErrorCode. The code survives
 * binary serialization because it is written and read back under the same key.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Domain.Core.ProjectManagement
{
  /// <summary>
  /// Represents errors that occur during project save operation.
  /// </summary>
  [Serializable]
  [ExcludeFromCodeCoverage]
  public class ProjectSaveException : Exception
  {
    public ProjectSaveErrorCode ErrorCode { get; }
    
    public ProjectSaveException(ProjectSaveErrorCode errorCode)
    {
      ErrorCode = errorCode;
    }

    public ProjectSaveException(ProjectSaveErrorCode errorCode, string message) : base(message)
    {
      ErrorCode = errorCode;
    }

    /// <summary>
    /// When no message is given, the enum name of the error code becomes the exception message.
    /// </summary>
    public ProjectSaveException(ProjectSaveErrorCode errorCode, Exception innerException) :
      this(errorCode, errorCode.ToString(), innerException)
    {
    }

    public ProjectSaveException(ProjectSaveErrorCode errorCode, string message, Exception innerException) :
      base(message, innerException)
    {
      ErrorCode = errorCode;
    }

    /// <summary>
    /// Reads ErrorCode back from the "ErrorCode" entry that GetObjectData writes, so the two key
    /// strings must stay identical.
    /// </summary>
    protected ProjectSaveException(
      SerializationInfo info,
      StreamingContext context) : base(info, context)
    {
      if (info == null)
      {
        throw new ArgumentNullException(nameof(info));
      }

      ErrorCode = (ProjectSaveErrorCode)info.GetValue("ErrorCode", typeof(ProjectSaveErrorCode));
    }

    /// <summary>
    /// Adds ErrorCode after the base exception data, under the key the serialization constructor
    /// reads.
    /// </summary>
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      if (info == null)
      {
        throw new ArgumentNullException(nameof(info));
      }

      base.GetObjectData(info, context);
      info.AddValue("ErrorCode", ErrorCode);
    }
  }
}
