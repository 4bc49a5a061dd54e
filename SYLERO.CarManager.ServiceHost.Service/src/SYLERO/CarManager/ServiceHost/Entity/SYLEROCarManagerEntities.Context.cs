/*
 * Supplies the Entity Framework 6 context over one SQLite database file and chooses the connection
 * each context instance uses. Public construction goes through OpenConnection, which runs
 * EnsureSchema and then returns one of two connections. With no ambient transaction it is a new
 * connection owned by the context; inside one it is a connection shared by every context in the
 * same ambient transaction, keyed by that transaction's local identifier. The
 * OneConnectionPerTransaction interceptor, registered by SYLEROCarManagerConfiguration, reads and
 * fills the same static dictionaries so that only one connection enlists per transaction.
 * TransactionCompleted handlers clear those entries, and two methods rebuild former stored
 * procedure results with LINQ.
 */
using SYLERO.CarManager.ServiceHost.Common.Helpers;
using SYLERO.CarManager.ServiceHost.Model;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.IO;
using System.Linq;
using System.Transactions;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    /// <summary>
    /// 数据库上下文：SQLite 数据库文件 App_Data/SYLEROCarManager.db，文件不存在时按实体模型建表。
    /// 在 TransactionScope 内，同一环境事务中创建的上下文共用一个已打开的连接（SQLite 同一时刻只允许一个写连接），事务结束时关闭。
    /// </summary>
    [DbConfigurationType(typeof(SYLEROCarManagerConfiguration))]
    public partial class SYLEROCarManagerEntities
    {
        /// <summary>
        /// Connections opened by OpenConnection for contexts created inside a transaction scope,
        /// keyed by Transaction.TransactionInformation.LocalIdentifier. The context does not own
        /// them (contextOwnsConnection is false when a transaction is present), so this dictionary
        /// holds each one until its TransactionCompleted handler removes and disposes it. The
        /// interceptor treats an entry here as the one connection allowed to enlist in that
        /// transaction.
        /// </summary>
        private static readonly ConcurrentDictionary<string, SQLiteConnection> scopedConnections = new ConcurrentDictionary<string, SQLiteConnection>();
        // 范围外创建、在范围内第一个登记到事务的自带连接：它就是该事务的连接
        private static readonly ConcurrentDictionary<string, SQLiteConnection> enlistedConnections = new ConcurrentDictionary<string, SQLiteConnection>();
        /// <summary>
        /// Guards schemaReady so that concurrent first constructions build the database only once;
        /// after the first completed pass, every later call returns at once without touching the
        /// file system.
        /// </summary>
        private static readonly object schemaLock = new object();
        private static bool schemaReady;

        static SYLEROCarManagerEntities()
        {
            // A null initializer turns off EF's own database initialization for this context, so
            // creating the file, tables and views is left entirely to EnsureSchema.
            Database.SetInitializer<SYLEROCarManagerEntities>(null);
        }

        /// <summary>
        /// Transaction.Current is captured when the context is constructed. A context created
        /// before a TransactionScope therefore keeps its own connection even when it is later used
        /// inside the scope.
        /// </summary>
        public SYLEROCarManagerEntities()
            : this(Transaction.Current)
        {
        }

        /// <summary>
        /// contextOwnsConnection is true only when there is no transaction. An owned connection is
        /// disposed with the context, while a shared one outlives each context until its
        /// transaction completes.
        /// </summary>
        private SYLEROCarManagerEntities(Transaction transaction)
            : base(OpenConnection(transaction), transaction == null)
        {
        }

        /// <summary>
        /// Used only by EnsureSchema. It skips OpenConnection, which would call EnsureSchema again
        /// while the re-entrant lock is held on the same thread and schemaReady is still false. It
        /// hands EF an unopened connection that the context owns and disposes.
        /// </summary>
        private SYLEROCarManagerEntities(DbConnection connection)
            : base(connection, true)
        {
        }

        /// <summary>
        /// Same as the parameterless constructor, so the result is bound to whatever
        /// Transaction.Current is at the moment of the call.
        /// </summary>
        public static SYLEROCarManagerEntities CreateEntities()
        {
            return new SYLEROCarManagerEntities();
        }

        public static string DatabasePath
        {
            // Recomputed from CommonHelper.DataDirectory on every read; both EnsureSchema and the
            // connection string depend on it.
            get { return Path.Combine(CommonHelper.DataDirectory, "SYLEROCarManager.db"); }
        }

        /// <summary>
        /// BusyTimeout is in milliseconds: a connection that finds the database locked keeps
        /// retrying for up to 5000 ms before the command fails. A new string is built on each read.
        /// </summary>
        private static string ConnectionString
        {
            // 预写日志（WAL）：读不挡提交。回滚日志下，一个边读边查的请求持有读锁，另一个事务提交时等它、它又等那个提交，
            // 提交失败后该事务的连接一直持锁
            get { return new SQLiteConnectionStringBuilder { DataSource = DatabasePath, BusyTimeout = 5000, JournalMode = SQLiteJournalModeEnum.Wal }.ConnectionString; }
        }

        private static DbConnection OpenConnection(Transaction transaction)
        {
            // Runs before any connection is opened, so the first connection of the process already
            // sees a file with its tables and views.
            EnsureSchema();
            if (transaction == null)
            {
                // 事务范围外创建的上下文自带一个连接，创建时即打开：EF 不关闭它，之后在事务范围内使用时只把它登记到该事务，
                // 不会每次操作都另开一个被锁住的连接（using 上下文在 using TransactionScope 之前的写法）
                var own = new SQLiteConnection(ConnectionString);
                own.Open();
                return own;
            }
            SQLiteConnection enlisted;
            // A connection created outside the scope may already have enlisted in this
            // transaction, as recorded by the interceptor. Returning it keeps later contexts in
            // the scope on that same connection instead of opening one that would wait on its
            // write lock.
            if (enlistedConnections.TryGetValue(transaction.TransactionInformation.LocalIdentifier, out enlisted))
            {
                return enlisted;
            }
            // The first context created inside a transaction opens the shared connection; later
            // contexts in the same transaction get the stored instance.
            return scopedConnections.GetOrAdd(transaction.TransactionInformation.LocalIdentifier, key =>
            {
                var connection = new SQLiteConnection(ConnectionString);
                connection.Open();
                // Fires when the transaction commits or aborts. TryRemove makes sure the
                // connection is disposed once and that later lookups for that identifier miss.
                transaction.TransactionCompleted += (sender, e) =>
                {
                    SQLiteConnection done;
                    if (scopedConnections.TryRemove(key, out done))
                    {
                        done.Dispose();
                    }
                };
                return connection;
            });
        }

        /// <summary>
        /// 数据库文件不存在时创建它，并按上下文的存储模型建表
        /// </summary>
        private static void EnsureSchema()
        {
            lock (schemaLock)
            {
                if (schemaReady)
                {
                    return;
                }
                // Only the file's existence is checked: an existing file is used as it is, and no
                // missing tables or views are added to it.
                if (!File.Exists(DatabasePath))
                {
                    // Creating the directory first guarantees it exists for the File.Delete calls,
                    // which do not throw when the files themselves are missing.
                    Directory.CreateDirectory(CommonHelper.DataDirectory);
                    // 旧数据库留下的预写日志不能用到新文件上
                    File.Delete(DatabasePath + "-wal");
                    File.Delete(DatabasePath + "-shm");
                    // The connection is not opened here; EF opens and closes it around each
                    // command, and disposing the context disposes it.
                    using (var context = new SYLEROCarManagerEntities(new SQLiteConnection(ConnectionString)))
                    {
                        var workspace = ((IObjectContextAdapter)context).ObjectContext.MetadataWorkspace;
                        // Single requires exactly one store-space entity container in the model
                        // and throws otherwise.
                        var container = workspace.GetItems<EntityContainer>(DataSpace.SSpace).Single();
                        // Entity sets whose table name is a key in views get no table. The views
                        // are created after this loop because their SELECT reads the tables made
                        // here.
                        foreach (var set in container.BaseEntitySets.OfType<EntitySet>().Where(s => !views.ContainsKey(s.Table)))
                        {
                            context.Database.ExecuteSqlCommand(CreateTableSql(set));
                        }
                        foreach (var view in views)
                        {
                            // The view name and its SELECT text are taken from the dictionary and
                            // inserted exactly as written.
                            context.Database.ExecuteSqlCommand(string.Format("CREATE VIEW \"{0}\" AS {1}", view.Key, view.Value));
                        }
                    }
                }
                // Also reached when the file already existed, so every later construction skips
                // the existence check.
                schemaReady = true;
            }
        }

        /// <summary>
        /// 旧数据库的视图：这些实体集按表名建成视图，不建表
        /// </summary>
        private static readonly Dictionary<string, string> views = new Dictionary<string, string>
        {
            // 产品记录及其生产系统、生产信息、项目和系统
            {
                "ProductionSystemRecordViews",
                "SELECT r.\"Id\", r.\"No\", r.\"CheckDate\", r.\"DeliverManagerId\", IFNULL(s.\"SystemId\", 0) AS \"SystemId\", " +
                "IFNULL(r.\"ProductionSystemId\", 0) AS \"ProductionSystemId\", IFNULL(r.\"ChargerId\", 0) AS \"ChargerId\", r.\"SystemName\", " +
                "IFNULL(p.\"ProjectId\", 0) AS \"ProjectId\", pm.\"ProjectName\", pm.\"ProjectNo\", r.\"InerCheckDate\", r.\"DeliverDate\", " +
                "r.\"Status\", IFNULL(r.\"State\", 0) AS \"State\", p.\"Name\" AS \"productionName\", p.\"No\" AS \"productionNo\", " +
                "r.\"IsDelete\" AS \"IsRecodeDelete\", p.\"Status\" AS \"pStatus\", r.\"SystemNo\", r.\"SystemModel\", " +
                "IFNULL(si.\"TypeId\", 0) AS \"SystemTypeId\", IFNULL(r.\"IsScrap\", 0) AS \"IsScrap\", r.\"ProjectId\" AS \"OutProjectId\", " +
                "r.\"Remark\", s.\"ProductionId\" AS \"productionId\" " +
                "FROM \"ProductionSystemRecodes\" r " +
                "LEFT JOIN \"ProductionSystems\" s ON s.\"Id\" = r.\"ProductionSystemId\" " +
                "LEFT JOIN \"ProductionInfoes\" p ON p.\"Id\" = s.\"ProductionId\" " +
                "LEFT JOIN \"ProjectManagements\" pm ON pm.\"Id\" = p.\"ProjectId\" " +
                "LEFT JOIN \"SystemInfoes\" si ON si.\"Id\" = s.\"SystemId\""
            }
        };

        /// <summary>
        /// 每个环境事务只登记一个连接：另一个连接（范围外创建的上下文在范围内读数据，如延迟加载）不再登记，
        /// 以自动提交方式执行，否则它的 BEGIN 会被该事务的写锁挡住
        /// </summary>
        internal class OneConnectionPerTransaction : IDbConnectionInterceptor
        {
            /// <summary>
            /// EF calls this before a connection enlists in an ambient transaction. The connection
            /// allowed to enlist is the shared one from scopedConnections if one exists; otherwise
            /// it is the first SQLiteConnection that reaches here for that transaction. Any other
            /// connection has execution suppressed, so it does not enlist and its commands run in
            /// autocommit mode.
            /// </summary>
            public void EnlistingTransaction(DbConnection connection, EnlistTransactionInterceptionContext interceptionContext)
            {
                var transaction = interceptionContext.Transaction;
                var own = connection as SQLiteConnection;
                // With no ambient transaction, or with a connection that is not a
                // SQLiteConnection, enlistment proceeds untouched.
                if (transaction == null || own == null)
                {
                    return;
                }
                var key = transaction.TransactionInformation.LocalIdentifier;
                SQLiteConnection scoped;
                if (!scopedConnections.TryGetValue(key, out scoped))
                {
                    // TryAdd succeeds for only one connection per transaction identifier; a
                    // connection that loses reads the winner back a few steps below.
                    if (enlistedConnections.TryAdd(key, own))
                    {
                        // Only the dictionary entry is removed here; the connection itself belongs
                        // to the context that created it.
                        transaction.TransactionCompleted += (sender, e) =>
                        {
                            SQLiteConnection done;
                            enlistedConnections.TryRemove(key, out done);
                        };
                    }
                    enlistedConnections.TryGetValue(key, out scoped);
                }
                // Example: context A, created before the scope, enlists first and is recorded.
                // Context B, also created before the scope, then enlists in the same transaction,
                // finds A, differs from it, and is suppressed. Context C, created inside the
                // scope, received A from OpenConnection and so is not suppressed.
                if (scoped != own)
                {
                    interceptionContext.SuppressExecution();
                }
            }

            /// <summary>
            /// The remaining interface members are empty; only enlistment needs interception.
            /// </summary>
            public void EnlistedTransaction(DbConnection connection, EnlistTransactionInterceptionContext interceptionContext) { }
            public void BeginningTransaction(DbConnection connection, BeginTransactionInterceptionContext interceptionContext) { }
            public void BeganTransaction(DbConnection connection, BeginTransactionInterceptionContext interceptionContext) { }
            public void Closing(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
            public void Closed(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
            public void ConnectionStringGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
            public void ConnectionStringGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
            public void ConnectionStringSetting(DbConnection connection, DbConnectionPropertyInterceptionContext<string> interceptionContext) { }
            public void ConnectionStringSet(DbConnection connection, DbConnectionPropertyInterceptionContext<string> interceptionContext) { }
            public void ConnectionTimeoutGetting(DbConnection connection, DbConnectionInterceptionContext<int> interceptionContext) { }
            public void ConnectionTimeoutGot(DbConnection connection, DbConnectionInterceptionContext<int> interceptionContext) { }
            public void DatabaseGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
            public void DatabaseGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
            public void DataSourceGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
            public void DataSourceGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
            public void Disposing(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
            public void Disposed(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
            public void Opening(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
            public void Opened(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
            public void ServerVersionGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
            public void ServerVersionGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
            public void StateGetting(DbConnection connection, DbConnectionInterceptionContext<System.Data.ConnectionState> interceptionContext) { }
            public void StateGot(DbConnection connection, DbConnectionInterceptionContext<System.Data.ConnectionState> interceptionContext) { }
        }

        /// <summary>
        /// Builds a CREATE TABLE statement from a store-model entity set: every property becomes a
        /// quoted column typed by its store type name, with no length, nullability or foreign key
        /// clauses. Example: a store-generated key Id plus Name gives CREATE TABLE "T" ("Id"
        /// INTEGER PRIMARY KEY AUTOINCREMENT, "Name" followed by its type). Keys A and B give the
        /// columns followed by PRIMARY KEY ("A", "B").
        /// </summary>
        private static string CreateTableSql(EntitySet set)
        {
            var keys = set.ElementType.KeyMembers.Select(k => k.Name).ToList();
            var columns = set.ElementType.Properties.Select(p =>
            {
                // SQLite allows AUTOINCREMENT only on a column declared INTEGER PRIMARY KEY, so a
                // single store-generated key gets that declaration inline.
                if (keys.Count == 1 && keys[0] == p.Name && p.IsStoreGeneratedIdentity)
                {
                    return string.Format("\"{0}\" INTEGER PRIMARY KEY AUTOINCREMENT", p.Name);
                }
                return string.Format("\"{0}\" {1}", p.Name, p.TypeUsage.EdmType.Name);
            }).ToList();
            // Repeats the test above so the primary key is declared exactly once. It is inline for
            // a single store-generated key; otherwise it is added as a table constraint, including
            // for a single key that is not store-generated.
            if (!(keys.Count == 1 && set.ElementType.Properties[keys[0]].IsStoreGeneratedIdentity))
            {
                columns.Add(string.Format("PRIMARY KEY ({0})", string.Join(", ", keys.Select(k => "\"" + k + "\""))));
            }
            return string.Format("CREATE TABLE \"{0}\" ({1})", set.Table, string.Join(", ", columns));
        }

        /// <summary>
        /// Mono 在 scope.Complete() 之后读取事务的 TransactionInformation 会抛异常，而 EF 释放上下文时要读它
        /// （using 上下文写在 using TransactionScope 之内、Complete 在上下文释放之前的写法），故释放时屏蔽环境事务
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            using (new TransactionScope(TransactionScopeOption.Suppress))
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// 原存储过程 PROCEDURE_SelectAllDocments：生产系统下挂的文档（Type 1，带项目和系统）与未作废的常规文档（Type 8）
        /// </summary>
        public virtual IEnumerable<PROCEDURE_SelectAllDocments_Result> PROCEDURE_SelectAllDocments()
        {
            // The inner joins keep only links whose document, inner type, production system and
            // production all exist. The query runs in the database, and ToList materializes it
            // before the second query starts.
            var systemDocments = (from pd in ProductionDocments
                                  join d in DocmentInfoes on pd.DocmentId equals (int?)d.Id
                                  join t in ProductSystemInerTypes on pd.ProductionSystemInerTypeId equals (int?)t.Id
                                  join s in ProductionSystems on t.ProductionSystemId equals s.Id
                                  join p in ProductionInfoes on s.ProductionId equals (int?)p.Id
                                  where pd.IsDelete != 1 && d.IsDelete != 1
                                  select new PROCEDURE_SelectAllDocments_Result
                                  {
                                      DocmentId = d.Id,
                                      DocmentName = d.Name,
                                      FilePath = d.FTPPath,
                                      FileIcon = d.FileIcon,
                                      FileSize = d.FileSize,
                                      Datetime = d.UpTime,
                                      ProjectId = p.ProjectId,
                                      SystemName = s.SystemName,
                                      SystemNo = s.SystemNo,
                                      Type = 1
                                  }).ToList();
            // Every document whose IsDelete is not 1 is loaded and projected in memory, with the
            // project and system fields left at their defaults. This list is not filtered by
            // links, so a linked document appears both here and in the Type 1 list.
            var docments = DocmentInfoes.Where(d => d.IsDelete != 1).ToList().Select(d => new PROCEDURE_SelectAllDocments_Result
            {
                DocmentId = d.Id,
                DocmentName = d.Name,
                FilePath = d.FTPPath,
                FileIcon = d.FileIcon,
                FileSize = d.FileSize,
                Datetime = d.UpTime,
                Type = 8
            });
            // The Type 1 rows come first, followed by the Type 8 rows.
            return systemDocments.Concat(docments).ToList();
        }

        /// <summary>
        /// 原存储过程 PROCEDURE_SelectAllSoftwares：生产系统下挂的软件（Type 1，带项目和系统）与未作废的常规软件（Type 3）
        /// </summary>
        public virtual IEnumerable<PROCEDURE_SelectAllSoftwares_Result> PROCEDURE_SelectAllSoftwares()
        {
            // Same shape as PROCEDURE_SelectAllDocments, but over software links, with OperaTime
            // used as the date.
            var systemSoftwares = (from ps in ProductionSoftWares
                                   join w in SoftWareInfoes on ps.SoftWareId equals (int?)w.Id
                                   join t in ProductSystemInerTypes on ps.ProductionSystemInerTypeId equals (int?)t.Id
                                   join s in ProductionSystems on t.ProductionSystemId equals s.Id
                                   join p in ProductionInfoes on s.ProductionId equals (int?)p.Id
                                   where ps.IsDelete != 1 && w.IsDelete != 1
                                   select new PROCEDURE_SelectAllSoftwares_Result
                                   {
                                       SoftwareId = w.Id,
                                       SoftwareName = w.Name,
                                       FilePath = w.FTPPath,
                                       FileIcon = w.FileIcon,
                                       FileSize = w.FileSize,
                                       Datetime = w.OperaTime,
                                       ProjectId = p.ProjectId,
                                       SystemName = s.SystemName,
                                       SystemNo = s.SystemNo,
                                       Type = 1
                                   }).ToList();
            // Every software whose IsDelete is not 1 becomes a Type 3 row, including software
            // already returned as a Type 1 row.
            var softwares = SoftWareInfoes.Where(w => w.IsDelete != 1).ToList().Select(w => new PROCEDURE_SelectAllSoftwares_Result
            {
                SoftwareId = w.Id,
                SoftwareName = w.Name,
                FilePath = w.FTPPath,
                FileIcon = w.FileIcon,
                FileSize = w.FileSize,
                Datetime = w.OperaTime,
                Type = 3
            });
            return systemSoftwares.Concat(softwares).ToList();
        }
    }

    /// <summary>
    /// Applied to the context through the DbConfigurationType attribute. It registers the SQLite
    /// ADO.NET factory and the EF6 provider factory under their invariant names and takes the EF
    /// provider services from the EF6 provider. The interceptor added here sees enlistments of the
    /// connections EF handles under this configuration.
    /// </summary>
    public class SYLEROCarManagerConfiguration : DbConfiguration
    {
        public SYLEROCarManagerConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            SetProviderFactoryResolver(new ProviderFactoryResolver());
            AddInterceptor(new SYLEROCarManagerEntities.OneConnectionPerTransaction());
        }

        private class ProviderFactoryResolver : IDbProviderFactoryResolver
        {
            /// <summary>
            /// A SQLiteConnection maps straight to SQLiteFactory; any other connection falls back
            /// to DbProviderFactories.GetFactory.
            /// </summary>
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                if (connection is SQLiteConnection)
                {
                    return SQLiteFactory.Instance;
                }
                return DbProviderFactories.GetFactory(connection);
            }
        }
    }
}
