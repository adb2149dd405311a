// Stand-in for the host ORM framework: the attributes that mark a provider class and
// describe the fields of a persisted class.
using System;
using Nolics.ORMapper.Engine;

namespace Nolics.ORMapper.Base
{
    public enum FieldFormula { None, Datetime, Version, User }

    [AttributeUsage(AttributeTargets.Class)]
    public class SQLProviderGuidAttribute : Attribute
    {
        Guid guid;

        public SQLProviderGuidAttribute(string guid)
        {
            this.guid = new Guid(guid);
        }

        public Guid Guid { get { return guid; } }
    }

    public class FieldValueAttribute : Attribute
    {
        string effectiveFieldName;
        Type fieldType;
        bool isKey;
        FieldFormula formula = FieldFormula.None;

        public FieldValueAttribute(string fieldName, Type fieldType)
        {
            effectiveFieldName = fieldName;
            this.fieldType = fieldType;
        }

        public string EffectiveFieldName { get { return effectiveFieldName; } }
        public Type FieldType { get { return fieldType; } }
        public bool IsKey { get { return isKey; } set { isKey = value; } }
        public FieldFormula Formula { get { return formula; } set { formula = value; } }
    }

    public class StringValueAttribute : FieldValueAttribute
    {
        int length;

        public StringValueAttribute(string fieldName, int length) : base(fieldName, typeof(string))
        {
            this.length = length;
        }

        public int Length { get { return length; } }
    }

    public class BinaryValueAttribute : FieldValueAttribute
    {
        int length;

        public BinaryValueAttribute(string fieldName, int length) : base(fieldName, typeof(byte[]))
        {
            this.length = length;
        }

        public int Length { get { return length; } }
    }

    public class LinkToAttribute : FieldValueAttribute
    {
        OdbClassManager.OdbClassInfo linkTo;

        public LinkToAttribute(string fieldName, Type fieldType, OdbClassManager.OdbClassInfo linkTo) : base(fieldName, fieldType)
        {
            this.linkTo = linkTo;
        }

        public OdbClassManager.OdbClassInfo LinkTo { get { return linkTo; } }
    }
}
