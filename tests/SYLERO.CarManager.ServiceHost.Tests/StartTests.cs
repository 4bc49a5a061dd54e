/*
 * Tests start-up wiring of the service host. Register fills the Session lists from rows the test
 * adds to the database. The socket server records a connecting client in
 * Session.Instance.DictionaeryIps and delivers a message to it by its id. Once the client closes,
 * the server drops that id. WaitFor polls for these session changes because they are checked by
 * repeated probing rather than right after a call.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Common.Helpers;
using SYLERO.CarManager.ServiceHost.Entity;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    public class StartTests
    {
        [Fact]
        public void RegisterLoadsTheSessionListsFromTheDatabase()
        {
            // The two staff rows differ only in IsDelete, so the asserts show that Register keeps
            // the row with 0 and leaves out the row with 1.
            TestServer.Add(new StaffInfo { Name = "在职员工", IsDelete = 0 });
            TestServer.Add(new StaffInfo { Name = "离职员工", IsDelete = 1 });
            TestServer.Add(new CustomerInfo { Name = "客户甲" });
            TestServer.Add(new FactoryInfo { FactoryName = "厂家甲" });
            TestServer.Add(new DeviceType { TypeName = "类型甲" });
            TestServer.Add(new ProjectManagement { ProjectName = "项目甲" });

            TestServer.Register();

            Assert.Contains(Session.Instance.AllStaffOInfos, s => s.Name == "在职员工");
            Assert.DoesNotContain(Session.Instance.AllStaffOInfos, s => s.Name == "离职员工");
            Assert.Contains(Session.Instance.AllCustomerInfos, c => c.Name == "客户甲");
            Assert.Contains(Session.Instance.AllFactoryInfos, f => f.FactoryName == "厂家甲");
            Assert.Contains(Session.Instance.AllDeviceTypes, t => t.TypeName == "类型甲");
            Assert.Contains(Session.Instance.AllProjectInfos, p => p.ProjectName == "项目甲");
        }

        [Fact]
        public void SocketServerEntersAClientSendsToItAndRemovesItOnDisconnect()
        {
            // The answer is discarded; the request is only made before the socket connect.
            TestServer.Get("api/Device/GetAllDeviceTypes?token=");
            // The client connects one above the configured Port value, so a Port of 8080 would
            // give 8081.
            int port = int.Parse(CommonHelper.Instance.GetServiceConfig("Port")) + 1;
            var address = IPAddress.Parse(CommonHelper.Instance.GetServiceConfig("SocketAddress"));
            // Keys present before connecting are copied into a list, so the new client's id is the
            // first key not in it.
            var before = Session.Instance.DictionaeryIps.Keys.ToList();
            using (var client = new TcpClient())
            {
                client.Connect(address, port);
                // The cast to int? makes FirstOrDefault give null instead of 0 while no new key
                // exists, so WaitFor keeps polling.
                int id = WaitFor(() => Session.Instance.DictionaeryIps.Keys.Except(before).Cast<int?>().FirstOrDefault());
                Assert.Equal(address.ToString(), Session.Instance.DictionaeryIps[id]);

                SocketServerHelper.Instance.SendMessage("FF0801", id);
                var buffer = new byte[16];
                client.ReceiveTimeout = 5000;
                int read = client.GetStream().Read(buffer, 0, buffer.Length);
                Assert.Equal("FF0801", Encoding.UTF8.GetString(buffer, 0, read));

                client.Close();
                // The probe gives null while the id is still present and true once it is gone, so
                // WaitFor returns only after the removal or throws on timeout.
                Assert.True(WaitFor(() => Session.Instance.DictionaeryIps.ContainsKey(id) ? (bool?)null : true) == true);
            }
        }

        /// <summary>
        /// Calls probe up to 100 times, 50 ms apart (about 5 s in all), returns the first non-null
        /// value and throws TimeoutException if none appears.
        /// </summary>
        private static T WaitFor<T>(Func<T?> probe) where T : struct
        {
            for (int i = 0; i < 100; i++)
            {
                var value = probe();
                if (value.HasValue)
                {
                    return value.Value;
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException();
        }
    }
}
