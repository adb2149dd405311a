// Stand-in for the host ORM framework: the generic SQL block builder. It collects the
// statements of a schema upgrade and runs them; a provider's builder supplies its dialect
// through the hooks.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Data;
using Nolics.ORMapper.Engine;

namespace Nolics.ORMapper.DataProviders {
    public abstract class SQLBlockBuilder : IDisposable {
        SQLDataProvider provider;
        Connection currentConnection;
        string providerType;
        List<string> statements = new List<string>();
        List<Dictionary<string, object>> statementValues = new List<Dictionary<string, object>>();
        Dictionary<string, object> currentValues;
        StringBuilder current;
        protected bool threadUser;

        public SQLBlockBuilder(SQLDataProvider provider, Connection con) {
            this.provider = provider;
            currentConnection = con;
        }

        public Connection CurrentConnection { get { return currentConnection; } }
        public string ProviderType { get { return providerType; } set { providerType = value; } }
        public List<string> Statements { get { return statements; } }

        public void Dispose() {
            provider.ReleaseConnection(currentConnection);
            currentConnection = null;
        }

        public void NewStatement() {
            current = new StringBuilder();
            currentValues = new Dictionary<string, object>();
        }

        public void EmitText(string text) {
            current.Append(text);
        }

        public void EmitSpace() {
            current.Append(' ');
        }

        public void EndStatement() {
            statements.Add(current.ToString());
            statementValues.Add(currentValues);
        }

        /// <summary>
        /// Writes a parameter in the provider's form and binds the value to it.
        /// </summary>
        protected void EmitValue(string name, object value) {
            string paramName = MapName(name, NameTypes.ParamName);
            EmitText(paramName);
            currentValues[paramName] = value;
        }

        /// <summary>
        /// Runs the collected statements in order on the current connection, then clears them.
        /// </summary>
        public void Execute() {
            for (int i = 0; i < statements.Count; i++) {
                using (DbCommand command = currentConnection.CreateCommand()) {
                    command.CommandText = statements[i];
                    foreach (KeyValuePair<string, object> value in statementValues[i]) {
                        DbParameter parameter = command.CreateParameter();
                        parameter.ParameterName = value.Key;
                        parameter.Value = value.Value;
                        command.Parameters.Add(parameter);
                    }
                    command.ExecuteNonQuery();
                }
            }
            statements.Clear();
            statementValues.Clear();
        }

        /// <summary>
        /// Creates the counter table with its VERSION row when it is missing.
        /// </summary>
        public virtual bool DefineSchema() {
            ObjectName counters = new ObjectName("NN_Counters", NameTypes.SystemTableName, this);
            if (HasTable(counters))
                return false;
            NewStatement();
            EmitText("create table ");
            EmitObjectName(counters);
            EmitText(" (CounterID varchar(60) primary key, CounterValue bigint not null)");
            EndStatement();
            NewStatement();
            EmitText("insert into ");
            EmitObjectName(counters);
            EmitText(" (CounterID, CounterValue) values (");
            EmitValue("CounterID", "VERSION");
            EmitText(", ");
            EmitValue("CounterValue", 0L);
            EmitText(")");
            EndStatement();
            return true;
        }

        public void EmitObjectName(ObjectName name) {
            EmitBeginQuote();
            EmitText(name.SchemaName);
            EmitEndQuote();
            EmitText(".");
            EmitBeginQuote();
            EmitText(name.Name);
            EmitEndQuote();
        }

        protected ObjectName GetTableName(OdbClassManager.OdbClassInfo classInfo) {
            return new ObjectName(classInfo.TableName, classInfo.IsView ? NameTypes.ViewName : NameTypes.TableName, this);
        }

        protected void EmitTableName(OdbClassManager.OdbClassInfo classInfo) {
            EmitObjectName(GetTableName(classInfo));
        }

        protected NeedItem NeedTable(OdbClassManager.OdbClassInfo classInfo) {
            if (classInfo.IsView)
                return NeedItem.NotNeeded;
            return NeedItem.NeedOnce;
        }

