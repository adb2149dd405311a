/*
 * Adapts the shared SQL block builder to MySQL in two directions. The reader methods query
 * information_schema over the current connection with ?p-named MySqlParameter values, and report
 * what the database already holds: tables, views, columns, routine and view bodies, indexes and
 * constraints. The Emit overrides write MySQL syntax into the statement being built, such as
 * backtick quoting, BEGIN/END procedure bodies, row_count() checks and LIMIT. DefineSchema adds a
 * counter procedure and a version function on top of the base schema, and both work on the
 * counters system table. Flags copied from the provider in the constructor decide whether
 * procedures and constraints are generated.
 */
using System;
using System.Text;
using System.Data;
using System.Collections.Generic;

using MySql.Data.MySqlClient;

using Nolics.ORMapper.Base;
using Nolics.ORMapper.Engine;
using Nolics.ORMapper.Data;
using Nolics.ORMapper.DataProviders;
using System.Data.Common;

namespace NNMySQLProvider {
    public class MySQLStmtBuilder : SQLBlockBuilder {

        /// <summary>
        /// Name of the version function created in DefineSchema. EmitFormulaVersion writes the same
        /// name as a literal, so both must stay in step.
        /// </summary>
        protected const string NNGetVersion = "NN_GetVersion";
        /// <summary>
        /// Joins TABLE_CONSTRAINTS to KEY_COLUMN_USAGE on schema, table and constraint name, so
        /// each row is one column of one constraint. ?p1 is the schema and ?p2 the table.
        /// </summary>
        protected const string ConstraintsQueryCmd =
            "SELECT T.CONSTRAINT_NAME, T.CONSTRAINT_TYPE, K.COLUMN_NAME, K.ORDINAL_POSITION, K.REFERENCED_TABLE_SCHEMA, K.REFERENCED_TABLE_NAME " +
            "FROM information_schema.TABLE_CONSTRAINTS T " +
            "join information_schema.KEY_COLUMN_USAGE K on (T.TABLE_SCHEMA = K.TABLE_SCHEMA and T.TABLE_NAME = K.TABLE_NAME and T.CONSTRAINT_NAME = K.CONSTRAINT_NAME) " +
            "WHERE T.TABLE_SCHEMA = ?p1 and T.TABLE_NAME = ?p2";

        /// <summary>
        /// Returns one row per index column, ordered by index name and then position. The columns
        /// of a multi-column index therefore arrive together and in key order.
        /// </summary>
        protected const string IndexQueryCmd =
            "SELECT INDEX_NAME, NON_UNIQUE, COLUMN_NAME, SEQ_IN_INDEX " +
            " FROM information_schema.STATISTICS WHERE TABLE_SCHEMA = ?p1 AND TABLE_NAME = ?p2 ORDER BY INDEX_NAME, SEQ_IN_INDEX";

        /// <summary>
        /// When false, NeedConstraint answers NotNeeded for every link.
        /// </summary>
        protected bool isConstrained;
        /// <summary>
        /// When true, NeedProcedure answers NotNeeded before any other test.
        /// </summary>
        protected bool noProcedures;

        /// <summary>
        /// threadUser and ProviderType are not declared in this class. They are set here from the
        /// provider and its runtime type name.
        /// </summary>
        protected internal MySQLStmtBuilder(MySQLProvider provider, Connection con)
            : base(provider, con) {
            isConstrained = provider.Constraints;
            noProcedures = provider.NoProcedures;
            threadUser = provider.ThreadUser;
            ProviderType = provider.GetType().Name;
        }

