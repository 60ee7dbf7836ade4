/*
 * Identifies a symbols container by its name, an optional dot-separated resolution path, a
 * container type and a node handle. The constructor builds the quoted form of the name once.
 * InternalName joins the path and the name with a dot, EscapedInternalName puts each segment in
 * double quotes, and ToString puts the type in front of the base text.
 */
using System;

using Accon.AGLink.AGL4;

namespace JaldeMex.SymbolSharing.TIAPortal
{
    public class InternalSymbolsContainerIdentifier : SymbolsContainerIdentifier
    {
        public int ProjectOrder;
        private ContainerType _PLCType;
        private IntPtr _ContainerNode;
        private string _ContainerPath;
        private string _InternalContainerName;
        private string _EscapedInternalName;

        public InternalSymbolsContainerIdentifier(string WithName, string WithResolutionPath, string WithLabel, ContainerType WithType, IntPtr ForContainerNode) : base(WithName, WithLabel)
        {
            _PLCType = WithType;
            _ContainerPath = WithResolutionPath;
            _ContainerNode = ForContainerNode;
            _InternalContainerName = WithName;
            // With no path, the escaped name is the name in quotes. Otherwise each path segment is
            // quoted and followed by a dot, so path A.B with name C gives "A"."B"."C".
            if (String.IsNullOrEmpty(WithResolutionPath))
                _EscapedInternalName = '"' + _InternalContainerName + '"';
            else
            {
                String[] splitted = _ContainerPath.Split(new Char[] { '.' });
                foreach (String s in splitted)
                {
                    _EscapedInternalName += '"' + s + "\".";
                }
                _EscapedInternalName += '"' + WithName + '"';
            }
        }

        public String InternalName
        {
            get 
            {
                if (String.IsNullOrEmpty(_ContainerPath))
                    return _InternalContainerName;
                else
                    return _ContainerPath + "." + _InternalContainerName;
            }
        }

        public String InternalContainerName
        {
            get
            {
                return _InternalContainerName;
            }
        }

        public String EscapedInternalName
        {
            get { return _EscapedInternalName; }
        }

        public ContainerType InternalType
        {
            get { return _PLCType; }
            // The type can change after construction. ToString shows the new value, while the
            // escaped name stays as it was built.
            set { _PLCType = value; }
        }

        public IntPtr ContainerNode
        {
            get { return _ContainerNode; }
        }

        public override string ToString()
        {
            return _PLCType.ToString() + ": " + base.ToString();
        }
    }
}
