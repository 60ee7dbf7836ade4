/*
 * Identifies a kind of participant project by tool id, with a name and the file extensions its
 * projects use, and supports equality between types.
 */
using System;
using System.Collections.Generic;

namespace MELSALIO.Swf.Spm
{
    public interface IParticipantProjectType : IEquatable<IParticipantProjectType>
    {
        string ToolId { get; }

        string Name { get; }

        IEnumerable<string> ProjectFileExtensions { get; }
    }
}
