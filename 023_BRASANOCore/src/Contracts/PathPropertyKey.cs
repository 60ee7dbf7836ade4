/*
 * String keys for a path's property map: its commands and data, its width and height, and the
 * MoveDx and MoveDy move offsets.
 */
namespace BRASANO.Core.Contracts
{
    /// <summary>
    /// Provides keys for Path properties.
    /// </summary>
    public static class PathPropertyKey
    {
        public const string Commands = "Commands";
        public const string Data = "Data";
        public const string Height = "Height";
        public const string MoveDx = "MoveDx";
        public const string MoveDy = "MoveDy";
        public const string Path = "Path";
        public const string Width = "Width";
    }
}
