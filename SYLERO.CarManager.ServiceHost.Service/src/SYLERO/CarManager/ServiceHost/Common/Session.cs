/*
 * A single shared in-memory store for the service: cached lists of base data, the map from
 * connected client ids to addresses, and issued login tokens. Services replace a list whole after
 * a change, as CustomerService does for customers. The client map is written by the socket threads
 * in SocketServerHelper. Tokens live only in memory, so they are lost when the process restarts.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace SYLERO.CarManager.ServiceHost.Common
{
    /// <summary>
    /// 服务端共享数据：基础资料缓存、已连接的客户端与登录令牌
    /// </summary>
    public class Session
    {
        private static readonly Session instance = new Session();
        private readonly ConcurrentDictionary<string, UserInfo> tokens = new ConcurrentDictionary<string, UserInfo>();

        public static Session Instance
        {
            get { return instance; }
        }

        public List<StaffInfo> AllStaffOInfos { get; set; } = new List<StaffInfo>();
        public List<CustomerInfo> AllCustomerInfos { get; set; } = new List<CustomerInfo>();
        public List<FactoryInfo> AllFactoryInfos { get; set; } = new List<FactoryInfo>();
        public List<DeviceType> AllDeviceTypes { get; set; } = new List<DeviceType>();
        public List<ProjectManagement> AllProjectInfos { get; set; } = new List<ProjectManagement>();
        public List<ContractInfo> AllContractInfoes { get; set; } = new List<ContractInfo>();

        /// <summary>
        /// 已连接的客户端：连接编号 -> 客户端地址
        /// </summary>
        public ConcurrentDictionary<int, string> DictionaeryIps { get; } = new ConcurrentDictionary<int, string>();

        /// <summary>
        /// 登录成功后发放一个新令牌
        /// </summary>
        public string AddToken(UserInfo user)
        {
            // A new random GUID in 32-digit form with no hyphens. A user who logs in again gets
            // another token, and earlier tokens stay valid because nothing here removes them.
            string token = Guid.NewGuid().ToString("N");
            tokens[token] = user;
            return token;
        }

        public bool CheckeToken(string token)
        {
            return !string.IsNullOrEmpty(token) && tokens.ContainsKey(token);
        }
    }
}
