/*
 * Page kinds of the window capture dialog's Page value. The dialog's tabs take 0 (entire screen)
 * and 1 (application window); CLIENT_CONNECT_PAGE marks the dialog as opened while connecting,
 * so it takes the next value and never equals a tab index.
 */
namespace garvafen.ViewModel
{
    public static class SearchInfomationPage
    {
        public enum PAGE_TYPE
        {
            CLIENT_CONNECT_PAGE = 2
        }
    }
}
