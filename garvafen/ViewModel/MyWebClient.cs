/*
 * The WebClient that downloads the update package. It never answers from or fills the local
 * cache, so every download fetches the package the server holds now, the one that the current
 * signature was made for.
 */
using System.Net;
using System.Net.Cache;

namespace garvafen.ViewModel
{
    public class MyWebClient : WebClient
    {
        public MyWebClient()
        {
            CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
        }
    }
}
