/*
 * Carries the Twitch login, token and channel from the window to IRCHandler.
 */
namespace BeatSaberBot
{
    class Config
    {
        public string username;
        public string token;
        public string channel;
    }
}
