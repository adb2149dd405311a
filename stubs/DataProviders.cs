// Stand-in for the host ORM framework: the data provider base, its connections, type maps
// and the descriptions of existing database objects.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Nolics.ORMapper.Base;

namespace Nolics.ORMapper.DataProviders
{
    public enum NameTypes { TableName, ViewName, SystemTableName, ProcedureName, FieldName, ParamName, ParamNameOld }

    public enum NeedItem { NotNeeded, NeedOnce }

    public abstract class SQLDataProvider
    {
        string connectionString;
        bool threadUser;
        TypeMaps typeMaps;

        protected SQLDataProvider(string name)
        {
        }

        public string ConnectionString { get { return connectionString; } set { connectionString = value; } }
        public bool ThreadUser { get { return threadUser; } set { threadUser = value; } }

        public TypeMaps TypeMaps
        {
            get
            {
                if (typeMaps == null)
                {
                    typeMaps = new TypeMaps();
                    FillTypeMap();
                }
                return typeMaps;
            }
        }

        protected abstract void FillTypeMap();
        protected abstract Connection newConnection(string connectionString);
        protected abstract long BeginUpdate(Connection con);
        public abstract SQLBlockBuilder GetSQLBuilder();
        public abstract void GetCounterValues(string counter, int cacheSize, out long currentValue, out long maxValue);

        public virtual object GetResultValue(IDataReader rd, int pos, Type resultType)
        {
            object value = rd.GetValue(pos);
            if (value is DBNull)
                return null;
            if (resultType == typeof(Guid))
                return new Guid(value.ToString());
            return Convert.ChangeType(value, resultType);
        }

        public Connection GetConnection()
        {
            return newConnection(ConnectionString);
        }

        public void ReleaseConnection(Connection con)
        {
            if (con != null)
                con.GetConnection().Close();
        }

        public Connection StartUpdate(out long version)
        {
            Connection con = GetConnection();
            version = BeginUpdate(con);
            return con;
        }
    }

    public class Connection
    {
        SQLDataProvider provider;
        DbConnection connection;
        DbTransaction transaction;

        public Connection(SQLDataProvider provider, DbConnection connection)
        {
            this.provider = provider;
            this.connection = connection;
        }

        public SQLDataProvider Provider { get { return provider; } }

        public DbConnection GetConnection()
        {
            return connection;
        }

        public void BeginTransaction()
        {
            transaction = connection.BeginTransaction();
        }

        public void Commit()
        {
            transaction.Commit();
            transaction = null;
        }

        public DbCommand CreateCommand()
        {
            DbCommand command = connection.CreateCommand();
            command.Transaction = transaction;
            return command;
        }
    }

    public class SQLTypeMap
    {
        string dbTypeName;
        Type persistType;
        string defaultValue;

        public SQLTypeMap(string dbTypeName, Type persistType, DbType dbType)
        {
            this.dbTypeName = dbTypeName;
            this.persistType = persistType;
        }

        public string DefaultValue { get { return defaultValue; } set { defaultValue = value; } }

        public virtual string FieldDefinition(FieldValueAttribute field)
        {
            return dbTypeName;
        }

        public virtual string ParamDefinition(FieldValueAttribute field)
        {
            return FieldDefinition(field);
        }

        public virtual bool IsSuitableFor(FieldValueAttribute field)
        {
            return field.FieldType == persistType;
        }

        public virtual bool IsSuitableFor(FieldValueAttribute field, SQLFieldInfo fieldInfo)
        {
            return IsSuitableFor(field) && string.Equals(fieldInfo.TypeName, dbTypeName, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class SQLTypeMapForDecimal : SQLTypeMap
    {
        public SQLTypeMapForDecimal(string dbTypeName, Type persistType, DbType dbType)
            : base(dbTypeName, persistType, dbType)
        {
        }

        public override string FieldDefinition(FieldValueAttribute field)
        {
            return base.FieldDefinition(field) + "(19,4)";
        }
    }

    public class TypeMaps : List<SQLTypeMap>
    {
        public SQLTypeMap FindMap(FieldValueAttribute field, bool mustFind)
        {
            foreach (SQLTypeMap map in this)
            {
                if (map.IsSuitableFor(field))
                    return map;
            }
            if (mustFind)
                throw new InvalidOperationException("No type map for field " + field.EffectiveFieldName);
            return null;
        }
    }

    public class SQLFieldInfo
    {
        string name;
        string typeName;
        int length;
        int precision;
        int scale;

        public SQLFieldInfo(string name, string typeName)
        {
            this.name = name;
            this.typeName = typeName;
        }

        public string Name { get { return name; } }
        public string TypeName { get { return typeName; } }
        public int Length { get { return length; } set { length = value; } }
        public int Precision { get { return precision; } set { precision = value; } }
        public int Scale { get { return scale; } set { scale = value; } }
    }

    public class SQLConstraintInfo
    {
        public enum ContraintTypes { PrimaryKey, ForeignKey, Unique, Index, Check }

        string constraintName;
        ContraintTypes constraintType;
        string fieldName;
        int ordinal;
        string referencedTable;

        public string ConstraintName { get { return constraintName; } set { constraintName = value; } }
        public ContraintTypes ConstraintType { get { return constraintType; } set { constraintType = value; } }
        public string FieldName { get { return fieldName; } set { fieldName = value; } }
        public int Ordinal { get { return ordinal; } set { ordinal = value; } }
        public string ReferencedTable { get { return referencedTable; } set { referencedTable = value; } }
    }

    public class SQLConstraints : List<SQLConstraintInfo>
    {
    }

    public class ObjectName
    {
        string name;
        string schemaName;

        public ObjectName(string name, NameTypes nameType, SQLBlockBuilder builder)
        {
            int dot = name.IndexOf('.');
            if (dot >= 0)
            {
                schemaName = name.Substring(0, dot);
                this.name = name.Substring(dot + 1);
            }
            else
            {
                schemaName = builder.GetDefaultSchema();
                this.name = name;
            }
        }

        public string Name { get { return name; } }
        public string SchemaName { get { return schemaName; } }
    }
}
