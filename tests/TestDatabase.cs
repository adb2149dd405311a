/*
 * Sets up the databases the tests run in. Create drops and recreates a database and returns a
 * connection string for it. Scalar runs one command on a borrowed provider connection.
 * DefineSchema runs the provider's schema statements.
 */
using System;
using MySql.Data.MySqlClient;
using Nolics.ORMapper.DataProviders;

namespace NNMySQLProvider.Tests
{
    /// <summary>
    /// A fresh database for each test on the server that NNMYSQL_CONNECTION names.
    /// </summary>
    static class TestDatabase
    {
        public static string Create(string database)
        {
            // Falls back to a local server with fixed credentials when the environment variable is
            // unset.
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder(
                Environment.GetEnvironmentVariable("NNMYSQL_CONNECTION") ?? "Server=127.0.0.1;Port=3306;User ID=nnprovider;Password=nnprovider;Database=nnprovider");
            // Cleared so the connection opens without selecting a database, which may not exist
            // yet; the drop and create then run as one command.
            builder.Database = "";
            using (MySqlConnection con = new MySqlConnection(builder.ConnectionString))
            {
                con.Open();
                MySqlCommand cmd = con.CreateCommand();
                cmd.CommandText = "drop database if exists `" + database + "`; create database `" + database + "`";
                cmd.ExecuteNonQuery();
            }
            builder.Database = database;
            return builder.ConnectionString;
        }

        public static object Scalar(SQLDataProvider provider, string sql)
        {
            // Released in finally, so a failing statement still returns the connection to the
            // provider.
            Connection con = provider.GetConnection();
            try
            {
                MySqlCommand cmd = (MySqlCommand)con.CreateCommand();
                cmd.CommandText = sql;
                return cmd.ExecuteScalar();
            }
            finally
            {
                provider.ReleaseConnection(con);
            }
        }

        public static void DefineSchema(SQLDataProvider provider)
        {
            using (SQLBlockBuilder builder = provider.GetSQLBuilder())
            {
                // DefineSchema only queues statements and Execute runs them; its boolean result is
                // ignored here.
                builder.DefineSchema();
                builder.Execute();
            }
        }
    }
}