        public override bool DefineSchema() {
            if (!base.DefineSchema())
                return false;
            ObjectName nextValueProc = new ObjectName("NN_NextValue", NameTypes.ProcedureName, this);
            ObjectName versionFunc = new ObjectName(MySQLStmtBuilder.NNGetVersion, NameTypes.ProcedureName, this);
            ObjectName countersObj = new ObjectName("NN_Counters", NameTypes.SystemTableName, this);

            // NN_NextValue reserves a block of p_CacheSize values by raising the counter first and
            // then reading back the start of the block. For example, with the counter at 100 and a
            // cache size of 10, the row becomes 110 and nextvalue is 110 - 10 + 1 = 101, so the
            // caller gets 101..110. The UPDATE must come before the SELECT so the returned value
            // comes from this call's own increment.
            NewStatement();
            EmitText("create procedure ");
            EmitObjectName(nextValueProc);
            EmitText("(in p_CounterID varchar(60), in p_CacheSize int, out nextvalue bigint) begin \n");
            EmitText("UPDATE ");
            EmitObjectName(countersObj);
            EmitText(" SET CounterValue  = CounterValue + p_CacheSize WHERE CounterID = p_CounterID ;\n");
            EmitText("SELECT CounterValue - p_CacheSize + 1 INTO nextvalue \nFROM ");
            EmitObjectName(countersObj);
            EmitText(" WHERE CounterID = p_CounterID;\nEND\n");
            EndStatement();

            // Returns the CounterValue of the 'VERSION' row. If no such row exists, CurValue is
            // never assigned and the function returns NULL.
            NewStatement();
            EmitText("create function ");
            EmitObjectName(versionFunc);
            EmitText("() \nRETURNS bigint BEGIN \n");
            EmitText("    DECLARE CurValue bigint;\n");
            EmitText("    SELECT CounterValue INTO CurValue FROM ");
            EmitObjectName(countersObj);
            EmitText(" WHERE CounterID = 'VERSION';\n");
            EmitText("RETURN CurValue;\nEND");
            EndStatement();

            // Reached only when the base schema succeeded. If the base call fails, neither routine
            // is emitted.
            return true;
        }

        /// <summary>
        /// Get default schema
        /// </summary>
        protected override string GetDefaultSchema() {
            // The default schema is the database the MySqlConnection currently uses. The cast
            // fails if the underlying connection is not a MySqlConnection.
            MySqlConnection mysqlCon = (MySqlConnection) CurrentConnection.GetConnection();
            return mysqlCon.Database;
            
        }

        protected override bool HasTable(ObjectName tn) {
            using (IDbCommand selCmd = CurrentConnection.CreateCommand()) {
                selCmd.CommandText =
                    "SELECT COUNT(TABLE_NAME) FROM information_schema.`tables` WHERE TABLE_SCHEMA = ?p1 and TABLE_NAME = ?p2";
                selCmd.Parameters.Add(new MySqlParameter("?p1", tn.SchemaName));
                selCmd.Parameters.Add(new MySqlParameter("?p2", tn.Name));
                // COUNT comes back as a boxed 64-bit integer, hence the unboxing cast to long. Any
                // count other than zero means the table exists.
                return (((long)selCmd.ExecuteScalar()) != 0);
            }
        }

        public override List<ObjectName> GetTables() {
            return getTablesOrViews(NameTypes.TableName);
        }

        public override List<ObjectName> GetViews() {
            return getTablesOrViews(NameTypes.ViewName);
        }

        /// <summary>
        /// Lists every schema the connection can see, because only TABLE_TYPE is filtered: 'BASE
        /// TABLE' for tables, 'VIEW' otherwise. Each name is built as schema.table by the concat.
        /// </summary>
        private List<ObjectName> getTablesOrViews(NameTypes nameType) {

            List<ObjectName> retVal = new List<ObjectName>();

            using (IDbCommand selCmd = CurrentConnection.CreateCommand()) {
                selCmd.CommandText =
                    "SELECT concat(TABLE_SCHEMA,\".\",TABLE_NAME)  FROM information_schema.`tables` WHERE TABLE_TYPE = ?p1";
                selCmd.Parameters.Add(
                    new MySqlParameter("?p1", nameType == NameTypes.TableName ? "BASE TABLE" : "VIEW"));
                using (IDataReader reader = selCmd.ExecuteReader()) {
                    while (reader.Read()) {
                        retVal.Add(new ObjectName(reader.GetString(0), nameType, this));
                    }
                }
                return retVal;
            }

        }

        /// <summary>
        /// Looks up a single column of the class's table, using the field name as mapped by
        /// MapName. Returns null when the column does not exist.
        /// </summary>
        protected override SQLFieldInfo HasField(OdbClassManager.OdbClassInfo dbClassInfo, FieldValueAttribute fva) {
            ObjectName tn = base.GetTableName(dbClassInfo);
            using (IDbCommand selCmd = CurrentConnection.CreateCommand()) {
                selCmd.CommandText = "SELECT TABLE_NAME, COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE " +
                                     " FROM information_schema.`COLUMNS` WHERE TABLE_SCHEMA = ?p1 and TABLE_NAME = ?p2 and COLUMN_NAME = ?p3";
                selCmd.Parameters.Add(new MySqlParameter("?p1", tn.SchemaName));
                selCmd.Parameters.Add(new MySqlParameter("?p2", tn.Name));
                selCmd.Parameters.Add(new MySqlParameter("?p3", MapName(fva.EffectiveFieldName, NameTypes.FieldName)));

                using (IDataReader reader = selCmd.ExecuteReader()) {
                    if (reader.Read()) {
                        return GetFieldInfo(reader);
                    }
                    return null;
                }

            }
        }

