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

        void EmitValue(string name, object value) {
            string paramName = MapName(name, NameTypes.ParamName);
            EmitText(paramName);
            currentValues[paramName] = value;
        }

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

        public void DefineClass(OdbClassManager.OdbClassInfo classInfo) {
            if (classInfo.IsView) {
                string oldDefinition = HasView(GetTableName(classInfo));
                if (oldDefinition == null)
                    EmitCreateView(classInfo, classInfo.ViewDefinition);
                else if (!CompareBody(oldDefinition, classInfo.ViewDefinition, "SELECT"))
                    EmitAlterView(classInfo, classInfo.ViewDefinition);
            }
            if (NeedTable(classInfo) == NeedItem.NeedOnce) {
                DefineTable(classInfo);
                DefineConstraints(classInfo);
            }
            SQLCrudOperations[] operations = new SQLCrudOperations[] { SQLCrudOperations.Insert, SQLCrudOperations.Update, SQLCrudOperations.Delete };
            foreach (SQLCrudOperations operation in operations) {
                DefineProcedure(new StmtContext(operation, classInfo, null), classInfo.TableName + "_" + operation.ToString());
            }
            foreach (OdbClassManager.OdbQueryInfo query in classInfo.Queries) {
                DefineProcedure(new StmtContext(SQLCrudOperations.SelectQuery, classInfo, query), query.Name);
            }
        }

        void DefineTable(OdbClassManager.OdbClassInfo classInfo) {
            ObjectName tableName = GetTableName(classInfo);
            if (!HasTable(tableName)) {
                NewStatement();
                EmitText("create table ");
                EmitObjectName(tableName);
                EmitText(" (");
                foreach (FieldValueAttribute field in classInfo.Fields) {
                    EmitFieldDefinition(field);
                    EmitText(", ");
                }
                EmitText("primary key (" + KeyNames(classInfo) + "))");
                EndStatement();
                return;
            }
            foreach (FieldValueAttribute field in classInfo.Fields) {
                SQLTypeMap map = provider.TypeMaps.FindMap(field, true);
                SQLFieldInfo fieldInfo = HasField(classInfo, field);
                if (fieldInfo != null && map.IsSuitableFor(field, fieldInfo))
                    continue;
                NewStatement();
                EmitText("alter table ");
                EmitObjectName(tableName);
                EmitText(fieldInfo == null ? " add " : " modify ");
                EmitFieldDefinition(field);
                if (fieldInfo == null && map.DefaultValue != null)
                    EmitText(" not null default " + map.DefaultValue);
                EndStatement();
            }
        }

        string KeyNames(OdbClassManager.OdbClassInfo classInfo) {
            string keys = "";
            foreach (FieldValueAttribute field in classInfo.Fields) {
                if (field.IsKey)
                    keys += (keys.Length > 0 ? ", " : "") + MapName(field.EffectiveFieldName, NameTypes.FieldName);
            }
            return keys;
        }

        void EmitFieldDefinition(FieldValueAttribute field) {
            EmitText(MapName(field.EffectiveFieldName, NameTypes.FieldName));
            EmitSpace();
            EmitText(provider.TypeMaps.FindMap(field, true).FieldDefinition(field));
            if (field.IsKey)
                EmitText(" not null");
        }

        void DefineConstraints(OdbClassManager.OdbClassInfo classInfo) {
            List<LinkToAttribute> links = new List<LinkToAttribute>();
            List<string> wanted = new List<string>();
            foreach (FieldValueAttribute field in classInfo.Fields) {
                LinkToAttribute link = field as LinkToAttribute;
                if (link != null && NeedConstraint(link) == NeedItem.NeedOnce) {
                    links.Add(link);
                    wanted.Add("FK_" + classInfo.TableName + "_" + field.EffectiveFieldName);
                }
            }
            List<string> present = new List<string>();
            foreach (SQLConstraintInfo constraint in HasConstraints(GetTableName(classInfo))) {
                if (present.Contains(constraint.ConstraintName))
                    continue;
                present.Add(constraint.ConstraintName);
                if (constraint.ConstraintType != SQLConstraintInfo.ContraintTypes.PrimaryKey && !wanted.Contains(constraint.ConstraintName))
                    EmitDropConstraint(constraint, classInfo);
            }
            for (int i = 0; i < links.Count; i++) {
                if (present.Contains(wanted[i]))
                    continue;
                NewStatement();
                EmitText("alter table ");
                EmitTableName(classInfo);
                EmitText(" add constraint " + wanted[i] + " foreign key (" + MapName(links[i].EffectiveFieldName, NameTypes.FieldName) + ") references ");
                EmitTableName(links[i].LinkTo);
                EmitText(" (" + KeyNames(links[i].LinkTo) + ")");
                EndStatement();
            }
        }

        void DefineProcedure(StmtContext context, string name) {
            if (NeedProcedure(context) != NeedItem.NeedOnce)
                return;
            StringBuilder outer = current;
            current = new StringBuilder();
            int emitCount = 0;
            foreach (FieldValueAttribute field in SetFields(context)) {
                if (field.Formula == FieldFormula.None) {
                    EmitText(emitCount == 0 ? "(" : ", ");
                    EmitParamDefinition(field, context, false);
                    emitCount++;
                }
            }
            foreach (FieldValueAttribute field in WhereFields(context)) {
                EmitText(emitCount == 0 ? "(" : ", ");
                EmitParamDefinition(field, context, context.QueryInfo == null);
                emitCount++;
            }
            EmitCustomParameters(context.ClassInfo, context.Operation, ref emitCount);
            EmitProcedureParamEnd(emitCount);
            if (context.QueryInfo != null)
                EmitBeginProcedure(context.QueryInfo);
            else
                EmitBeginProcedure(context.ClassInfo, context.Operation);
            EmitStatement(context, true, 0);
            EmitCommandDelimiter();
            if (context.Operation == SQLCrudOperations.Update || context.Operation == SQLCrudOperations.Delete)
                EmitCheckRows(context);
            if (context.QueryInfo != null)
                EmitEndProcedure(context.QueryInfo);
            else
                EmitEndProcedure(context.ClassInfo, context.Operation);
            string body = current.ToString();
            current = outer;

            ObjectName procName = new ObjectName(name, NameTypes.ProcedureName, this);
            string oldBody = HasProcedure(procName);
            if (oldBody == null)
                EmitCreateProcedure(procName, body, context.ClassInfo);
            else if (!CompareBody(oldBody, body, "BEGIN"))
                EmitAlterProcedure(procName, body, context.ClassInfo);
        }

        public string GetStatement(StmtContext context, int maxRows) {
            if (NeedProcedure(context) == NeedItem.NeedOnce)
                return null;
            StringBuilder outer = current;
            current = new StringBuilder();
            EmitStatement(context, false, maxRows);
            string statement = current.ToString();
            current = outer;
            return statement;
        }

        List<FieldValueAttribute> SetFields(StmtContext context) {
            List<FieldValueAttribute> fields = new List<FieldValueAttribute>();
            if (context.Operation == SQLCrudOperations.Insert || context.Operation == SQLCrudOperations.Update) {
                foreach (FieldValueAttribute field in context.ClassInfo.Fields) {
                    if (context.Operation == SQLCrudOperations.Insert || !field.IsKey)
                        fields.Add(field);
                }
            }
            return fields;
        }

        List<FieldValueAttribute> WhereFields(StmtContext context) {
            List<FieldValueAttribute> fields = new List<FieldValueAttribute>();
            if (context.QueryInfo != null)
                fields.AddRange(context.QueryInfo.Fields);
            else if (context.Operation == SQLCrudOperations.Update || context.Operation == SQLCrudOperations.Delete) {
                foreach (FieldValueAttribute field in context.ClassInfo.Fields) {
                    if (field.IsKey)
                        fields.Add(field);
                }
            }
            return fields;
        }

        void EmitStatement(StmtContext context, bool inProcedure, int maxRows) {
            List<FieldValueAttribute> setFields = SetFields(context);
            if (context.Operation == SQLCrudOperations.Insert) {
                EmitText("insert into ");
                EmitTableName(context.ClassInfo);
                EmitText(" (");
                for (int i = 0; i < setFields.Count; i++) {
                    EmitText((i > 0 ? ", " : "") + MapName(setFields[i].EffectiveFieldName, NameTypes.FieldName));
                }
                EmitText(") values (");
                for (int i = 0; i < setFields.Count; i++) {
                    EmitText(i > 0 ? ", " : "");
                    EmitSetValue(setFields[i], context, inProcedure);
                }
                EmitText(")");
            }
            else if (context.Operation == SQLCrudOperations.Update) {
                EmitText("update ");
                EmitTableName(context.ClassInfo);
                for (int i = 0; i < setFields.Count; i++) {
                    EmitText((i > 0 ? ", " : " set ") + MapName(setFields[i].EffectiveFieldName, NameTypes.FieldName) + " = ");
                    EmitSetValue(setFields[i], context, inProcedure);
                }
            }
            else if (context.Operation == SQLCrudOperations.Delete) {
                EmitText("delete from ");
                EmitTableName(context.ClassInfo);
            }
            else {
                string columns = "count(*)";
                if (context.Operation == SQLCrudOperations.SelectQuery) {
                    columns = "";
                    foreach (FieldValueAttribute field in context.ClassInfo.Fields) {
                        columns += (columns.Length > 0 ? ", " : "") + MapName(field.EffectiveFieldName, NameTypes.FieldName);
                    }
                }
                EmitText("select " + columns + " from ");
                EmitTableName(context.ClassInfo);
            }
            List<FieldValueAttribute> whereFields = WhereFields(context);
            for (int i = 0; i < whereFields.Count; i++) {
                EmitText((i > 0 ? " and " : " where ") + MapName(whereFields[i].EffectiveFieldName, NameTypes.FieldName) + " = ");
                EmitParamValue(whereFields[i], context, context.QueryInfo == null, inProcedure);
            }
            if (context.Operation == SQLCrudOperations.SelectQuery)
                EmitEndQuery(context, null, maxRows, null);
        }

        void EmitSetValue(FieldValueAttribute field, StmtContext context, bool inProcedure) {
            if (field.Formula == FieldFormula.Datetime)
                EmitFormulaDatetime(context);
            else if (field.Formula == FieldFormula.Version)
                EmitFormulaVersion(context);
            else if (field.Formula == FieldFormula.User)
                EmitFormulaUser(context);
            else
                EmitParamValue(field, context, false, inProcedure);
        }

        void EmitParamValue(FieldValueAttribute field, StmtContext context, bool oldValue, bool inProcedure) {
            if (inProcedure)
                EmitParamName(field, context, oldValue);
            else if (context.QueryInfo != null)
                EmitDynamicParamName(field.EffectiveFieldName, context.QueryInfo);
            else
                EmitStmtParamName(field, context, oldValue);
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
