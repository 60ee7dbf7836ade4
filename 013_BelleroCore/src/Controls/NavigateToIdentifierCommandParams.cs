/*
 * A mutable set of values for navigating to an identifier. The UndefinedSourceInfos list exists
 * from construction and can be filled but not replaced.
 */
using System.Collections.Generic;

namespace Bellero.Core.Controls
{
    public class NavigateToIdentifierCommandParams
    {
        public string IdentifierName { get; set; }
        public int Index { get; set; }
        public int Occurrence { get; set; }
        public string UndefinedFullPath { get; set; }
        public bool IsPropertyUndefined { get; set; }
        public string PropertyFullName { get; set; }
        public IList<UndefinedSourceInfo> UndefinedSourceInfos { get; } = new List<UndefinedSourceInfo>(); 
    }
}
