/*
 * Exception for a code generation failure on one screen, carrying the screen's numeric id and
 * name. GetObjectData writes both under their property names and the protected constructor reads
 * them back with the same keys, so renaming either property changes its serialized key.
 */
using System;
using System.Runtime.Serialization;

namespace Domain.Core.CodeGeneration;

[Serializable]
public class CodeGenerationException : Exception
{
    public int ScreenId { get; }
    public string ScreenName { get; }

    public CodeGenerationException(string message, int screenId, string screenName)
        : base(message)
    {
        ScreenId = screenId;
        ScreenName = screenName;
    }

    protected CodeGenerationException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        if (info == null)
        {
            throw new ArgumentNullException(nameof(info));
        }

        ScreenId = info.GetInt32(nameof(ScreenId));
        ScreenName = info.GetString(nameof(ScreenName));
    }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        if (info == null)
        {
            throw new ArgumentNullException(nameof(info));
        }

        info.AddValue(nameof(ScreenId), ScreenId);
        info.AddValue(nameof(ScreenName), ScreenName);

        base.GetObjectData(info, context);
    }
}
