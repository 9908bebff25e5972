using System.Configuration;
using VelocimetrADV.DataBase;
using Xunit;

namespace VelocimetrADV.Tests
{
    public class DBToolsTests
    {
        [Fact]
        public void ConnectionStringIsBuiltFromTheFourFields()
        {
            DBTools tools = new DBTools();
            Assert.Contains("data source=(local);initial catalog=VelocimetrADV;integrated security=false;User ID=sa;Password=;", tools.ConnectionString);
            tools.ServerName = "serwer";
            tools.DatabaseName = "pomiary";
            tools.User = "jan";
            tools.Password = "tajne";
            Assert.Contains("data source=serwer;initial catalog=pomiary;integrated security=false;User ID=jan;Password=tajne;", tools.ConnectionString);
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
            tools.MyDataSet = null;
            Assert.NotSame(first, tools.MyDataSet);
        }
    }
}
