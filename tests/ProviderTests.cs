/*
 * Exercises the MySQL provider against a live server. xUnit builds a new instance for every test,
 * so the constructor recreates the nn_provider database and each test starts empty. Some tests
 * only inspect the type maps that turn field attributes into column definitions. Others run schema
 * routines, counters, update versioning and structure readers through the provider, then check the
 * results with direct SQL through TestDatabase.Scalar. Tests that need the counter table or the
 * version routine call TestDatabase.DefineSchema first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.DataProviders;
using Xunit;

namespace NNMySQLProvider.Tests
{
    public class ProviderTests
    {
        /// <summary>
        /// Its connection string is assigned only in the constructor below, once the fresh database
        /// exists.
        /// </summary>
        MySQLProvider provider = new MySQLProvider("test");

        public ProviderTests()
        {
            provider.ConnectionString = TestDatabase.Create("nn_provider");
        }

        [Fact]
        public void ProviderIsFoundByGuidAndConnectsToItsDatabase()
        {
            Type found = null;
            // Scans every type in the provider's assembly for the GUID attribute. If several
            // match, the last one wins; if none does, found stays null and CreateInstance below
            // throws.
            foreach (Type type in typeof(MySQLProvider).Assembly.GetTypes())
            {
                SQLProviderGuidAttribute attribute = (SQLProviderGuidAttribute)Attribute.GetCustomAttribute(type, typeof(SQLProviderGuidAttribute));
                if (attribute != null && attribute.Guid == new Guid("213fff1a-8aee-42c6-9a97-4f07f5fead3f"))
                    found = type;
            }
            // Created through reflection under its own name, then pointed at this test's database
            // by copying the connection string.
            SQLDataProvider host = (SQLDataProvider)Activator.CreateInstance(found, "main");
            host.ConnectionString = provider.ConnectionString;
            using (SQLBlockBuilder builder = host.GetSQLBuilder())
            {
                // Getting the builder leaves its connection open, and the system table's schema
                // resolves to the database named in the connection string.
                Assert.Equal(ConnectionState.Open, ((MySqlConnection)builder.CurrentConnection.GetConnection()).State);
                Assert.Equal("nn_provider", new ObjectName("NN_Counters", NameTypes.SystemTableName, builder).SchemaName);
            }
        }

        [Fact]
        public void FieldTypesMapToMySQLTypes()
        {
            // Strings are declared 4 characters wider than their field length: 100 becomes
            // varchar(104) and 32000 becomes varchar(32004). Lengths 32001 and 0 fall through to
            // longtext. For decimal, only the type name is checked, not its precision.
            Assert.Equal("smallint", Definition(new FieldValueAttribute("F", typeof(short))));
            Assert.Equal("int", Definition(new FieldValueAttribute("F", typeof(int))));
            Assert.Equal("bigint", Definition(new FieldValueAttribute("F", typeof(long))));
            Assert.Equal("double", Definition(new FieldValueAttribute("F", typeof(double))));
            Assert.Equal("datetime", Definition(new FieldValueAttribute("F", typeof(DateTime))));
            Assert.Equal("varchar(39)", Definition(new FieldValueAttribute("F", typeof(Guid))));
            Assert.Equal("varchar(104)", Definition(new StringValueAttribute("F", 100)));
            Assert.Equal("varchar(32004)", Definition(new StringValueAttribute("F", 32000)));
            Assert.Equal("longtext", Definition(new StringValueAttribute("F", 32001)));
            Assert.Equal("longtext", Definition(new StringValueAttribute("F", 0)));
            Assert.Equal("tinyint", Definition(new FieldValueAttribute("F", typeof(bool))));
            Assert.StartsWith("decimal", Definition(new FieldValueAttribute("F", typeof(decimal))));
            Assert.Equal("longblob", Definition(new BinaryValueAttribute("F", 0)));
            Assert.Equal("longtext", Definition(new FieldValueAttribute("F", typeof(System.Xml.XmlReader))));
        }

        [Fact]
        public void ExistingColumnShorterThanFieldIsNotSuitable()
        {
            StringValueAttribute field = new StringValueAttribute("F", 100);
            // A length-100 field maps to varchar(104). A 99-long column is rejected, and one at
            // exactly the padded 104 is accepted.
            SQLTypeMap map = provider.TypeMaps.FindMap(field, true);
            SQLFieldInfo column = new SQLFieldInfo("F", "varchar");
            column.Length = 99;
            Assert.False(map.IsSuitableFor(field, column));
            column.Length = 104;
            Assert.True(map.IsSuitableFor(field, column));
        }

        /// <summary>
        /// Looks up the type map for the field and returns the column type text that map writes for
        /// it.
        /// </summary>
        string Definition(FieldValueAttribute field)
        {
            return provider.TypeMaps.FindMap(field, true).FieldDefinition(field);
        }

        [Fact]
        public void DefineSchemaCreatesRoutinesOnce()
        {
            // After the first definition the version routine reports 0 and exactly two routines
            // exist in the schema. Asking again returns false and queues no statements.
            TestDatabase.DefineSchema(provider);
            Assert.Equal(0L, Convert.ToInt64(TestDatabase.Scalar(provider, "select NN_GetVersion()")));
            Assert.Equal(2L, TestDatabase.Scalar(provider, "select count(*) from information_schema.ROUTINES where ROUTINE_SCHEMA = 'nn_provider'"));
            using (SQLBlockBuilder builder = provider.GetSQLBuilder())
            {
                Assert.False(builder.DefineSchema());
                Assert.Empty(builder.Statements);
            }
        }

        [Fact]
        public void CounterValuesAreReservedInBlocks()
        {
            TestDatabase.DefineSchema(provider);
            TestDatabase.Scalar(provider, "insert into NN_Counters values ('Orders', 100)");
            long current;
            long max;
            // Reserving 10 from a stored 100 hands out 101 up to, but not including, max 111, and
            // stores 110, the last value handed out. The next call therefore starts at 111.
            provider.GetCounterValues("Orders", 10, out current, out max);
            Assert.Equal(101L, current);
            Assert.Equal(111L, max);
            Assert.Equal(110L, TestDatabase.Scalar(provider, "select CounterValue from NN_Counters where CounterID = 'Orders'"));
            provider.GetCounterValues("Orders", 10, out current, out max);
            Assert.Equal(111L, current);
        }

        [Fact]
        public void UnknownCounterThrowsAndReleasesTheConnection()
        {
            TestDatabase.DefineSchema(provider);
            // With a pool of one connection and a 3-second timeout, the second call waits and
            // fails if the failing call kept its connection.
            provider.ConnectionString += ";Max Pool Size=1;Connection Timeout=3";
            long current;
            long max;
            Assert.ThrowsAny<Exception>(delegate() { provider.GetCounterValues("Missing", 10, out current, out max); });
            // VERSION exists once the schema is defined, and its first reservation returns 1.
            provider.GetCounterValues("VERSION", 1, out current, out max);
            Assert.Equal(1L, current);
        }

        [Fact]
        public void CommittedUpdateSetsTheVersion()
        {
            TestDatabase.DefineSchema(provider);
            long version;
            // StartUpdate hands out the next version, which NN_GetVersion reports only after
            // Commit. Releasing the second connection without committing leaves the stored version
            // at 1.
            Connection con = provider.StartUpdate(out version);
            con.Commit();
            provider.ReleaseConnection(con);
            Assert.Equal(1L, version);
            Assert.Equal(version, Convert.ToInt64(TestDatabase.Scalar(provider, "select NN_GetVersion()")));

            con = provider.StartUpdate(out version);
            provider.ReleaseConnection(con);
            Assert.Equal(2L, version);
            Assert.Equal(1L, Convert.ToInt64(TestDatabase.Scalar(provider, "select NN_GetVersion()")));
        }

        [Fact]
        public void StructureIsReadFromTheDatabase()
        {
            TestDatabase.Scalar(provider, "create table T (Id int primary key, Name varchar(20), Amount decimal(10,2), Notes longtext)");
            TestDatabase.Scalar(provider, "create view V as select Id from T");
            using (SQLBlockBuilder builder = provider.GetSQLBuilder())
            {
                // Tables and views are listed separately, so V must appear only in GetViews.
                Assert.Contains(builder.GetTables(), delegate(ObjectName n) { return n.SchemaName == "nn_provider" && n.Name == "T"; });
                Assert.DoesNotContain(builder.GetTables(), delegate(ObjectName n) { return n.SchemaName == "nn_provider" && n.Name == "V"; });
                Assert.Contains(builder.GetViews(), delegate(ObjectName n) { return n.SchemaName == "nn_provider" && n.Name == "V"; });
                List<SQLFieldInfo> fields = builder.GetFields(new ObjectName("T", NameTypes.TableName, builder));
                Assert.Equal(4, fields.Count);
                SQLFieldInfo name = fields.Find(delegate(SQLFieldInfo f) { return f.Name == "Name"; });
                Assert.Equal("varchar", name.TypeName);
                Assert.Equal(20, name.Length);
                SQLFieldInfo amount = fields.Find(delegate(SQLFieldInfo f) { return f.Name == "Amount"; });
                Assert.Equal(10, amount.Precision);
                Assert.Equal(2, amount.Scale);
                // A longtext column reports Int32.MaxValue as its length.
                Assert.Equal(Int32.MaxValue, fields.Find(delegate(SQLFieldInfo f) { return f.Name == "Notes"; }).Length);
            }
        }
    }
}
