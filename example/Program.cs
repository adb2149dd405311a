/*
 * Runs the provider once from the host side. It loads the provider type whose
 * SQLProviderGuidAttribute matches a fixed GUID, upgrades the schema for a Visitor class built by
 * hand, and seeds and reads a counter. It then inserts one Visitor row per command-line argument
 * and lists the table's columns and the rows of a generated select. One Visitor description from
 * VisitorClass is used for the upgrade, the select and the decoding of every result column.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Reflection;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Data;
using Nolics.ORMapper.DataProviders;
using Nolics.ORMapper.Engine;

namespace NNMySQLProvider.Example
{
    // Does the host's part with the provider that the configuration below names.
    class Program
    {
        const string ProviderAssembly = "NNMySQLProvider";
        const string ProviderGuid = "213FFF1A-8AEE-42c6-9A97-4F07F5FEAD3F";

        static void Main(string[] args)
        {
            SQLDataProvider provider = LoadProvider("example");
            // The NNMYSQL_CONNECTION environment variable wins. The built-in string is used only
            // when that variable is unset, because ?? does not replace an empty value.
            provider.ConnectionString = Environment.GetEnvironmentVariable("NNMYSQL_CONNECTION") ?? "Server=127.0.0.1;Port=3306;User ID=nnprovider;Password=nnprovider;Database=nnprovider";
            OdbClassManager.OdbClassInfo visitor = VisitorClass();

            using (SQLBlockBuilder builder = provider.GetSQLBuilder())
            {
                builder.DefineSchema();
                builder.DefineClass(visitor);
                // The statements that DefineSchema and DefineClass collected are printed before
                // Execute runs them, so the planned upgrade shows even if running it fails.
                Console.WriteLine(builder.Statements.Count + " upgrade statements\n" + string.Join("\n", builder.Statements));
                builder.Execute();

                DbCommand counter = builder.CurrentConnection.CreateCommand();
                // insert ignore skips a row that would duplicate an existing key instead of
                // raising an error, so the 0 only seeds a Visitor counter that is not there yet.
                counter.CommandText = "insert ignore into NN_Counters (CounterID, CounterValue) values (?id, 0)";
                AddParameter(counter, "?id", "Visitor");
                counter.ExecuteNonQuery();
            }

            long current;
            long max;
            // This runs after the seeding block so that the Visitor counter row exists; 10 is
            // passed as the cache size.
            provider.GetCounterValues("Visitor", 10, out current, out max);
            Console.WriteLine("Counter Visitor: current " + current + ", max " + max);

            long version;
            // Every insert below is created through this connection, committed together, and the
            // connection is then handed back with ReleaseConnection.
            Connection con = provider.StartUpdate(out version);
            foreach (string name in args)
            {
                DbCommand insert = con.CreateCommand();
                // Saved and Version, which VisitorClass gives formulas, get no parameter here.
                insert.CommandText = "Visitor_Insert";
                insert.CommandType = CommandType.StoredProcedure;
                // A fresh key per row means that repeating a name adds another row instead of
                // clashing with the earlier one.
                AddParameter(insert, "?P_Id", Guid.NewGuid());
                AddParameter(insert, "?P_Name", name);
                AddParameter(insert, "?P_Balance", 12.5m);
                AddParameter(insert, "?P_Active", true);
                insert.ExecuteNonQuery();
            }
            con.Commit();
            provider.ReleaseConnection(con);
            Console.WriteLine("Saved " + args.Length + " rows in version " + version);

            using (SQLBlockBuilder builder = provider.GetSQLBuilder())
            {
                foreach (SQLFieldInfo field in builder.GetFields(new ObjectName("Visitor", NameTypes.TableName, builder)))
                {
                    Console.WriteLine("Field " + field.Name + " " + field.TypeName + " " + field.Length + " " + field.Precision + " " + field.Scale);
                }
                // This is built only to give the select its query context; it is never added to
                // visitor.Queries, so DefineClass above never saw it.
                OdbClassManager.OdbQueryInfo latest = new OdbClassManager.OdbQueryInfo("Visitor_Latest", visitor, false);
                DbCommand select = builder.CurrentConnection.CreateCommand();
                select.CommandText = builder.GetStatement(new StmtContext(SQLCrudOperations.SelectQuery, visitor, latest), 10);
                Console.WriteLine(select.CommandText);
                using (IDataReader reader = select.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string row = "";
                        for (int i = 0; i < visitor.Fields.Count; i++)
                        {
                            // Reader column i is read as the type of field i, so the select must
                            // return its columns in the order of visitor.Fields; a null result
                            // prints as nothing after the equals sign.
                            row += " " + visitor.Fields[i].EffectiveFieldName + "=" + provider.GetResultValue(reader, i, visitor.Fields[i].FieldType);
                        }
                        Console.WriteLine("Row" + row);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the assembly by simple name and returns an instance of the first type whose
        /// attribute carries the wanted GUID, passing the name to its public constructor. If no
        /// type matches, it throws.
        /// </summary>
        static SQLDataProvider LoadProvider(string name)
        {
            foreach (Type type in Assembly.Load(ProviderAssembly).GetTypes())
            {
                SQLProviderGuidAttribute attribute = (SQLProviderGuidAttribute)Attribute.GetCustomAttribute(type, typeof(SQLProviderGuidAttribute));
                if (attribute != null && attribute.Guid == new Guid(ProviderGuid))
                    return (SQLDataProvider)Activator.CreateInstance(type, name);
            }
            throw new InvalidOperationException("No provider " + ProviderGuid);
        }

        static OdbClassManager.OdbClassInfo VisitorClass()
        {
            OdbClassManager.OdbClassInfo visitor = new OdbClassManager.OdbClassInfo("Visitor");
            FieldValueAttribute id = new FieldValueAttribute("Id", typeof(Guid));
            id.IsKey = true;
            visitor.Fields.Add(id);
            visitor.Fields.Add(new StringValueAttribute("Name", 50));
            visitor.Fields.Add(new FieldValueAttribute("Balance", typeof(decimal)));
            visitor.Fields.Add(new FieldValueAttribute("Active", typeof(bool)));
            FieldValueAttribute saved = new FieldValueAttribute("Saved", typeof(DateTime));
            saved.Formula = FieldFormula.Datetime;
            visitor.Fields.Add(saved);
            FieldValueAttribute version = new FieldValueAttribute("Version", typeof(long));
            version.Formula = FieldFormula.Version;
            visitor.Fields.Add(version);
            return visitor;
        }

        static void AddParameter(DbCommand command, string name, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }
    }
}
