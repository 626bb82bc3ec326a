/*
 * Two end-to-end tests against a real MySQL database. The first plays Twitch's IRC server on a
 * local TCP socket, points the bot at it and at the stub BeatSaver server through environment
 * variables, then speaks IRC lines and checks each chat reply, the captured log and the stored
 * rows. The second writes rows to the version and request tables directly and checks what
 * DBConnection reads back. Both share one in-memory log capture.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using MySql.Data.MySqlClient;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Xunit;

namespace BeatSaberBot
{
    public class BotTests
    {
        /// <summary>
        /// One appender serves the whole class, so events from both tests pile up in it and Logged
        /// matches against all of them.
        /// </summary>
        private static readonly MemoryAppender log = new MemoryAppender();

        static BotTests()
        {
            // Attaching the appender to the test assembly's repository routes the bot's
            // logger.Info lines into memory.
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetExecutingAssembly()), log);
        }

        private static bool Logged(string text)
        {
            return log.GetEvents().Any(e => e.RenderedMessage.Contains(text));
        }

        [Fact]
        public void ChatRequestsAreLookedUpQueuedRecordedAndAnswered()
        {
            // The variable is set before IRCHandler is built, but nothing listens on port 8090
            // until BeatSaverServer.Start runs further down.
            Environment.SetEnvironmentVariable("BSB_BEATSAVER", "http://127.0.0.1:8090/");
            // Port 0 asks the system for a free port, and TWITCH_IRC passes that number to the
            // stub client's Connect.
            TcpListener twitch = new TcpListener(IPAddress.Loopback, 0);
            twitch.Start();
            Environment.SetEnvironmentVariable("TWITCH_IRC", "127.0.0.1:" + ((IPEndPoint)twitch.LocalEndpoint).Port);
            // The Ticks suffix keeps the channel new on each run, so the final query sees only
            // this run's rows.
            string channel = "channel" + DateTime.Now.Ticks;

            // Building the handler alone makes the bot dial in, as AcceptTcpClient next waits for
            // that connection.
            new IRCHandler(new Config { username = "bsbot", token = "oauth:secret", channel = channel });
            using TcpClient bot = twitch.AcceptTcpClient();
            // A missing reply then fails the test with an IOException after 15 seconds instead of
            // hanging it.
            bot.ReceiveTimeout = 15000;
            StreamReader fromBot = new StreamReader(bot.GetStream());
            StreamWriter toBot = new StreamWriter(bot.GetStream()) { NewLine = "\r\n", AutoFlush = true };
            Assert.Equal("PASS oauth:secret NICK bsbot CAP REQ :twitch.tv/tags JOIN #" + channel, string.Join(" ", Enumerable.Range(0, 4).Select(line => fromBot.ReadLine())));
            // The 001 line makes the stub raise OnConnected, and the JOIN carrying the bot's own
            // nick raises OnJoinedChannel, which the log check further down relies on.
            toBot.WriteLine(":tmi.twitch.tv 001 bsbot :Welcome, GLHF!");
            toBot.WriteLine(":bsbot!bsbot@tmi JOIN #" + channel);

            string answer = "PRIVMSG #" + channel + " :";
            void Say(string nick, string tags, string message)
            {
                // The tags set the sender's roles as the stub parses them: mod=1 marks a
                // moderator, and "broadcaster/" inside the badges marks the broadcaster.
                toBot.WriteLine("@" + tags + " :" + nick + "!" + nick + "@tmi PRIVMSG #" + channel + " :" + message);
            }

            // BeatSaver is not up yet
            Say("viewer", "mod=0", "!bsr 999-999");
            Assert.Equal(answer + "Couldn't find a song matching \"999-999\"", fromBot.ReadLine());
            BeatSaverServer.Start("http://127.0.0.1:8090/");
            Say("viewer", "mod=0;subscriber=1", "!bsr 811-535");
            // A key of digits and dashes is fetched from the detail route, now that the server is
            // up.
            Assert.Equal(answer + "Crystal Rain (811-535) requested by viewer added to the queue", fromBot.ReadLine());
            Assert.True(Logged("Connected to Twitch Channel: " + channel) && Logged("Joined"));
            // A mixed-case search still matches, since the stub compares song names
            // case-insensitively.
            Say("viewer", "mod=0", "!bsr don't LOOK");
            Assert.Equal(answer + "Don't Look Back (1204-871) requested by viewer added to the queue", fromBot.ReadLine());

            // The queue is now [Crystal Rain, Don't Look Back], so the moderator's !next drops
            // Crystal Rain and the broadcaster's !next empties it.
            Say("moddy", "badges=moderator/1;mod=1", "!next");
            Assert.Equal(answer + "Next song: Don't Look Back (1204-871) requested by viewer", fromBot.ReadLine());
            Say("streamer", "badges=broadcaster/1;mod=0", "!next");
            Assert.Equal(answer + "The queue is empty", fromBot.ReadLine());
            // Neither is answered, so the next line answers the request after them
            Say("viewer", "mod=0", "!next");
            // The viewer's !next lacks both roles, and "!bsr" lacks the prefix's trailing space,
            // so both fall through with no reply.
            Say("viewer", "mod=0", "!bsr");
            Say("viewer", "mod=0", "!bsr polka");
            Assert.Equal(answer + "Couldn't find a song matching \"polka\"", fromBot.ReadLine());

            // Only the two found songs were stored, and the failed requests left no rows. ORDER BY
            // compares strings, so "1204-871" comes before "811-535".
            Assert.Equal("1204-871 Don't Look Back viewer,811-535 Crystal Rain viewer", MySqlHelper.ExecuteScalar(Environment.GetEnvironmentVariable("BSB_DB"), "SELECT GROUP_CONCAT(songKey, ' ', songName, ' ', songRequestedBy ORDER BY songKey) FROM REQUESTS WHERE songStreamerChannel = '" + channel + "'"));
        }

        [Fact]
        public void VersionCheckAndRequestHistoryReadTheDatabase()
        {
            DBConnection db = new DBConnection();
            // With a 1.7.0 row checkVersion reports true, and getDownloadURL ends with the file
            // name after /downloads/; with a 1.6.2 row it reports false.
            db.runInsert("DELETE FROM VERSION; INSERT INTO VERSION VALUES ('1.7.0', 'v1.7.0.zip');");
            Assert.True(db.checkVersion());
            Assert.EndsWith("/downloads/v1.7.0.zip", db.getDownloadURL());
            db.runInsert("DELETE FROM VERSION; INSERT INTO VERSION VALUES ('1.6.2', 'v1.6.2.zip');");
            Assert.False(db.checkVersion());

            string channel = "history" + DateTime.Now.Ticks;
            db.runInsert(db.returnQuery("5-55", "First", "uploader", "viewer", channel));
            db.runInsert(db.returnQuery("6-66", "Second", "uploader", "viewer", channel));
            // runQuery is expected to log the selected rows, which Logged then finds by their
            // keys.
            db.runQuery("SELECT * FROM REQUESTS WHERE songStreamerChannel = '" + channel + "'");
            Assert.True(Logged("5-55") && Logged("6-66"));
        }
    }
}
