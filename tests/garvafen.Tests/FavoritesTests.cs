using garvafen.Model;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Linq;
using Xunit;

namespace garvafen.Tests
{
    public class FavoritesTests
    {
        [Fact]
        public void BookmarkWritesNameIpAndMacAndReadsThemBack()
        {
            MyBeamOpClient client = MyBeamOpClient.Instance;
            client.BookmarkListFileFullName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Bookmark bookmark = new Bookmark();
            bookmark.BookmarkList.Add(new DeviceInfo { NAME = "Room 1", IP = "10.0.0.9", MAC = "02:00:0A:00:00:09", UID = "uid", STATE = 3, BOOKMARKED = true });

            client.Bookmark = bookmark;

            JObject file = JObject.Parse(File.ReadAllText(client.BookmarkListFileFullName));
            JObject entry = (JObject)((JArray)file["FavoriteList"]).Single();
            Assert.Equal(new[] { "Name", "IP", "MAC" }, entry.Properties().Select(p => p.Name));
            DeviceInfo read = client.Bookmark.BookmarkList.Single();
            Assert.Equal(("Room 1", "10.0.0.9", "02:00:0A:00:00:09"), (read.NAME, read.IP, read.MAC));
        }
    }
}
