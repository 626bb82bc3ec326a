/*
 * Handles one chat message at a time for a song-request bot. A "!bsr <query>" message looks the
 * song up through BeatSaverClient, appends it to an in-memory queue, stores a row through
 * DBConnection, logs it and announces it in the channel. A "!next" message from the broadcaster or
 * a moderator drops the head of the queue and announces the new head. The role flags and the
 * username are fields shared between calls, so SetUserRoles must run for the sender before
 * ProcessMessageRecievedAsync handles that sender's message.
 */
using log4net;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TwitchLib.Client;

namespace BeatSaberBot
{
    class BeatSaberBotFunc
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private TwitchClient client;
        private Config config;
        private BeatSaverClient beatSaverClient = new BeatSaverClient();
        private DBConnection dbConnection = new DBConnection();
        /// <summary>
        /// The queue lives only in memory, with its head as the current song; the database rows are
        /// written but never read back into it.
        /// </summary>
        private List<SongInfo> songQueue = new List<SongInfo>();

        /// <summary>
        /// These hold the sender of the latest message only, and are overwritten by each
        /// SetUserRoles call.
        /// </summary>
        private bool isBroadcaster;
        private bool isModerator;
        private bool isSubscriber;
        private string username;

        public BeatSaberBotFunc(TwitchClient client, Config config)
        {
            this.client = client;
            this.config = config;
        }

        public void SetUserRoles(bool isBroadcaster, bool isModerator, bool isSubscriber, string username)
        {
            this.isBroadcaster = isBroadcaster;
            this.isModerator = isModerator;
            this.isSubscriber = isSubscriber;
            this.username = username;
        }

        public async Task ProcessMessageRecievedAsync(string message, bool flag)
        {
            // The prefix includes its trailing space, so "!bsr  811-535 " gives "811-535", while a
            // bare "!bsr" gives an empty query and matches neither branch, so nothing is sent
            // back.
            string query = message.StartsWith("!bsr ") ? message.Substring(5).Trim() : "";
            // A query of only digits and dashes, such as 811-535, passes false as the first
            // argument; any other query, such as "don't LOOK", passes true.
            if (query.Length > 0)
            {
                // Old BeatSaver keys are digits and dashes, such as 811-535
                SongInfo song = await beatSaverClient.GetBeatSaverSongInfo(!Regex.IsMatch(query, "^[0-9-]+$"), query, username);
                // A failed lookup only replies in chat: nothing is queued, stored or logged.
                if (song == null)
                {
                    client.SendMessage(config.channel, "Couldn't find a song matching \"" + query + "\"");
                    return;
                }

                songQueue.Add(song);
                dbConnection.runInsert(dbConnection.returnQuery(song.songKey, song.songName, song.uploaderName, song.requestedBy, config.channel));
                logger.Info("Queued " + song.songKey + " for " + song.requestedBy);
                client.SendMessage(config.channel, song.songName + " (" + song.songKey + ") requested by " + song.requestedBy + " added to the queue");
            }
            else if (message.Trim() == "!next" && (isBroadcaster || isModerator))
            {
                // The head is removed before the announcement, so with [A, B] the reply names B,
                // and with [A] it reports an empty queue.
                if (songQueue.Count > 0)
                {
                    songQueue.RemoveAt(0);
                }
                client.SendMessage(config.channel, songQueue.Count > 0 ? "Next song: " + songQueue[0].songName + " (" + songQueue[0].songKey + ") requested by " + songQueue[0].requestedBy : "The queue is empty");
            }
        }
    }
}
