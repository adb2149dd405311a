// Stand-in for the host ORM framework: the class and query descriptions that its class
// manager would read from attributed classes; callers build them by hand.
using System.Collections.Generic;
using Nolics.ORMapper.Base;

namespace Nolics.ORMapper.Engine
{
    public class OdbClassManager
    {
        public class NObjectAttribute
        {
            bool noProcedures;

            public bool NoProcedures { get { return noProcedures; } set { noProcedures = value; } }
        }

        public class OdbClassInfo
        {
            string tableName;
            List<FieldValueAttribute> fields = new List<FieldValueAttribute>();
            List<OdbQueryInfo> queries = new List<OdbQueryInfo>();
            NObjectAttribute nObjectInfo = new NObjectAttribute();
            bool isView;
            string viewDefinition;

            public OdbClassInfo(string tableName)
            {
                this.tableName = tableName;
            }

            public string TableName { get { return tableName; } }
            public List<FieldValueAttribute> Fields { get { return fields; } }
            public List<OdbQueryInfo> Queries { get { return queries; } }
            public NObjectAttribute NObjectInfo { get { return nObjectInfo; } }
            public bool IsView { get { return isView; } set { isView = value; } }
            public string ViewDefinition { get { return viewDefinition; } set { viewDefinition = value; } }
        }

        public class OdbQueryInfo
        {
            string name;
            OdbClassInfo classInfo;
            bool hasProcedure;
            List<FieldValueAttribute> fields = new List<FieldValueAttribute>();

            public OdbQueryInfo(string name, OdbClassInfo classInfo, bool hasProcedure)
            {
                this.name = name;
                this.classInfo = classInfo;
                this.hasProcedure = hasProcedure;
            }

            public string Name { get { return name; } }
            public OdbClassInfo ClassInfo { get { return classInfo; } }
            public bool HasProcedure { get { return hasProcedure; } }
            public List<FieldValueAttribute> Fields { get { return fields; } }
        }
    }
}
