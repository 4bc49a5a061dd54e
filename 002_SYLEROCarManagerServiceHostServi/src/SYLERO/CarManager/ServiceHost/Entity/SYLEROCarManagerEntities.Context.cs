using SYLERO.CarManager.ServiceHost.Common.Helpers;
using SYLERO.CarManager.ServiceHost.Model;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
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
        private static readonly ConcurrentDictionary<string, SQLiteConnection> scopedConnections = new ConcurrentDictionary<string, SQLiteConnection>();
        private static readonly object schemaLock = new object();
        private static bool schemaReady;

        static SYLEROCarManagerEntities()
        {
            Database.SetInitializer<SYLEROCarManagerEntities>(null);
        }

        public SYLEROCarManagerEntities()
            : this(Transaction.Current)
        {
        }

        private SYLEROCarManagerEntities(Transaction transaction)
            : base(OpenConnection(transaction), transaction == null)
        {
        }

        private SYLEROCarManagerEntities(DbConnection connection)
            : base(connection, true)
        {
        }

        public static SYLEROCarManagerEntities CreateEntities()
        {
            return new SYLEROCarManagerEntities();
        }

        public static string DatabasePath
        {
            get { return Path.Combine(CommonHelper.DataDirectory, "SYLEROCarManager.db"); }
        }

        private static string ConnectionString
        {
            get { return new SQLiteConnectionStringBuilder { DataSource = DatabasePath, BusyTimeout = 5000 }.ConnectionString; }
        }

        private static DbConnection OpenConnection(Transaction transaction)
        {
            EnsureSchema();
            if (transaction == null)
            {
                // 事务范围外创建的上下文自带一个连接，创建时即打开：EF 不关闭它，之后在事务范围内使用时只把它登记到该事务，
                // 不会每次操作都另开一个被锁住的连接（using 上下文在 using TransactionScope 之前的写法）
                var own = new SQLiteConnection(ConnectionString);
                own.Open();
                return own;
            }
            return scopedConnections.GetOrAdd(transaction.TransactionInformation.LocalIdentifier, key =>
            {
                var connection = new SQLiteConnection(ConnectionString);
                connection.Open();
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
                if (!File.Exists(DatabasePath))
                {
                    Directory.CreateDirectory(CommonHelper.DataDirectory);
                    using (var context = new SYLEROCarManagerEntities(new SQLiteConnection(ConnectionString)))
                    {
                        var workspace = ((IObjectContextAdapter)context).ObjectContext.MetadataWorkspace;
                        var container = workspace.GetItems<EntityContainer>(DataSpace.SSpace).Single();
                        foreach (var set in container.BaseEntitySets.OfType<EntitySet>())
                        {
                            context.Database.ExecuteSqlCommand(CreateTableSql(set));
                        }
                    }
                }
                schemaReady = true;
            }
        }

        private static string CreateTableSql(EntitySet set)
        {
            var keys = set.ElementType.KeyMembers.Select(k => k.Name).ToList();
            var columns = set.ElementType.Properties.Select(p =>
            {
                if (keys.Count == 1 && keys[0] == p.Name && p.IsStoreGeneratedIdentity)
                {
                    return string.Format("\"{0}\" INTEGER PRIMARY KEY AUTOINCREMENT", p.Name);
                }
                return string.Format("\"{0}\" {1}", p.Name, p.TypeUsage.EdmType.Name);
            }).ToList();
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
            return systemDocments.Concat(docments).ToList();
        }

        /// <summary>
        /// 原存储过程 PROCEDURE_SelectAllSoftwares：生产系统下挂的软件（Type 1，带项目和系统）与未作废的常规软件（Type 3）
        /// </summary>
        public virtual IEnumerable<PROCEDURE_SelectAllSoftwares_Result> PROCEDURE_SelectAllSoftwares()
        {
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

    public class SYLEROCarManagerConfiguration : DbConfiguration
    {
        public SYLEROCarManagerConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            SetProviderFactoryResolver(new ProviderFactoryResolver());
        }

        private class ProviderFactoryResolver : IDbProviderFactoryResolver
        {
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
