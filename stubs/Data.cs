// Stand-in for the host ORM framework: what a statement is built for.
using Nolics.ORMapper.Engine;

namespace Nolics.ORMapper.Data
{
    public enum SQLCrudOperations { Insert, Update, Delete, SelectQuery, Aggregate }

    public class StmtContext
    {
        SQLCrudOperations operation;
        OdbClassManager.OdbClassInfo classInfo;
        OdbClassManager.OdbQueryInfo queryInfo;

        public StmtContext(SQLCrudOperations operation, OdbClassManager.OdbClassInfo classInfo, OdbClassManager.OdbQueryInfo queryInfo)
        {
            this.operation = operation;
            this.classInfo = classInfo;
            this.queryInfo = queryInfo;
        }

        public SQLCrudOperations Operation { get { return operation; } }
        public OdbClassManager.OdbClassInfo ClassInfo { get { return classInfo; } }
        public OdbClassManager.OdbQueryInfo QueryInfo { get { return queryInfo; } }
    }
}