        protected internal abstract string GetDefaultSchema();
        protected abstract bool HasTable(ObjectName tn);
        public abstract List<ObjectName> GetTables();
        public abstract List<ObjectName> GetViews();
        protected abstract SQLFieldInfo HasField(OdbClassManager.OdbClassInfo dbClassInfo, FieldValueAttribute fva);
        public abstract List<SQLFieldInfo> GetFields(ObjectName tn);
        protected abstract string HasProcedure(ObjectName procedureName);
        protected abstract string HasView(ObjectName viewName);
        protected abstract SQLConstraints HasConstraints(ObjectName tn);
        protected abstract void EmitAlterProcedure(ObjectName procName, string body, OdbClassManager.OdbClassInfo forClass);
        protected abstract void EmitBeginProcedure(OdbClassManager.OdbClassInfo dbclassInfo, SQLCrudOperations operation);
        protected abstract void EmitBeginProcedure(OdbClassManager.OdbQueryInfo dbqueryInfo);
        protected abstract void EmitEndProcedure(OdbClassManager.OdbClassInfo dbclassInfo, SQLCrudOperations operation);
        protected abstract void EmitEndProcedure(OdbClassManager.OdbQueryInfo dbqueryInfo);
        protected abstract void EmitCommandDelimiter();
        protected abstract void EmitCheckRows(StmtContext context);
        protected abstract NeedItem NeedProcedure(StmtContext context);
        protected abstract NeedItem NeedConstraint(LinkToAttribute lta);
        protected abstract void EmitParamName(FieldValueAttribute field, StmtContext context, bool oldValue);
        protected abstract void EmitParamDefinition(FieldValueAttribute field, StmtContext context, bool oldValue);
        protected abstract void EmitBeginQuote();
        protected abstract void EmitEndQuote();
        protected abstract void EmitFormulaDatetime(StmtContext context);
        protected abstract void EmitFormulaVersion(StmtContext context);
        protected abstract void EmitCustomParameters(OdbClassManager.OdbClassInfo dbclassInfo, SQLCrudOperations operation, ref int emitCount);

        protected virtual string MapName(string name, NameTypes nameType) {
            return name;
        }

        protected virtual void EmitProcedureParamEnd(int emitCount) {
            EmitText(")");
        }

        protected virtual void EmitCreateProcedure(ObjectName procName, string body, OdbClassManager.OdbClassInfo forClass) {
            NewStatement();
            EmitText("create procedure ");
            EmitObjectName(procName);
            EmitText(body);
            EndStatement();
        }

        protected virtual void EmitCreateView(OdbClassManager.OdbClassInfo dbClassInfo, string viewDefinition) {
            EmitView("create view ", dbClassInfo, viewDefinition);
        }

        protected virtual void EmitAlterView(OdbClassManager.OdbClassInfo dbClassInfo, string viewDefinition) {
            EmitView("alter view ", dbClassInfo, viewDefinition);
        }

        void EmitView(string verb, OdbClassManager.OdbClassInfo dbClassInfo, string viewDefinition) {
            NewStatement();
            EmitText(verb);
            EmitTableName(dbClassInfo);
            EmitText(" as ");
            EmitText(viewDefinition);
            EndStatement();
        }

        /// <summary>
        /// The new body from the first compareFrom on against the old one, ignoring case and
        /// runs of white space.
        /// </summary>
        protected virtual bool CompareBody(string oldBody, string newBody, string compareFrom) {
            int start = newBody.IndexOf(compareFrom, StringComparison.OrdinalIgnoreCase);
            if (start < 0)
                return false;
            string oldText = Regex.Replace(oldBody.Trim(), "\\s+", " ");
            string newText = Regex.Replace(newBody.Substring(start).Trim(), "\\s+", " ");
            return string.Equals(oldText, newText, StringComparison.OrdinalIgnoreCase);
        }

        protected virtual void EmitDropConstraint(SQLConstraintInfo ci, OdbClassManager.OdbClassInfo dbClassInfo) {
            NewStatement();
            EmitText("alter table ");
            EmitTableName(dbClassInfo);
            EmitText(" drop constraint ");
            EmitText(ci.ConstraintName);
            EndStatement();
        }

        protected virtual void EmitFormulaUser(StmtContext context) {
            EmitText(" CURRENT_USER ");
        }

        protected virtual void EmitStmtParamName(FieldValueAttribute fva, StmtContext context, bool oldValue) {
            EmitText(fva.EffectiveFieldName);
            if (oldValue)
                EmitText("_old");
        }

        protected virtual void EmitDynamicParamName(string paramName, OdbClassManager.OdbQueryInfo dbqueryInfo) {
            EmitText(MapName(paramName, NameTypes.ParamName));
        }

        protected virtual void EmitEndQuery(StmtContext context, DataRow queryData, int maxRows, string groupName) {
        }
    }
}
