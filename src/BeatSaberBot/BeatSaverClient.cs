/*
 * Looks up one song on the BeatSaver web API, by free-text search or by song ID, and builds a
 * SongInfo from the first match, tagged with whoever asked for it. A non-OK response or an empty
 * search result is logged and returns null instead of throwing. The typed response is used only
 * for its status; every field is read from the raw JSON content.
 */
using log4net;
using log4net.Config;
using RestSharp;
using SimpleJSON;
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace BeatSaberBot
{
    class BeatSaverClient
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Read once when the type is first used, so changing the environment variable takes effect
        /// only after a restart; without it the public site is used.
        /// </summary>
        private static readonly string BEATSAVER = Environment.GetEnvironmentVariable("BSB_BEATSAVER") ?? "https://beatsaver.com/";

        public async Task<SongInfo> GetBeatSaverSongInfo(bool isTextSearch, string queryString, string requestedBy)
        {
            string searchDescription;
            string resource;
            string noneFound;
            (resource, searchDescription, noneFound) = (isTextSearch) ? ("api/songs/search/all/{id}", "Text Search", "Couldn't find song matching \"" + queryString + "\"" ) : ("api/songs/detail/{id}", "ID Search", "Song with ID " + queryString + " is Invalid!");
            logger.Debug(String.Format("Running {0} API Call for \"{1}\"",searchDescription, queryString));

            var client = new RestClient(BEATSAVER);
            var request = new RestRequest(resource, Method.GET);
            request.AddUrlSegment("id", queryString);

            var response = await client.ExecuteTaskAsync<SongInfo>(request);

            // Check whether the call resulted in a 200 OK
            if (!"OK".Equals(response.StatusDescription))
            {
                logger.Error("API Call Error: " + noneFound);
                return null;
            }

            // API Calls can return multiple options (Search All), we need to grab the 1st one
            // This is the only API call that can return results of different types but function equally, and no matter what, the correct song is the 1st result
            JSONNode j = JSON.Parse(response.Content);
            logger.Debug("Parsing Response");
            logger.Debug(response.Content);

            // Only text searches need this check, because an ID lookup that finds nothing already
            // fails the status check above.
            if (isTextSearch && j["songs"].Count == 0)
            {
                logger.Error("API Call Error: " + noneFound);
                return null;
            }

            // Search results are a "songs" array and detail results a single "song" object, so
            // every field switches path on the same flag.
            string songName = (isTextSearch) ? (string)j["songs"][0]["songName"] : (string)j["song"]["songName"];
            string detailsName = (isTextSearch) ? (string)j["songs"][0]["name"] : (string)j["song"]["name"];
            string levelAuthorName = (isTextSearch) ? (string)j["songs"][0]["authorName"] : (string)j["song"]["authorName"];
            string uploaderName = (isTextSearch) ? (string)j["songs"][0]["uploader"] : (string)j["song"]["uploader"];
            string bpm = (isTextSearch) ? (string)j["songs"][0]["bpm"] : (string)j["song"]["bpm"];
            string songKey = (isTextSearch) ? (string)j["songs"][0]["key"] : (string)j["song"]["key"];
            string url = (isTextSearch) ? (string)j["songs"][0]["downloadUrl"] : (string)j["song"]["downloadUrl"];
            logger.Debug("Parsing Response Ended");

            return new SongInfo(songName, detailsName, levelAuthorName, uploaderName, songKey, url, requestedBy);
        }
    }
}
