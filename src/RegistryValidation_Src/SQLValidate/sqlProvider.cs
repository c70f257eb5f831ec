/*
 * Asks a SQL Server instance for its product version and writes "version|flag" to a temp file,
 * where the flag is 0 below version 10.5 and 1 otherwise. validateProductVersion calls
 * getProductVersion, which opens the shared _conn through connectDB and closes it after the query.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace SQLValidate
{
    public class sqlProvider
    {
        private SqlConnection _conn;
        private string _server;
        private string _user;
        private string _password;

        public sqlProvider(string server, string user, string password)
        {
            _server = server;
            _user = user;
            _password = password;
        }

        public void validateProductVersion()
        {
            string result = "1";
            string strproductversion = getProductVersion();

            int major = 0;
            int minor = 0;

            // Connection or query failures come back as an empty string, so in that case no file
            // is written.
            if (strproductversion != null && strproductversion != "")
            {
                string[] versionParts = strproductversion.Split(new[] { "." }, StringSplitOptions.None);
                
                // Example: "10.0.6000.29" gives major 10, minor 0, so result becomes "0";
                // "13.0.5026.0" keeps "1".
                major = int.Parse(versionParts[0]);
                minor = int.Parse(versionParts[1]);

                if (major < 10)
                {
                    result = "0";
                }
                else if (major == 10 && minor < 5)
                {
                    result = "0";
                }

                // Overwrites any earlier file; for example "10.50.4000.0" writes "10.50.4000.0|1",
                // since minor 50 is not below 5.
                File.WriteAllText(Program.Globals.rutaApp + "SQLProductVersionResult.tmp", strproductversion + "|" + result);
            }
        }

        private string getProductVersion()
        {
            string queryString = "SELECT SERVERPROPERTY('productversion')";
            string strresult = string.Empty;
            try
            {
                if (!connectDB()) return strresult;
                // A timeout of 0 waits with no limit; a result that cannot be cast to string
                // throws and is caught below.
                strresult = (string)new SqlCommand(queryString, _conn) { CommandType = CommandType.Text, CommandTimeout = 0 }.ExecuteScalar();
                _conn.Close();
                return strresult;
            }
            catch (Exception)
            {
                return strresult;
            }
        }

        private bool connectDB()
        {
            try
            {
                // An already open connection is reused instead of opening a new one.
                if (_conn != null && _conn.State == ConnectionState.Open)
                {
                    return true;
                }

                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                builder.DataSource = _server;
                // Uses SQL authentication against master.
                builder.InitialCatalog = "master";
                builder.UserID = _user;
                builder.Password = _password;

                _conn = new SqlConnection();
                _conn.ConnectionString = builder.ConnectionString;
                _conn.Open();

                return true;
            }
            catch (Exception)
            {
                // Any failure while building or opening the connection reports false, so
                // getProductVersion returns empty.
                return false;
            }
        }
    }
}
