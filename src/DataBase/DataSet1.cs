using System.Data;

namespace VelocimetrADV.DataBase
{
    /// <summary>
    /// The program's typed dataset; no tables are known yet.
    /// </summary>
    public class DataSet1 : DataSet
    {
        public DataSet1()
        {
            DataSetName = "DataSet1";
        }
    }
}
