using System;
using System.Data;
using System.Net.NetworkInformation;
using System.Reflection;
using MySql.Data;
using MySql.Data.MySqlClient;
using System.Windows;

namespace BeatSaberBot
{
    /// <summary>
    /// Each call opens and closes its own connection. The connection string comes from BSB_DB if
    /// set, else the built-in default, and is read only once, when the type is first used.
    /// </summary>
    class DBConnection
    {
        private readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // URL set to Versions Page if Version is out of date.
        private string downloadURL = "https://downloads.example/bsb_gui/downloads/";
        
        // Normal connection to this values where they allow incoming remote connections from Selected IP Ranges. (Or Global)
        private static readonly string connStr = Environment.GetEnvironmentVariable("BSB_DB") ?? "server=db.example;user=DB_USER;database=BSB_METRICS;port=3306;password=DB_PASSWORD;SslMode=Required";
        
        /// <summary>
        /// Errors are logged and never thrown. The connection is closed in finally whether or not
        /// the query succeeds.
        /// </summary>
        public void runQuery(string query)
        {
            // Set the connection and prepare the query to be executed with this connection.
            MySqlConnection myConnection = new MySqlConnection(connStr);
            MySqlCommand myCommand = new MySqlCommand(query, myConnection);

            try
            {
                // Execute the query.
                logger.Info("Connecting to MySQL...");
                myConnection.Open();
                MySqlDataReader myReader = myCommand.ExecuteReader();
                DataTable myTbl = new DataTable();

                // Create a temporary datatable to capture the results from the database.
                myTbl.Load(myReader);

                // From the result loop through each row.
                foreach (DataRow myRow in myTbl.Rows)
                {
                    // Every result row must have a songKey column. A missing column throws, which
                    // is caught below and ends the loop.
                    logger.Info(myRow["songKey"].ToString());
                }
            }

            catch (Exception e)
            {
                logger.Error(e.ToString());
            }

            finally
            {
                // Close the connection after the request has been processed.
                myConnection.Close();
                logger.Info("Connection Closed.");
            }
        }

        /// <summary>
        /// The statement runs through ExecuteReader and the reader is never read. Failures are only
        /// logged, so the caller cannot tell whether the insert happened.
        /// </summary>
        public void runInsert(string query)
        {
            // Set the connection and prepare the query to be executed with this connection.
            MySqlConnection myConnection = new MySqlConnection(connStr);
            MySqlCommand myCommand = new MySqlCommand(query, myConnection);

            try
            {
                // Execute the query.
                logger.Info("Connecting to MySQL...");
                myConnection.Open();
                MySqlDataReader myReader = myCommand.ExecuteReader();
            }

            catch (Exception e)
            {
                logger.Error(e.ToString());
            }

            finally
            {
                // Close the connection after the request has been processed.
                myConnection.Close();
                logger.Info("Connection Closed.");
            }
        }

        /// <summary>
        /// Returns true only when the stored version is newer than the built-in one. Any exception
        /// falls through to false, the same answer as up to date.
        /// </summary>
        public bool checkVersion()
        {
            string version_query = "SELECT * FROM VERSION;";

            // Set the connection and prepare the query to be executed with this connection.
            MySqlConnection myConnection = new MySqlConnection(connStr);
            MySqlCommand myCommand = new MySqlCommand(version_query, myConnection);

            try
            {
                // Execute the query.
                logger.Info("Connecting to MySQL...");
                myConnection.Open();
                MySqlDataReader myReader = myCommand.ExecuteReader();
                DataTable myTbl = new DataTable();

                Version currentVersion = null;
                Version newVersion = null;
                // Create a temporary datatable to capture the results from the database.
                myTbl.Load(myReader);
                // If there are several rows, the last row's newVersion is the one compared.
                foreach(DataRow myRow in myTbl.Rows)
                {
                    currentVersion = new Version("1.6.2");
                    newVersion = new Version(myRow["newVersion"].ToString());
                    downloadURL += myRow["downloadSuffix"].ToString();
                }

                // Version compares each component as a number, so 1.10.0 is newer than 1.6.2, even
                // though the string "1.10.0" sorts before "1.6.2".
                if(newVersion.CompareTo(currentVersion) > 0)
                {
                    // Returning inside try still runs finally, so the connection is closed.
                    return true;
                }
            }

            catch (Exception e)
            {
                logger.Error(e.ToString());
            }

            finally
            {
                // Close the connection after the request has been processed.
                myConnection.Close();
                logger.Info("Connection Closed.");
            }

            return false;
        }

        /// <summary>
        /// Only builds the statement text; running it is left to the caller. A null argument
        /// becomes an empty string between its quotes. The "s" format is local time as
        /// yyyy-MM-ddTHH:mm:ss with no offset.
        /// </summary>
        public string returnQuery(string id, string songName, string uploader, string requestedBy, string channel)
        {
            // Manual SQL Query Generation.
            return "INSERT INTO REQUESTS (songKey, songName, songUploader, songRequestedBy, songStreamerChannel, songRequestDate) VALUES (\""+ Escape(id) +"\",\"" + Escape(songName) + "\",\"" + Escape(uploader) + "\",\"" + Escape(requestedBy) + "\",\"" + Escape(channel) + "\",\"" + DateTime.Now.ToString("s") + "\");";
        }

        private static string Escape(string value)
        {
            // Escapes quote and backslash characters before the value is placed between double
            // quotes.
            return value == null ? null : MySqlHelper.EscapeString(value);
        }

        /// <summary>
        /// The suffix is included only after checkVersion has read at least one row.
        /// </summary>
        public string getDownloadURL()
        {
            return this.downloadURL;
        }
    }
}
