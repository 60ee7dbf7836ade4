namespace Domain.Core.Common.Compatibility
{
    /// <summary>
    /// Resource ids of the conversion messages that CompatibilityMessageKey ties its keys to; each
    /// value equals its own identifier.
    /// </summary>
    internal static class Resources
    {
        public const string ALM_00003 = nameof(ALM_00003);
        public const string ALM_00004 = nameof(ALM_00004);
        public const string ALM_00005 = nameof(ALM_00005);
        public const string ALM_00006 = nameof(ALM_00006);
        public const string ALM_00007 = nameof(ALM_00007);
        public const string ALM_00010 = nameof(ALM_00010);
        public const string ALM_00011 = nameof(ALM_00011);
        public const string ALM_00012 = nameof(ALM_00012);
        public const string ALM_00013 = nameof(ALM_00013);
        public const string ALM_00014 = nameof(ALM_00014);
        public const string ALM_00020 = nameof(ALM_00020);
        public const string ALM_00021 = nameof(ALM_00021);
    }
}