        /// <summary>
        /// Returns an empty list when the table has no columns or does not exist.
        /// </summary>
        public override List<SQLFieldInfo> GetFields(ObjectName tn) {
            List<SQLFieldInfo> retVal = new List<SQLFieldInfo>();
            using (IDbCommand selCmd = CurrentConnection.CreateCommand()) {
                selCmd.CommandText = "SELECT TABLE_NAME, COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE " +
                                     " FROM information_schema.`COLUMNS` WHERE TABLE_SCHEMA = ?p1 and TABLE_NAME = ?p2";
                selCmd.Parameters.Add(new MySqlParameter("?p1", tn.SchemaName));
                selCmd.Parameters.Add(new MySqlParameter("?p2", tn.Name));
                using (IDataReader reader = selCmd.ExecuteReader()) {
                    while (reader.Read()) {
                        retVal.Add(GetFieldInfo(reader));
                        
                    }
                    return retVal;
                }

            }

        }

        /// <summary>
        /// Reads the column layout shared by HasField and GetFields. Column 0 (the table name) is
        /// not used; 1 is the column name, 2 the data type, 3 the character length, 4 the precision
        /// and 5 the scale. A NULL value leaves the matching property unset.
        /// </summary>
        private static SQLFieldInfo GetFieldInfo(IDataReader reader) {
            SQLFieldInfo field = new SQLFieldInfo(reader.GetString(1), reader.GetString(2));
            if (!reader.IsDBNull(3)) {
                long length = reader.GetInt64(3);
                // Character lengths can exceed int. A column reporting 4294967295 is stored as
                // 2147483647.
                if (length > Int32.MaxValue)
                    field.Length = Int32.MaxValue;
                else
                    field.Length = (int) length;
            }
            if (!reader.IsDBNull(4))
                field.Precision = reader.GetInt32(4);
            if (!reader.IsDBNull(5))
                field.Scale = reader.GetInt32(5);
            return field;
        }

        protected override void EmitCreateView(OdbClassManager.OdbClassInfo dbClassInfo, string viewDefinition) {
            base.EmitCreateView(dbClassInfo, viewDefinition);
        }

        protected override void EmitAlterView(OdbClassManager.OdbClassInfo dbClassInfo, string viewDefinition) {
            base.EmitAlterView(dbClassInfo, viewDefinition);
        }

        /// <summary>
        /// Only the new body is trimmed, removing spaces, newlines and semicolons at both ends, so
        /// "...END;\n" compares as "...END".
        /// </summary>
        protected override bool CompareBody(string oldBody, string newBody, string compareFrom) {
            // procedure text starts with BEGIN, view starts with full statement
            if (compareFrom == "SELECT")
                return base.CompareBody(oldBody, newBody.Trim(new char[] { ' ', '\n', ';' }), compareFrom);
            else 
                return base.CompareBody(oldBody, newBody.Trim(new char[] { ' ', '\n', ';' }), "BEGIN");
        }

        /// <summary>
        /// Matches routines by SPECIFIC_NAME, so both procedures and functions are found. The body
        /// is assembled from all returned rows, and null means no such routine.
        /// </summary>
        protected override string HasProcedure(ObjectName procedureName) {
            using (IDbCommand selCmd = CurrentConnection.CreateCommand()) {
                selCmd.CommandText =
                    "SELECT ROUTINE_DEFINITION FROM information_schema.ROUTINES R WHERE ROUTINE_SCHEMA = ?p1 and SPECIFIC_NAME = ?p2";
                selCmd.Parameters.Add(new MySqlParameter("?p1", procedureName.SchemaName));
                selCmd.Parameters.Add(new MySqlParameter("?p2", procedureName.Name));
                string retVal = null;

                using (IDataReader reader = selCmd.ExecuteReader()) {
                    while (reader.Read()) {
                        if (retVal == null)
                            retVal = reader.GetString(0);
                        else
                            retVal += reader.GetString(0);
                    }
                    return retVal;
                }

            }
        }

