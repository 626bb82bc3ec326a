// Stand-in for TwitchLib.Client: the members BeatSaberBot calls, speaking Twitch's IRC chat over TCP.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using TwitchLib.Client.Events;
using TwitchLib.Client.Models;

namespace TwitchLib.Client.Models
{
    public class ConnectionCredentials
    {
        public string TwitchUsername, TwitchOAuth;

        public ConnectionCredentials(string username, string token)
        {
            TwitchUsername = username;
            TwitchOAuth = token;
        }
    }

    public class ChatMessage
    {
        public string Message, DisplayName, Username;
        public bool IsBroadcaster, IsModerator, IsSubscriber;
    }
}

namespace TwitchLib.Client.Events
{
    public class OnConnectedArgs : EventArgs
    {
        public string AutoJoinChannel;
    }

    public class OnJoinedChannelArgs : EventArgs
    {
    }

    public class OnMessageReceivedArgs : EventArgs
    {
        public ChatMessage ChatMessage;
    }
}

namespace TwitchLib.Client
{
    public class TwitchClient
    {
        private ConnectionCredentials credentials;
        private string channel;
        private StreamWriter writer;

        public event EventHandler<OnConnectedArgs> OnConnected;
        public event EventHandler<OnJoinedChannelArgs> OnJoinedChannel;
        public event EventHandler<OnMessageReceivedArgs> OnMessageReceived;

        public void Initialize(ConnectionCredentials credentials, string channel)
        {
            this.credentials = credentials;
            this.channel = channel;
        }

        public void Connect()
        {
            // TwitchLib itself connects over a WebSocket by default and reads no TWITCH_IRC
            // variable; this stub opens plain TCP to the host:port in that variable, or to
            // irc.chat.twitch.tv:6667 when it is unset.
            string[] server = (Environment.GetEnvironmentVariable("TWITCH_IRC") ?? "irc.chat.twitch.tv:6667").Split(':');
            NetworkStream stream = new TcpClient(server[0], int.Parse(server[1])).GetStream();
            writer = new StreamWriter(stream) { NewLine = "\r\n", AutoFlush = true };
            Send("PASS " + credentials.TwitchOAuth);
            Send("NICK " + credentials.TwitchUsername);
            Send("CAP REQ :twitch.tv/tags");
            Send("JOIN #" + channel);
            new Thread(() => Read(new StreamReader(stream))) { IsBackground = true }.Start();
        }

        public void SendMessage(string channel, string text)
        {
            Send("PRIVMSG #" + channel + " :" + text);
        }

        private void Send(string line)
        {
            lock (writer)
            {
                writer.WriteLine(line);
            }
        }

        private void Read(StreamReader reader)
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // [@tags ][:nick!user@host ]COMMAND[ params][ :text]
                Match parts = Regex.Match(line, "^(@(\\S*) )?(:([^! ]*)\\S* )?(\\S+)[^:]*:?(.*)");
                string tags = ";" + parts.Groups[2].Value + ";";
                string nick = parts.Groups[4].Value;
                string command = parts.Groups[5].Value;
                if (command == "PING")
                {
                    Send("PONG :" + parts.Groups[6].Value);
                }
                else if (command == "001")
                {
                    OnConnected?.Invoke(this, new OnConnectedArgs { AutoJoinChannel = channel });
                }
                else if (command == "JOIN" && nick == credentials.TwitchUsername.ToLower())
                {
                    OnJoinedChannel?.Invoke(this, new OnJoinedChannelArgs());
                }
                else if (command == "PRIVMSG")
                {
                    OnMessageReceived?.Invoke(this, new OnMessageReceivedArgs { ChatMessage = new ChatMessage
                    {
                        Message = parts.Groups[6].Value,
                        DisplayName = Regex.Match(tags, ";display-name=([^;]*)").Groups[1].Value,
                        Username = nick,
                        IsBroadcaster = tags.Contains("broadcaster/"),
                        IsModerator = tags.Contains(";mod=1;"),
                        IsSubscriber = tags.Contains(";subscriber=1;")
                    } });
                }
            }
        }
    }
}
