/*
 * Connects a bot to one Twitch channel's chat and hands each received chat message to a
 * BeatSaberBotFunc built around the same client. The constructor does all the setup: it copies the
 * credentials from the config, initializes the client for the channel, creates the bot functions,
 * attaches the event handlers and only then connects, so events from the connection reach the
 * handlers.
 */
using System;
using System.Reflection;
using System.IO.Compression;
using TwitchLib.Client;
using TwitchLib.Client.Events;
using TwitchLib.Client.Models;

namespace BeatSaberBot
{
    class IRCHandler
    {
        // private member vars
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private TwitchClient client;
        private BeatSaberBotFunc bsf;
        private string username;
        private string token;
        private string channel;

        public IRCHandler(Config config)
        {
            username = config.username;
            token = config.token;
            channel = config.channel;
            //create credentials
            // token supplied with "oauth:code"
            try
            {
                ConnectionCredentials credentials = new ConnectionCredentials(username, token);

                client = new TwitchClient();
                client.Initialize(credentials, channel);

                // create new instance of bsbfunc service
                bsf = new BeatSaberBotFunc(client, config);

                client.OnJoinedChannel += OnJoinedChannel;
                client.OnMessageReceived += OnMessageReceived;
                client.OnConnected += Client_OnConnected;

                client.Connect();
            }
            catch (Exception ex)
            {
                // Setup failures are only logged by message, so client or bsf can stay null, and
                // the getters below then return null.
                logger.Error(ex.Message);
            }
        }

        private void Client_OnConnected(object sender, OnConnectedArgs e)
        {
            logger.Info($"Connected to Twitch Channel: {e.AutoJoinChannel}");
        }

        private void OnJoinedChannel(object sender, OnJoinedChannelArgs e)
        {
            logger.Info("Beat Saber Queue Bot Joined!");
        }

        private void OnMessageReceived(object sender, OnMessageReceivedArgs e)
        {
            logger.Debug("Processing Twitch Message: " + e.ChatMessage.DisplayName + " -- " + e.ChatMessage.Message);
            // Roles are set once per message, before the text is passed on, so they match the
            // sender of that message.
            bsf.SetUserRoles(e.ChatMessage.IsBroadcaster, e.ChatMessage.IsModerator, e.ChatMessage.IsSubscriber, e.ChatMessage.Username);
            bsf.ProcessMessageRecievedAsync(e.ChatMessage.Message, false);
            logger.Debug("Twitch Message Processed");
        }

        public TwitchClient GetClient()
        {
            return client;
        }

        public BeatSaberBotFunc GetBotFunctions()
        {
            return bsf;
        }
    }
}