        /// <summary>
        /// Same pattern as HasProcedure, but reads the server's stored VIEW_DEFINITION; null means
        /// no such view.
        /// </summary>
        protected override string HasView(ObjectName viewName) {
            using (IDbCommand selCmd = CurrentConnection.CreateCommand()) {
                selCmd.CommandText =
                    "SELECT VIEW_DEFINITION FROM information_schema.VIEWS WHERE TABLE_SCHEMA = ?p1 and TABLE_NAME = ?p2";
                selCmd.Parameters.Add(new MySqlParameter("?p1", viewName.SchemaName));
                selCmd.Parameters.Add(new MySqlParameter("?p2", viewName.Name));
                string retVal = null;

                using (IDataReader reader = selCmd.ExecuteReader()) {
                    while (reader.Read()) {
                        if (retVal == null)
                            retVal = reader.GetString(0);
                        else
                            retVal += reader.GetString(0);
                    }
                    return retVal;
                }
            }
        }

        /// <summary>
        /// Works in two passes over the same table. The first records every non-primary index
        /// column as Index, or as Unique when NON_UNIQUE is 0, with SEQ_IN_INDEX as its ordinal.
        /// </summary>
        protected override SQLConstraints HasConstraints(ObjectName tn) {
            SQLConstraints retValue = new SQLConstraints();
            using (IDbCommand selCmd = CurrentConnection.CreateCommand()) {
                selCmd.CommandText = IndexQueryCmd;
                selCmd.Parameters.Add(new MySqlParameter("?p1", tn.SchemaName));
                selCmd.Parameters.Add(new MySqlParameter("?p2", tn.Name));
                using (IDataReader reader = selCmd.ExecuteReader()) {
                    while (reader.Read()) {
                        SQLConstraintInfo item = new SQLConstraintInfo();
                        item.ConstraintName = reader.GetString(0);
                        // The primary key also appears in STATISTICS under the name PRIMARY. It is
                        // skipped here and comes from the second pass instead.
                        if (item.ConstraintName == "PRIMARY")
                            continue;
                        item.ConstraintType = SQLConstraintInfo.ContraintTypes.Index;
                        if (reader.GetInt32(1) == 0) // unique
                            item.ConstraintType = SQLConstraintInfo.ContraintTypes.Unique;
                        item.FieldName = reader.GetString(2);
                        item.Ordinal = reader.GetInt32(3);
                        retValue.Add(item);
                        
                    }
                }
            }

            // The second pass reads declared constraints. UNIQUE rows are skipped because the
            // index pass has already reported them, FOREIGN KEY rows are typed ForeignKey, and
            // other rows keep the PrimaryKey type.
            using (IDbCommand selCmd = CurrentConnection.CreateCommand()) {
                selCmd.CommandText = ConstraintsQueryCmd;
                selCmd.Parameters.Add(new MySqlParameter("?p1", tn.SchemaName));
                selCmd.Parameters.Add(new MySqlParameter("?p2", tn.Name));
                using (IDataReader reader = selCmd.ExecuteReader()) {
                    while (reader.Read()) {
                        SQLConstraintInfo ci = new SQLConstraintInfo();
                        ci.ConstraintName = reader.GetString(0);
                        ci.ConstraintType = SQLConstraintInfo.ContraintTypes.PrimaryKey;
                        if (reader.GetString(1) == "UNIQUE")
                            continue;
                        else if (reader.GetString(1) == "FOREIGN KEY")
                            ci.ConstraintType = SQLConstraintInfo.ContraintTypes.ForeignKey;
                        ci.FieldName = reader.GetString(2);
                        if (ci.ConstraintType != SQLConstraintInfo.ContraintTypes.Check)
                            ci.Ordinal = reader.GetInt32(3);
                        // The referenced table is recorded as schema.table only when the
                        // referenced schema is not NULL.
                        if (!reader.IsDBNull(4))
                            ci.ReferencedTable = reader.GetString(4) + "." + reader.GetString(5);
                        // already reported as unique one, remove
                        List<SQLConstraintInfo> ciFind = retValue.FindAll(delegate(SQLConstraintInfo c) {
                            if (c.ConstraintType == SQLConstraintInfo.ContraintTypes.Index || c.ConstraintType == SQLConstraintInfo.ContraintTypes.Unique) {
                                if (c.ConstraintName == ci.ConstraintName)
                                    return true;
                            }
                            return false;
                        });
                        // FindAll returns an empty list rather than null. Every Index or Unique
                        // entry whose name equals this constraint's name is removed, so an index
                        // sharing a foreign key's name is reported once, as the constraint.
                        if (ciFind != null) {
                            foreach (SQLConstraintInfo fc in ciFind) {
                                retValue.Remove(fc);
                            }
                        }

                        retValue.Add(ci);
                        
                    }
                }

            }
            return retValue;
        }

