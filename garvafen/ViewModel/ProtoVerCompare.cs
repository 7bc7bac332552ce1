/*
 * Outcome of comparing a receiver's protocol major version with the SDK's: the receiver gave no
 * usable version, the app is older (update the app), the receiver is older (update the
 * receiver), or both match.
 */
namespace garvafen.ViewModel
{
    public enum ProtoVerCompare
    {
        INFO_MISSED = 0,
        UPDATE_APP,
        UPDATE_WPS,
        OK
    }
}
