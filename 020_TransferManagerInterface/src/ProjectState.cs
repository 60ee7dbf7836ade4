/*
 * Six project states, numbered 0 to 5 in declaration order.
 */
namespace TransferManagerInterface {
    public enum ProjectState {
        BadFormat,
        DifferentID,
        MoreRecent,
        NoApplication,
        Obsolete,
        UpToDate
    }
}
