/*
 * Keeps the application's SQL Server connection settings in one lazily created shared instance and
 * builds Entity Framework connection strings from them. The constructor reads one named connection
 * string from the application configuration, and CreateDataBase opens a connection with it. The
 * server, database, user and password properties are substituted into a template each time
 * ConnectionString is read. GetDBConnection lets the user choose connection parameters in a dialog
 * and lists the tables on the chosen server. SaveConnectString writes a given string into the
 * executable's configuration file under a fixed name. A typed DataSet is also kept for later use.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Windows.Forms;
using Microsoft.Data.ConnectionUI;


namespace VelocimetrADV.DataBase
{
    public sealed class DBTools
    {

#region Deklaracja zmiennych formatujących system połączeń do MS SQL

        /// <summary>
        /// Pattern for constructing on the fly SQL Connection strings to DBServer
        /// </summary>
        const String CONNECTIONSTRING_TEMPLATE = @"metadata=res://*/DataBase.DataBaseModel.csdl|res://*/DataBase.DataBaseModel.ssdl|res://*/DataBase.DataBaseModel.msl;provider=System.Data.SqlClient;provider connection string=""data source=<servername>;initial catalog=<databasename>;integrated security=false;User ID=<user>;Password=<password>;MultipleActiveResultSets=True;App=EntityFramework""";

        /// <summary>
        /// Dataset from database. Store the data for next usage.
        /// </summary>
        private DataSet1 myDataSet;
        /// <summary>
        /// The getter never returns null: a null stored through the setter is replaced by a new
        /// DataSet1 on the next read.
        /// </summary>
        public DataSet1 MyDataSet
        {
          get
            {
                if (myDataSet == null)
                {
                    myDataSet = new DataSet1();
                }
                return myDataSet ;
            }
          set { myDataSet = value; }
        }
        

        /// <summary>
        /// Name of SQL Server with database instance. Defaulted to (local)
        /// </summary>
        private string _serverName = "(local)";

        /// <summary>
        /// Name of database in DBServer.
        /// </summary>
        private string _databaseName = "VelocimetrADV";

        /// <summary>
        /// User name to access database server. Defaulted to sa
        /// </summary>
        private string _user = "sa";

        /// <summary>
        /// Password to database server. Defaulted to empty user password.
        /// </summary>
        private string _password = "";

        /// <summary>
        /// Connection to SQL Server with database instance.
        /// </summary>
        private string _connectionString = string.Empty;


        /// <summary>
        /// Filled by the constructor from the application configuration and read only by
        /// CreateDataBase; it is separate from _connectionString, which is built from the template.
        /// </summary>
        private string connectString;

       #endregion 

        #region  Konstruktor i obsługa singletona
        /// <summary>
        /// If the named entry is missing, the ConnectionStrings indexer returns null and reading
        /// ConnectionString throws, so no instance can be created.
        /// </summary>
        public DBTools()
        {
            connectString = ConfigurationManager.ConnectionStrings["VelocimetrADV.Properties.Settings.VelocimetrADV2ConnectionString"].ConnectionString;
        }

        //Singleton
        private static DBTools instance = null;
        private static readonly object padlock = new object();
        /// <summary>
        /// The null check and the creation both run under padlock, so concurrent first reads build
        /// only one DBTools. The constructor is public, so other instances can still be made
        /// directly.
        /// </summary>
        public static DBTools Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new DBTools();
                    }
                    return instance;
                } 
            }
        }
        #endregion
        
        /// <summary>
        /// Only opens a SqlConnection on the string read by the constructor and sends no SQL; a
        /// failed open throws to the caller.
        /// </summary>
        public void CreateDataBase()
        {


            SqlConnection _sqlConnection = new SqlConnection(connectString);
            _sqlConnection.Open();

        }//end of CreateDataBase()

        #region Refaktoryzacja do nowego formatu przechowywania konfiguracji połączen do MS SQL
        public string ServerName
        {
            get
            {
                return _serverName;
            }
            set
            {
                _serverName = value;
            }
        }
        public string DatabaseName
        {
            get
            {
                return _databaseName;
            }
            set
            {
                _databaseName = value;
            }
        }
        public string User
        {
            get
            {
                return _user;
            }
            set
            {
                _user = value;
            }
        }
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
            }
        }

        /// <summary>
        /// Every read rebuilds _connectionString from the four fields, so a value assigned through
        /// the setter is overwritten on the next read.
        /// </summary>
        public string ConnectionString { get { UpdateConnectionString(); return _connectionString; } set { _connectionString = value; } }
        /// <summary>
        /// An empty server, database or user name leaves its placeholder in the result. With the defaults
        /// the inner part reads "data source=(local);initial catalog=VelocimetrADV;User ID=sa;...".
        /// </summary>
        private void UpdateConnectionString()
        {
            var connectionString = CONNECTIONSTRING_TEMPLATE;
            // Each Replace fills one placeholder; for example, _serverName "SRV1" turns "data
            // source=<servername>" into "data source=SRV1".
            if (!string.IsNullOrEmpty(_serverName))
                connectionString = connectionString.Replace("<servername>", _serverName);
            if (!string.IsNullOrEmpty(_databaseName))
                connectionString = connectionString.Replace("<databasename>", _databaseName);
            if (!string.IsNullOrEmpty(_user))
                connectionString = connectionString.Replace("<user>", _user);
            // The password is tested only against null, so any non-null value replaces <password>;
            // null leaves the placeholder in place.
            if (_password != null)
                connectionString = connectionString.Replace("<password>", _password);
            _connectionString = connectionString;
        }
        #endregion

   

        #region Testowanie konfiguracji połączenia do MS SQL
        /// <summary>
        /// The newDataBase flag changes only the dialog caption, because both branches set the same
        /// starting connection string.
        /// </summary>
        public void GetDBConnection(Boolean newDataBase)
        {
            string myConnectionString = ConfigurationManager.ConnectionStrings["VelocimetrADVContainer"].ToString();


            MessageBox.Show(myConnectionString);

            DataConnectionDialog dialog = new DataConnectionDialog();
            DataConnectionConfiguration dccConfig = new DataConnectionConfiguration(null);
            // Pairs with SaveConfiguration at the end of the method, which runs after the dialog
            // closes, whatever the user chose.
            dccConfig.LoadConfiguration(dialog);

            if (newDataBase)
            {
                dialog.Title = "Parametry dostępu do bazy danych - Tworzenie nowej bazy";
                dialog.Text = "Parametry dostępu do bazy danych - Tworzenie nowej bazy";
                // The starting string points at the master catalog on this machine's name, so the
                // dialog opens at server level rather than on an application database.
                dialog.ConnectionString = "data source=" + SystemInformation.ComputerName + ";initial catalog=master;" + @"integrated security=false;User ID=sa;Password=;MultipleActiveResultSets=True;";
            }
            else
            {
                dialog.Title = "Parametry dostępu do bazy danych";
                dialog.Text = "Parametry dostępu do bazy danych";
                dialog.ConnectionString = "data source=" + SystemInformation.ComputerName + ";initial catalog=master;" + @"integrated security=false;User ID=sa;Password=;MultipleActiveResultSets=True;";
            }

            if (DataConnectionDialog.Show(dialog) == System.Windows.Forms.DialogResult.OK)
            {
                // connect
                string list = "";
                // This connection uses the string chosen in the dialog, not any stored setting.
                using (SqlConnection connection = new SqlConnection(dialog.ConnectionString))
                {
                    connection.Open();


                    // fetching the list of tables
                    SqlCommand command = new SqlCommand("SELECT * FROM sys.Tables", connection);
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Column 0 of sys.tables is the table name; the names are joined with
                            // " \n", so tables A and B give "A \nB \n".
                            list = list + reader.GetString(0) + " \n";
                        }
                    }

                    MessageBox.Show(list);
                }

            }
            // Save Configuration
            dccConfig.SaveConfiguration(dialog);
        }
        /// <summary>
        /// Adds the VelocimetrADVContainer entry to the executable's configuration file if it is
        /// absent, or replaces its value if it exists. It returns true whenever no exception
        /// occurs; a failed save, for example without write access to the file, throws instead.
        /// </summary>
        public bool SaveConnectString(String connectString)
        {

            // Get the application configuration file.
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            // Save the connection string.
            if (config.ConnectionStrings.ConnectionStrings["VelocimetrADVContainer"] == null)
            {
                config.ConnectionStrings.ConnectionStrings.Add(new ConnectionStringSettings(
                    "VelocimetrADVContainer", connectString));
            }
            else
            {
                ConnectionStringSettings connString = config.ConnectionStrings.ConnectionStrings["VelocimetrADVContainer"];
                connString.ConnectionString = connectString;

            }

            // Save the configuration file.
            config.Save(ConfigurationSaveMode.Modified);

            return true;
        }
        #endregion

    }//end of class
}//end of namespace
