/*
 * Connects the ORM to MySQL by opening MySqlConnection objects, wrapping them in the provider's
 * Connection type and handing out a MySQLStmtBuilder for SQL generation. It also registers which
 * MySQL column type stores each .NET type. Version numbers and counter ranges both come from the
 * NN_NextValue stored procedure. That procedure is called with a counter name and a cache size,
 * and its result is read back through the third parameter, which is an output parameter.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Xml;

using MySql.Data;
using MySql.Data.MySqlClient;

using Nolics.ORMapper.Base;
using Nolics.ORMapper.DataProviders;


namespace NNMySQLProvider
{
    [SQLProviderGuid("213FFF1A-8AEE-42c6-9A97-4F07F5FEAD3F")]
    public class MySQLProvider : SQLDataProvider
    {
        public MySQLProvider(string name) : base(name) { }

        /// <summary>
        /// Both upgrade options start as false unless set through these properties.
        /// </summary>
        bool noProcedures = false;
        [System.ComponentModel.Category("Upgrade")]
        public bool NoProcedures
        {
            get { return noProcedures; }
            set { noProcedures = value; }
        }

        bool constraints = false;
        [System.ComponentModel.Category("Upgrade")]
        public bool Constraints
        {
            get { return constraints; }
            set { constraints = value; }
        }

        /// <summary>
        /// String is registered twice. The length-bounded varchar map accepts only fields with a
        /// declared length from 1 to 32000, while the longtext map carries no length check. Guid is
        /// kept as varchar text, bool as tinyint, and XmlReader values as longtext.
        /// </summary>
        protected override void FillTypeMap()
        {
            TypeMaps.Add(new SQLTypeMap("smallint", typeof(System.Int16), System.Data.DbType.Int16));
            TypeMaps.Add(new SQLTypeMap("int", typeof(System.Int32), System.Data.DbType.Int32));
            TypeMaps.Add(new SQLTypeMap("bigint", typeof(System.Int64), System.Data.DbType.Int64));
            TypeMaps.Add(new SQLTypeMap("double", typeof(System.Double), System.Data.DbType.Double));
            TypeMaps.Add(new SQLTypeMap("datetime", typeof(System.DateTime), System.Data.DbType.DateTime));
            TypeMaps.Add(new SQLTypeMapMySQLGuid("varchar", typeof(System.Guid), System.Data.DbType.Guid));
            TypeMaps.Add(new SQLTypeMapMySQLWithLength("varchar", typeof(string), System.Data.DbType.String, 32000));
            TypeMaps.Add(new SQLTypeMap("longtext", typeof(string), System.Data.DbType.String));
            TypeMaps.Add(new SQLTypeMap("tinyint", typeof(System.Boolean), System.Data.DbType.Boolean));
            TypeMaps.Add(new SQLTypeMapForDecimal("decimal", typeof(decimal), System.Data.DbType.Decimal));
            TypeMaps.Add(new SQLTypeMap("longblob", typeof(byte[]), System.Data.DbType.Binary));
            TypeMaps.Add(new SQLTypeMap("longtext", typeof(System.Xml.XmlReader), System.Data.DbType.String));
        }

        /// <summary>
        /// Starts a transaction on the caller's connection and, inside it, draws the next value of
        /// the VERSION counter with a cache size of 1. The transaction is not committed here, so
        /// ending it falls to the caller.
        /// </summary>
        protected override long BeginUpdate(Connection con)
        {
            con.BeginTransaction();
            MySqlCommand c = (MySqlCommand)con.CreateCommand();
            c.CommandText = "NN_NextValue";
            c.Parameters.Add("?P_CounterID", MySqlDbType.VarString).Value = "VERSION";
            c.Parameters.Add("?P_CacheSize", MySqlDbType.Int32).Value = 1;
            c.Parameters.Add("?NextValue", MySqlDbType.Int64).Direction = System.Data.ParameterDirection.Output;
            c.CommandType = System.Data.CommandType.StoredProcedure;
            c.ExecuteNonQuery();
            // Index 2 is the ?NextValue output parameter, the third one added above.
            return Convert.ToInt64(c.Parameters[2].Value);
        }

        protected class MySQLConnection : Connection
        {
            public MySQLConnection(SQLDataProvider provider, DbConnection con) : base(provider, con) { }
        }

        /// <summary>
        /// The MySQL connection is opened before wrapping, so the returned Connection is ready for
        /// commands.
        /// </summary>
        protected override Connection newConnection(string connectionString)
        {
            MySqlConnection con = new MySqlConnection(connectionString);
            con.Open();
            return new MySQLConnection(this, con);
        }


        public override SQLBlockBuilder GetSQLBuilder()
        {
            return new MySQLStmtBuilder(this, GetConnection());
        }


        public override object GetResultValue(IDataReader rd, int pos, Type resultType)
        {
            return base.GetResultValue(rd, pos, resultType);
        }



        /// <summary>
        /// Reserves a block of cacheSize values from the named counter in a transaction that is
        /// committed before the finally block releases the connection. For example, a procedure
        /// result of 100 with cacheSize 10 gives currentValue 100 and maxValue 110.
        /// </summary>
        public override void GetCounterValues(string counter, int cacheSize, out long currentValue, out long maxValue)
        {
            Connection con = null;
            try
            {
                con = GetConnection();
                con.BeginTransaction();
                MySqlCommand c = (MySqlCommand)con.CreateCommand();
                c.CommandText = "NN_NextValue";
                c.Parameters.Add("?P_CounterID", MySqlDbType.VarString).Value = counter;
                c.Parameters.Add("?P_CacheSize", MySqlDbType.Int32).Value = cacheSize;
                c.Parameters.Add("?NextValue", MySqlDbType.Int64).Direction = System.Data.ParameterDirection.Output;
                c.CommandType = System.Data.CommandType.StoredProcedure;
                currentValue = -1;
                maxValue = -1;
                c.ExecuteNonQuery();
                currentValue = Convert.ToInt64(c.Parameters[2].Value);
                maxValue = currentValue + cacheSize;
                con.Commit();
            }
            finally
            {
                // Runs whether the procedure succeeds or throws, so the connection is handed back
                // on both paths.
                ReleaseConnection(con);
            }
        }
    }
}
