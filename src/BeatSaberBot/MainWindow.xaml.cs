/*
 * Sets up log4net from the application config, asks the database whether a newer version exists
 * and shows its download URL if so. Connect builds a Config from the three input boxes and hands
 * it to a new IRCHandler.
 */
using log4net.Config;
using System.Windows;

namespace BeatSaberBot
{
    public partial class MainWindow : Window
    {
        private IRCHandler ircHandler;

        public MainWindow()
        {
            // Log to BeatSaberBot.log as App.config sets it up
            XmlConfigurator.Configure();
            InitializeComponent();

            DBConnection dbConnection = new DBConnection();
            if (dbConnection.checkVersion())
            {
                MessageBox.Show("A new version is available at " + dbConnection.getDownloadURL());
            }
        }

        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            // The token comes from a password box, and each click replaces the stored handler with
            // a new one.
            ircHandler = new IRCHandler(new Config { username = usernameBox.Text, token = tokenBox.Password, channel = channelBox.Text });
        }
    }
}
