/*
 * Checks how the provider turns class metadata into tables, stored procedures, views, indexes and
 * foreign keys, and what a second definition changes. Each test gets a new instance, so the
 * constructor recreates nn_upgrade with its schema and a new id. ItemClass builds the shared Item
 * metadata, and Define returns the statements the builder produced. Save runs a procedure or SQL
 * text under StartUpdate so version formulas get a value, and results are read back with
 * TestDatabase.Scalar.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Data;
using Nolics.ORMapper.DataProviders;
using Nolics.ORMapper.Engine;
using Xunit;

namespace NNMySQLProvider.Tests
{
    public class UpgradeTests
    {
        MySQLProvider provider = new MySQLProvider("test");
        Guid id = Guid.NewGuid();

        public UpgradeTests()
        {
            provider.ConnectionString = TestDatabase.Create("nn_upgrade");
            TestDatabase.DefineSchema(provider);
        }

        /// <summary>
        /// Item has a Guid key, three plain fields, then Datetime, Version and User formula fields.
        /// Saves here pass only the plain fields and the key, and the procedures fill in the
        /// formulas. nameLength lets a test widen Name.
        /// </summary>
        static OdbClassManager.OdbClassInfo ItemClass(int nameLength)
        {
            OdbClassManager.OdbClassInfo item = new OdbClassManager.OdbClassInfo("Item");
            FieldValueAttribute id = new FieldValueAttribute("Id", typeof(Guid));
            id.IsKey = true;
            item.Fields.Add(id);
            item.Fields.Add(new StringValueAttribute("Name", nameLength));
            item.Fields.Add(new FieldValueAttribute("Price", typeof(decimal)));
            item.Fields.Add(new FieldValueAttribute("Active", typeof(bool)));
            FieldValueAttribute changed = new FieldValueAttribute("Changed", typeof(DateTime));
            changed.Formula = FieldFormula.Datetime;
            item.Fields.Add(changed);
            FieldValueAttribute version = new FieldValueAttribute("Version", typeof(long));
            version.Formula = FieldFormula.Version;
            item.Fields.Add(version);
            StringValueAttribute changedBy = new StringValueAttribute("ChangedBy", 100);
            changedBy.Formula = FieldFormula.User;
            item.Fields.Add(changedBy);
            return item;
        }

        List<string> Define(OdbClassManager.OdbClassInfo classInfo)
        {
            using (SQLBlockBuilder builder = provider.GetSQLBuilder())
            {
                builder.DefineClass(classInfo);
                // The statements are copied before Execute, so callers assert on exactly what was
                // generated. An empty list means nothing needed changing.
                List<string> statements = new List<string>(builder.Statements);
                builder.Execute();
                return statements;
            }
        }

        long Save(string commandText, params object[] namesAndValues)
        {
            long version;
            // The version from StartUpdate feeds the Version formula and is what Save returns.
            Connection con = provider.StartUpdate(out version);
            try
            {
                MySqlCommand cmd = (MySqlCommand)con.CreateCommand();
                cmd.CommandText = commandText;
                // Text without a space is treated as a procedure name and anything else runs as
                // SQL, so one helper serves both styles of test.
                if (commandText.IndexOf(' ') < 0)
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                // namesAndValues alternates parameter name and value; an odd count indexes past
                // the end.
                for (int i = 0; i < namesAndValues.Length; i += 2)
                {
                    cmd.Parameters.AddWithValue((string)namesAndValues[i], namesAndValues[i + 1]);
                }
                cmd.ExecuteNonQuery();
                // If the command throws, Commit is skipped but the connection is still released.
                con.Commit();
            }
            finally
            {
                provider.ReleaseConnection(con);
            }
            return version;
        }

        [Fact]
        public void ClassProceduresSaveRowsWithFormulas()
        {
            Define(ItemClass(20));
            // Insert takes new values as ?P_ parameters, while update and delete find the row by
            // its old key in ?PO_Id. The next check compares ChangedBy with user() and Changed
            // with now() within 60 seconds.
            long version = Save("Item_Insert", "?P_Id", id, "?P_Name", "first", "?P_Price", 1.5m, "?P_Active", true);
            Assert.Equal(version, TestDatabase.Scalar(provider, "select Version from Item"));
            Assert.Equal(1L, Convert.ToInt64(TestDatabase.Scalar(provider, "select ChangedBy = user() and timestampdiff(SECOND, Changed, now()) < 60 from Item")));

            version = Save("Item_Update", "?P_Name", "second", "?P_Price", 2m, "?P_Active", false, "?PO_Id", id);
            Assert.Equal(version, TestDatabase.Scalar(provider, "select Version from Item where Name = 'second'"));

            Save("Item_Delete", "?PO_Id", id);
            Assert.Equal(0L, TestDatabase.Scalar(provider, "select count(*) from Item"));
        }

        [Fact]
        public void UpdateOrDeleteOfMissingRowFails()
        {
            Define(ItemClass(20));
            // With no row for the key, both procedures raise a MySqlException rather than succeed.
            Assert.Throws<MySqlException>(delegate() { Save("Item_Update", "?P_Name", "x", "?P_Price", 1m, "?P_Active", true, "?PO_Id", id); });
            Assert.Throws<MySqlException>(delegate() { Save("Item_Delete", "?PO_Id", id); });
        }

        [Fact]
        public void UnchangedClassEmitsNothingAndChangedOneIsUpgraded()
        {
            Define(ItemClass(20));
            Assert.Empty(Define(ItemClass(20)));

            // Widening Name from 20 to 200 modifies the column to varchar(204), and a length-0
            // Notes field is added as longtext. The insert and update procedures are dropped,
            // while Item_Delete is left alone. A further Define emits nothing, and the final
            // insert shows the regenerated procedure accepts the wider name and Notes.
            OdbClassManager.OdbClassInfo changed = ItemClass(200);
            changed.Fields.Add(new StringValueAttribute("Notes", 0));
            string statements = string.Join("\n", Define(changed));
            Assert.Contains(" add Notes longtext", statements);
            Assert.Contains(" modify Name varchar(204)", statements);
            Assert.Contains("DROP PROCEDURE `nn_upgrade`.`Item_Insert`", statements);
            Assert.Contains("DROP PROCEDURE `nn_upgrade`.`Item_Update`", statements);
            Assert.DoesNotContain("Item_Delete", statements);
            Assert.Empty(Define(changed));
            Save("Item_Insert", "?P_Id", id, "?P_Name", new string('n', 200), "?P_Price", 1m, "?P_Active", true, "?P_Notes", "long");
        }

        /// <summary>
        /// Derives from the statement builder to call HasConstraints for a named table, on a
        /// connection taken from the provider.
        /// </summary>
        class ConstraintReader : MySQLStmtBuilder
        {
            public ConstraintReader(MySQLProvider provider) : base(provider, provider.GetConnection())
            {
            }

            public SQLConstraints Read(string table)
            {
                return HasConstraints(new ObjectName(table, NameTypes.TableName, this));
            }
        }

        [Fact]
        public void UnwantedIndexesAreDroppedAndForeignKeysFollowConstraints()
        {
            OdbClassManager.OdbClassInfo item = ItemClass(20);
            Define(item);
            // Indexes made outside the class definition are dropped by the next Define of Item.
            TestDatabase.Scalar(provider, "create index IX_Name on Item (Name); create unique index UQ_Price on Item (Price)");
            string statements = string.Join("\n", Define(item));
            Assert.Contains("DROP INDEX IX_Name ON `nn_upgrade`.`Item`", statements);
            Assert.Contains("DROP INDEX UQ_Price ON `nn_upgrade`.`Item`", statements);

            OdbClassManager.OdbClassInfo line = new OdbClassManager.OdbClassInfo("Line");
            FieldValueAttribute lineId = new FieldValueAttribute("LineId", typeof(int));
            lineId.IsKey = true;
            line.Fields.Add(lineId);
            line.Fields.Add(new LinkToAttribute("ItemId", typeof(Guid), item));
            // A link field becomes a foreign key only when provider.Constraints is set. Once set,
            // a repeated Define adds nothing.
            Assert.DoesNotContain("foreign key", string.Join("\n", Define(line)));

            provider.Constraints = true;
            Assert.Contains("add constraint FK_Line_ItemId foreign key (ItemId) references `nn_upgrade`.`Item` (Id)", string.Join("\n", Define(line)));
            Assert.Empty(Define(line));
            using (ConstraintReader reader = new ConstraintReader(provider))
            {
                SQLConstraints constraints = reader.Read("Line");
                // Two constraints are reported, and the foreign key's ReferencedTable comes back
                // as schema.table.
                Assert.Equal(2, constraints.Count);
                SQLConstraintInfo foreignKey = constraints.Find(delegate(SQLConstraintInfo c) { return c.ConstraintName == "FK_Line_ItemId"; });
                Assert.Equal(SQLConstraintInfo.ContraintTypes.ForeignKey, foreignKey.ConstraintType);
                Assert.Equal("nn_upgrade.Item", foreignKey.ReferencedTable);
            }
        }

        [Fact]
        public void ProceduresOnlyWhereWanted()
        {
            OdbClassManager.OdbClassInfo item = ItemClass(20);
            provider.NoProcedures = true;
            Assert.DoesNotContain("procedure", string.Join("\n", Define(item)));

            provider.NoProcedures = false;
            // With the flag only on the class, its CRUD procedures are left out and the table
            // needs no change. The query built with true still gets a procedure and the one with
            // false does not, so one statement remains. The parameter follows the string padding:
            // 20 becomes varchar(24).
            item.NObjectInfo.NoProcedures = true;
            OdbClassManager.OdbQueryInfo byName = new OdbClassManager.OdbQueryInfo("Item_ByName", item, true);
            byName.Fields.Add(item.Fields[1]);
            item.Queries.Add(byName);
            item.Queries.Add(new OdbClassManager.OdbQueryInfo("Item_All", item, false));
            List<string> statements = Define(item);
            Assert.Single(statements);
            Assert.StartsWith("create procedure `nn_upgrade`.`Item_ByName`(in P_Name varchar(24))", statements[0]);
        }

        [Fact]
        public void ViewIsCreatedAndAlteredWhenChanged()
        {
            Define(ItemClass(20));
            OdbClassManager.OdbClassInfo view = new OdbClassManager.OdbClassInfo("ItemNames");
            view.IsView = true;
            view.ViewDefinition = "select Name from Item";
            // A new view is created; for a changed definition the first statement is alter view.
            Assert.StartsWith("create view", Define(view)[0]);
            view.ViewDefinition = "select Name, Price from Item";
            Assert.StartsWith("alter view", Define(view)[0]);
        }
        [Fact]
        public void DirectStatementsTakeParametersAndQueriesALimit()
        {
            // With procedures off, GetStatement returns SQL text, which Save runs directly.
            // Parameters are named after the fields, with ?Id_old for the existing key.
            provider.NoProcedures = true;
            OdbClassManager.OdbClassInfo item = ItemClass(20);
            OdbClassManager.OdbQueryInfo byName = new OdbClassManager.OdbQueryInfo("Item_ByName", item, true);
            byName.Fields.Add(item.Fields[1]);
            Define(item);
            using (SQLBlockBuilder builder = provider.GetSQLBuilder())
            {
                Save(builder.GetStatement(new StmtContext(SQLCrudOperations.Insert, item, null), 0), "?Id", id, "?Name", "first", "?Price", 1.5m, "?Active", true);
                Save(builder.GetStatement(new StmtContext(SQLCrudOperations.Update, item, null), 0), "?Name", "second", "?Price", 2.5m, "?Active", true, "?Id_old", id);
                // byName is never added to item.Queries, because the statement is built from the
                // query object itself. A limit of 0 adds no clause.
                StmtContext query = new StmtContext(SQLCrudOperations.SelectQuery, item, byName);
                Assert.DoesNotContain("limit", builder.GetStatement(query, 0));
                MySqlCommand cmd = (MySqlCommand)builder.CurrentConnection.CreateCommand();
                cmd.CommandText = builder.GetStatement(query, 5);
                Assert.EndsWith(" limit 5", cmd.CommandText);
                cmd.Parameters.AddWithValue("?P_Name", "second");
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    // Columns come back in field order, so 0 is Id, 2 is Price and 3 is Active,
                    // each read as the requested type.
                    Assert.Equal(id, provider.GetResultValue(reader, 0, typeof(Guid)));
                    Assert.Equal(2.5m, provider.GetResultValue(reader, 2, typeof(decimal)));
                    Assert.Equal(true, provider.GetResultValue(reader, 3, typeof(bool)));
                }
                Save(builder.GetStatement(new StmtContext(SQLCrudOperations.Delete, item, null), 0), "?Id_old", id);
                // The Aggregate statement, run as a scalar, counts 0 rows after the delete.
                Assert.Equal(0L, TestDatabase.Scalar(provider, builder.GetStatement(new StmtContext(SQLCrudOperations.Aggregate, item, null), 0)));
            }
        }
    }
}
