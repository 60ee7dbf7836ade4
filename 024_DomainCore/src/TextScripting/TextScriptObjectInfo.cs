/*
 * Plain data describing objects referenced from text scripts, arranged as a small hierarchy. The
 * base class holds type, full name and flags. Subclasses add fields for variables, graphics, trend
 * channels and equipment. The block-trend type derives from the graphic one, so it also carries
 * ObjectSubType and IsSystem.
 */
using Domain.Core.Common;

namespace Domain.Core.TextScripting;

public class TextScriptObjectInfo
{
    public bool IsUndefined { get; set; }

    public string ObjectType { get; set; }

    public string ObjectFullName { get; set; }

    public string Object { get; set; }
    
    public bool IsPrimarySource { get; set; }
}

public class TextScriptVariableObjectInfo : TextScriptObjectInfo
{
    public bool IsArray { get; set; }

    public string ArrayDimension { get; set; }

    public string VariableType { get; set; }

    public bool IsUdtArray { get; set; }

    public bool IsUdtStructure { get; set; }

    public string UdtType { get; set; }

    public string DataType { get; set; }

    public bool IsArrayElement { get; set; }

    public string UdtElementType { get; set; }

    public string BaseDataType { get; set; }

    public string BaseType { get; set; }
}

public class TextScriptGraphicObjectInfo : TextScriptObjectInfo
{
    public string ObjectSubType { get; set; }

    public bool IsSystem { get; set; }
}

public class TextScriptBlockTrendObjectInfo : TextScriptGraphicObjectInfo
{
    public int ChannelsCount { get; set; }

    /// <summary>
    /// ChannelNames has no initializer and stays null until set, and nothing here keeps it in step
    /// with ChannelsCount.
    /// </summary>
    public System.Collections.Generic.IList<string> ChannelNames { get; set; }
}

public class TextScriptEquipmentObjectInfo : TextScriptObjectInfo
{
    public bool SupportPropertiesSave { get; set; }
}
