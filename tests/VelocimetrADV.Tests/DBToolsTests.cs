/*
 * Tests DBTools: how its connection string is composed from server, database, user and password
 * and wrapped in Entity Framework form, the lazily created data set on the shared Instance,
 * creating the database file in the folder named by SQLSERVER_DATA, and writing the container
 * entry to the application's configuration file. The last two use the real file system and
 * configuration, so they need that environment to be present.
 */
using System;
using System.Configuration;
using System.Data.Common;
using System.IO;
using VelocimetrADV.DataBase;
using Xunit;

namespace VelocimetrADV.Tests
{
    public class DBToolsTests
    {
        [Fact]
        public void ConnectionStringIsBuiltFromTheFourFields()
        {
            // A fresh instance is checked on its default fields first; the four setters then
            // change the matching parts of the composed string.
            DBTools tools = new DBTools();
            Assert.Contains("data source=(local);initial catalog=VelocimetrADV;integrated security=false;User ID=sa;Password=;", tools.ConnectionString);
            tools.ServerName = "serwer";
            tools.DatabaseName = "pomiary";
            tools.User = "jan";
            tools.Password = "tajne";
            Assert.Contains("data source=serwer;initial catalog=pomiary;integrated security=false;User ID=jan;Password=tajne;", tools.ConnectionString);
            // Parsing the whole string as key/value pairs shows the composed part nested under
            // "provider connection string", with MultipleActiveResultSets and App appended, so the
            // full value is an Entity Framework string.
            DbConnectionStringBuilder entity = new DbConnectionStringBuilder();
            entity.ConnectionString = tools.ConnectionString;
            Assert.Equal("data source=serwer;initial catalog=pomiary;integrated security=false;User ID=jan;Password=tajne;MultipleActiveResultSets=True;App=EntityFramework", entity["provider connection string"]);
            // Assigning a plain string does not make the getter return it; reading back still
            // gives the metadata form.
            tools.ConnectionString = "inny";
            Assert.StartsWith("metadata=res://", tools.ConnectionString);
        }

        [Fact]
        public void MyDataSetIsCreatedOnFirstReadAndAnewAfterNull()
        {
            DBTools tools = DBTools.Instance;
            DataSet1 first = tools.MyDataSet;
            Assert.Equal("DataSet1", first.DataSetName);
            Assert.Same(first, tools.MyDataSet);
            // Setting null drops the cached data set, so the next read builds a new one.
            tools.MyDataSet = null;
            Assert.NotSame(first, tools.MyDataSet);
        }

        [Fact]
        public void CreateDataBaseOpensTheConfiguredDatabase()
        {
            DBTools.Instance.CreateDataBase();
            Assert.True(File.Exists(Path.Combine(Environment.GetEnvironmentVariable("SQLSERVER_DATA"), "VelocimetrADV2.sqlite")));
        }

        [Fact]
        public void SaveConnectStringAddsTheContainerEntryOrOverwritesIt()
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            string original = config.ConnectionStrings.ConnectionStrings["VelocimetrADVContainer"].ConnectionString;
            // Removing the entry and saving first makes the first SaveConnectString call take the
            // add path; the second call overwrites that entry and also restores the original value
            // for later runs.
            config.ConnectionStrings.ConnectionStrings.Remove("VelocimetrADVContainer");
            config.Save(ConfigurationSaveMode.Modified);

            foreach (string connectString in new[] { "data source=serwer;initial catalog=pomiary", original })
            {
                Assert.True(DBTools.Instance.SaveConnectString(connectString));
                // Reopening reads the file as SaveConnectString left it, not the copy loaded
                // before the call.
                config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                Assert.Equal(connectString, config.ConnectionStrings.ConnectionStrings["VelocimetrADVContainer"].ConnectionString);
            }
        }
    }
}