        /// <summary>
        /// Altering a procedure is done as two statements: a DROP PROCEDURE, then a fresh create
        /// through the base create method.
        /// </summary>
        protected override void EmitAlterProcedure(ObjectName procName, string body, OdbClassManager.OdbClassInfo forClass) {
            NewStatement();
            EmitText("DROP PROCEDURE ");
            EmitObjectName(procName);
            EndStatement();
            base.EmitCreateProcedure(procName, body, forClass);
        }

        /// <summary>
        /// Unique constraints and plain indexes are both indexes here, so they are removed with
        /// DROP INDEX name ON table. The index name is emitted as-is, without quoting; other
        /// constraint types go to the base class.
        /// </summary>
        protected override void EmitDropConstraint(SQLConstraintInfo ci, OdbClassManager.OdbClassInfo dbClassInfo) {
            if (ci.ConstraintType == SQLConstraintInfo.ContraintTypes.Unique || ci.ConstraintType == SQLConstraintInfo.ContraintTypes.Index) {
                NewStatement();
                EmitText("DROP INDEX ");
                EmitText(ci.ConstraintName);
                EmitText(" ON ");
                EmitTableName(dbClassInfo);
                EndStatement();
            }
            else
                base.EmitDropConstraint(ci, dbClassInfo);
        }

        protected override void EmitCreateProcedure(ObjectName procName, string body, OdbClassManager.OdbClassInfo forClass) {
            base.EmitCreateProcedure(procName, body, forClass);
        }

        /// <summary>
        /// CRUD procedure bodies declare _msg, which EmitCheckRows assigns to. Query procedures use
        /// the plain BEGIN below and have no such variable.
        /// </summary>
        protected override void EmitBeginProcedure(OdbClassManager.OdbClassInfo dbclassInfo, SQLCrudOperations operation) {
            EmitText("\nBEGIN\n    DECLARE _msg TINYINT;\n");
        }

        protected override void EmitBeginProcedure(OdbClassManager.OdbQueryInfo dbqueryInfo) {
            EmitText("\nBEGIN\n");
        }

        protected override void EmitEndProcedure(OdbClassManager.OdbClassInfo dbclassInfo, SQLCrudOperations operation) {
            EmitText("\nEND");
        }

        protected override void EmitEndProcedure(OdbClassManager.OdbQueryInfo dbqueryInfo) {
            EmitText("\nEND");
        }

        /// <summary>
        /// Ends each statement inside a procedure body and indents the next one.
        /// </summary>
        protected override void EmitCommandDelimiter() {
            EmitText(";\n    ");
        }

        /// <summary>
        /// With no parameters, empty parentheses are still written after the procedure name.
        /// Otherwise the base class closes the list.
        /// </summary>
        protected override void EmitProcedureParamEnd(int emitCount) {
            if (emitCount == 0)
                EmitText("()");
            else {
                base.EmitProcedureParamEnd(emitCount);
            }
        }

        /// <summary>
        /// Only an affected-row count of exactly 1 passes. Zero rows or two rows both take the
        /// branch that assigns the string 'error' to the TINYINT _msg.
        /// </summary>
        protected override void EmitCheckRows(StmtContext context) {
            EmitText("\n    IF (row_count() <> 1) THEN SET _msg='error'; END IF;");
        }

        /// <summary>
        /// Checks run in order: the provider flag, then aggregates, which never get a procedure. A
        /// select query gets one only if its class is a view or a table needed once, and the query
        /// itself declares a procedure. Any other operation needs a table needed once and a class
        /// that has not turned procedures off.
        /// </summary>
        protected override NeedItem NeedProcedure(StmtContext context) {
            if (noProcedures == true)
                return NeedItem.NotNeeded;
            if (context.Operation == SQLCrudOperations.Aggregate)
                return NeedItem.NotNeeded;
            if (context.Operation == SQLCrudOperations.SelectQuery) {
                if (!(context.QueryInfo.ClassInfo.IsView) && NeedTable(context.ClassInfo) != NeedItem.NeedOnce)
                    return NeedItem.NotNeeded;
                if (context.QueryInfo.HasProcedure) 
                    return NeedItem.NeedOnce;
                return NeedItem.NotNeeded;
            }
            
            if (NeedTable(context.ClassInfo) != NeedItem.NeedOnce)
                return NeedItem.NotNeeded;
            if (context.ClassInfo.NObjectInfo.NoProcedures == true)
                return NeedItem.NotNeeded;
            return NeedItem.NeedOnce;
        }

