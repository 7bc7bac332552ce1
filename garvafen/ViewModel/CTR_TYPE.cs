/*
 * Operation codes the window capture dialog passes to ManagedLogOp. The other views pass the
 * codes 1 to 17 as literals, so these follow on from 18.
 */
namespace garvafen.ViewModel
{
    public enum CTR_TYPE
    {
        CTR_SELECT_REMOTE_SCREEN = 18,
        CTR_SELECT_APP_WINDOW = 19,
        CTR_SELECT_SRC_TO_REMOTE_SCREEN = 20
    }
}
