/*
 * Maps Guid fields to a MySQL column always defined as varchar(39), whatever length the field
 * declares, so Guids are stored as text.
 */
using System;
using System.Data;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.DataProviders;

namespace NNMySQLProvider
{
    public class SQLTypeMapMySQLGuid : SQLTypeMap
    {
        public SQLTypeMapMySQLGuid(string dbTypeName, Type persistType, DbType dbType)
            : base(dbTypeName, persistType, dbType)
        {
        }

        public override string FieldDefinition(FieldValueAttribute field)
        {
            return "varchar(39)";
        }
    }
}