        /// <summary>
        /// The answer depends only on the provider flag, never on the link itself.
        /// </summary>
        protected override NeedItem NeedConstraint(LinkToAttribute lta) {
            if (!isConstrained)
                return NeedItem.NotNeeded;
            return NeedItem.NeedOnce;
        }

        /// <summary>
        /// For example, field Amount maps to "?P_Amount", and Substring(1) drops the '?' to give
        /// P_Amount; the old value gives PO_Amount.
        /// </summary>
        protected override void EmitParamName(FieldValueAttribute field, StmtContext context, bool oldValue) {
            // procedure param have names like ?P_paramname
            EmitText(MapName(field.EffectiveFieldName, oldValue ? NameTypes.ParamNameOld : NameTypes.ParamName).Substring(1));
        }

        /// <summary>
        /// Writes a parameter as, for example, "in P_Amount " followed by the type text from the
        /// provider's type map for that field.
        /// </summary>
        protected override void EmitParamDefinition(FieldValueAttribute field, StmtContext context, bool oldValue) {
            EmitText("in ");
            EmitParamName(field, context, oldValue);
            EmitSpace();
            SQLTypeMap typeMap = CurrentConnection.Provider.TypeMaps.FindMap(field, true);
            EmitText(typeMap.ParamDefinition(field));
        }

        /// <summary>
        /// The ?P_ and ?PO_ prefixes keep new-value and old-value parameters apart. Every other
        /// kind of name goes through the base mapping.
        /// </summary>
        protected override string MapName(string name, NameTypes nameType) {
            if (nameType == NameTypes.ParamName)
                return "?P_" + name;
            if (nameType == NameTypes.ParamNameOld)
                return "?PO_" + name;
            return base.MapName(name, nameType);
        }

        /// <summary>
        /// MySQL quotes identifiers with backticks, which EmitBeginQuote and EmitEndQuote supply
        /// around names.
        /// </summary>
        protected override void EmitBeginQuote() {
            EmitText("`");
        }

        protected override void EmitEndQuote() {
            EmitText("`");
        }

        protected override void EmitFormulaDatetime(StmtContext context) {
            EmitText(" now() ");
        }

        /// <summary>
        /// Calls the function created in DefineSchema, so that function must exist before
        /// statements using this formula run.
        /// </summary>
        protected override void EmitFormulaVersion(StmtContext context) {
            EmitText(" NN_GetVersion() ");   
        }

        /// <summary>
        /// If threadUser is set, the base class supplies the user. Otherwise MySQL's user() is
        /// used, which reports the account of the current connection.
        /// </summary>
        protected override void EmitFormulaUser(StmtContext context) {
            if (threadUser)
                base.EmitFormulaUser(context);
            else      
                EmitText(" user() ");
        }

        /// <summary>
        /// No extra parameters are added, so emitCount is left unchanged.
        /// </summary>
        protected override void EmitCustomParameters(OdbClassManager.OdbClassInfo dbclassInfo, SQLCrudOperations operation, ref int emitCount) {
            // none

        }

        /// <summary>
        /// The base parameter name is emitted right after a '?' prefix.
        /// </summary>
        protected override void EmitStmtParamName(FieldValueAttribute fva, StmtContext context, bool oldValue) {
            EmitText("?");
            base.EmitStmtParamName(fva, context, oldValue);
        }


        protected override void EmitDynamicParamName(string paramName, OdbClassManager.OdbQueryInfo dbqueryInfo) {
            base.EmitDynamicParamName(paramName, dbqueryInfo);
        }

        /// <summary>
        /// A maxRows of zero or less adds no limit; 50 appends " limit 50" before the base class
        /// finishes the query.
        /// </summary>
        protected override void EmitEndQuery(StmtContext context, DataRow queryData, int maxRows, string groupName) {
            if (maxRows > 0) {
                EmitText(" limit " + maxRows.ToString());
            }
            base.EmitEndQuery(context, queryData, maxRows, groupName);
        }
    }

}
