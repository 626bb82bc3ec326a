/*
 * Plain record of one requested song. The queue, the database row and the chat replies read
 * songName, songKey, uploaderName and requestedBy, while the other fields are only carried along.
 */
namespace BeatSaberBot
{
    class SongInfo
    {
        public string songName;
        public string detailsName;
        public string levelAuthorName;
        public string uploaderName;
        public string songKey;
        public string url;
        public string requestedBy;

        public SongInfo(string songName, string detailsName, string levelAuthorName, string uploaderName, string songKey, string url, string requestedBy)
        {
            this.songName = songName;
            this.detailsName = detailsName;
            this.levelAuthorName = levelAuthorName;
            this.uploaderName = uploaderName;
            this.songKey = songKey;
            this.url = url;
            this.requestedBy = requestedBy;
        }
    }
}
