/*
 * Maps length-limited string and binary fields to a sized column type. Each column is declared
 * four longer than the field's length. The map is chosen only when that length is non-zero and no
 * greater than the configured maximum.
 */
using System;
using System.Data;
using Nolics.ORMapper.DataProviders;
using Nolics.ORMapper.Base;

namespace NNMySQLProvider
{
    public class SQLTypeMapMySQLWithLength : SQLTypeMap
    {
        protected int maxLength;

        public SQLTypeMapMySQLWithLength(string dbTypeName, Type persistType, DbType dbType, int maxLength)
            : base(dbTypeName, persistType, dbType)
        {
            this.maxLength = maxLength;
            // New columns default to the SQL empty-string literal.
            DefaultValue = "''";
        }

        /// <summary>
        /// Any other attribute type, or a field with no declared length, yields 0, which both
        /// IsSuitableFor overloads reject.
        /// </summary>
        static int GetLength(FieldValueAttribute field)
        {
            int length = 0;
            if (field is StringValueAttribute)
                length = ((StringValueAttribute)field).Length;
            if (field is BinaryValueAttribute)
                length = ((BinaryValueAttribute)field).Length;
            return length;
        }

        public override string FieldDefinition(FieldValueAttribute field)
        {
            // A field of length 50 gives the base definition followed by (54).
            return base.FieldDefinition(field) + "(" + (GetLength(field) + 4).ToString() + ")";
        }
        public override string ParamDefinition(FieldValueAttribute field)
        {
            return FieldDefinition(field);
        }

        /// <summary>
        /// Checks an existing column, which fits when its length is at least the field's declared
        /// length, so a column created with the extra four still qualifies.
        /// </summary>
        public override bool IsSuitableFor(FieldValueAttribute field, SQLFieldInfo fieldInfo)
        {
            int length = GetLength(field);
            if (length == 0 || fieldInfo.Length < length)
                return false;
            return base.IsSuitableFor(field, fieldInfo);
        }

        /// <summary>
        /// Checks a field against maxLength, which is 32000 for the string map that MySQLProvider
        /// registers.
        /// </summary>
        public override bool IsSuitableFor(FieldValueAttribute field)
        {
            int length = GetLength(field);
            if (length == 0 || length > maxLength)
                return false;
            return base.IsSuitableFor(field);
        }
    }
}
