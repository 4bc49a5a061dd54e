/*
 * Drives the CertificateInfo API through TestServer and checks results straight in the database
 * through TestServer.Db(). Writes post the token, a pageIndex and the JSON-serialized payload; for
 * AddRecodAndCertificate, pageIndex carries the certificate id. The tests cover adding, modifying
 * and deleting certificates, linking production records to a certificate, the list offered for a
 * record, paging and lookup by id, and an unknown token.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Linq;
using Xunit;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    public class CertificateInfoTests
    {
        private static JObject Post(string action, object data, int pageIndex = 0)
        {
            return TestServer.Post("api/CertificateInfo/" + action, new { Token = TestServer.Token, pageIndex = pageIndex, Data = JsonConvert.SerializeObject(data) });
        }

        /// <summary>
        /// Returns the new certificate's Id, which Add answers in Data.
        /// </summary>
        private static int AddCertificate(string name, int systemId)
        {
            return (int)Post("AddCertificateInfo", new CertificateInfo { Name = name, path = "/cert/" + name, ProductionsystemId = systemId })["Data"];
        }

        /// <summary>
        /// Reads the row directly from the database in a fresh context, so it gives null once the
        /// row is gone.
        /// </summary>
        private static CertificateInfo Stored(int id)
        {
            using (var db = TestServer.Db())
            {
                return db.CertificateInfoes.FirstOrDefault(c => c.Id == id);
            }
        }

        [Fact]
        public void CertificatesAreAddedModifiedAndDeleted()
        {
            var system = TestServer.Add(new ProductionSystem());
            int id = AddCertificate("合格证甲", system.Id);
            var added = Stored(id);
            Assert.Equal("合格证甲", added.Name);
            // A new certificate gets Extend 1 and a current Datetime even though neither was sent.
            Assert.Equal(1, added.Extend);
            Assert.True(added.Datetime > DateTime.Now.AddMinutes(-1));

            added.Name = "合格证甲v2";
            added.Extend = 0;
            Assert.True((bool)Post("ModifyCertificateInfo", added)["IsSuccess"]);
            Assert.Equal("合格证甲v2", Stored(id).Name);
            Assert.Equal(0, Stored(id).Extend);
            // Nothing changed, nothing saved: refused.
            Assert.Equal(100000003, (int)Post("ModifyCertificateInfo", added)["Code"]);
            added.Id = 999999;
            // An Id with no row is refused with the same code.
            Assert.Equal(100000003, (int)Post("ModifyCertificateInfo", added)["Code"]);

            int second = AddCertificate("合格证乙", system.Id);
            // One unknown id refuses the whole batch, so the existing certificate must still be
            // there.
            var missing = Post("DeleteCertificateInfo", new[] { new CertificateInfo { Id = id }, new CertificateInfo { Id = 999999 } });
            Assert.Equal(100000003, (int)missing["Code"]);
            Assert.NotNull(Stored(id));
            Assert.True((bool)Post("DeleteCertificateInfo", new[] { new CertificateInfo { Id = id }, new CertificateInfo { Id = second } })["IsSuccess"]);
            Assert.Null(Stored(id));
            Assert.Null(Stored(second));
        }

        [Fact]
        public void RecordsAreLinkedToOneCertificateAndListTheirOwnBeforeTheSystems()
        {
            var system = TestServer.Add(new ProductionSystem());
            var record = TestServer.Add(new ProductionSystemRecode { ProductionSystemId = system.Id });
            var bare = TestServer.Add(new ProductionSystemRecode { ProductionSystemId = system.Id });
            // These two certificates belong to no system (systemId 0) and can only be reached
            // through a record link.
            int first = AddCertificate("记录合格证一", 0);
            int own = AddCertificate("记录合格证二", 0);
            int ofSystem = AddCertificate("线体合格证", system.Id);
            int general = AddCertificate("线体通用合格证", system.Id);
            // general is switched to Extend 0 so that it behaves differently from ofSystem in the
            // lists below.
            var generalCertificate = Stored(general);
            generalCertificate.Extend = 0;
            Post("ModifyCertificateInfo", generalCertificate);

            var records = new[] { new ResProductionSystemRecode { Id = record.Id } };
            Assert.True((bool)Post("AddRecodAndCertificate", records, first)["IsSuccess"]);
            // Linking the record a second time replaces the first link, so a single link row
            // remains and it points to own.
            Assert.True((bool)Post("AddRecodAndCertificate", records, own)["IsSuccess"]);
            using (var db = TestServer.Db())
            {
                Assert.Equal(own, db.SystemRecodeDeliverOrCheckInfoes.Single(s => s.ProductionSystemRecordId == record.Id).CertificateId);
            }

            var listed = TestServer.Get("api/CertificateInfo/GetCertificateInfos?reordId=" + record.Id + "&token=" + TestServer.Token)["Data"];
            // For a linked record, the list starts with its own certificate and then adds the
            // system's certificates that have Extend 0. ofSystem, still at Extend 1, and the
            // unlinked first are left out.
            Assert.Equal(new[] { own, general }, listed.Select(c => (int)c["Id"]));
            listed = TestServer.Get("api/CertificateInfo/GetCertificateInfos?reordId=" + bare.Id + "&token=" + TestServer.Token)["Data"];
            // A record without a link gets all of its system's certificates, so the test does not
            // rely on their order.
            Assert.Equal(new[] { ofSystem, general }, listed.Select(c => (int)c["Id"]).OrderBy(i => i));

            // A record id with no row is refused.
            Assert.Equal(100000003, (int)TestServer.Get("api/CertificateInfo/GetCertificateInfos?reordId=999999&token=" + TestServer.Token)["Code"]);
        }

        [Fact]
        public void CertificatesOfASystemArePagedNewestFirstAndFoundById()
        {
            var system = TestServer.Add(new ProductionSystem());
            var ids = new[] { "页一", "页二", "页三" }.Select(n => AddCertificate(n, system.Id)).ToList();
            AddCertificate("别的线体", 0);

            var page = TestServer.Get("api/CertificateInfo/GetCertificateInfosByPage?pageIndex=1&pageSize=2&systemId=" + system.Id + "&token=" + TestServer.Token);
            Assert.Equal(3, (int)page["TotalCount"]);
            // Newest first: with pageSize 2, page 1 holds the third and second certificates and
            // page 2 the first. TotalCount counts only this system's three.
            Assert.Equal(new[] { ids[2], ids[1] }, page["Data"].Select(c => (int)c["Id"]));
            page = TestServer.Get("api/CertificateInfo/GetCertificateInfosByPage?pageIndex=2&pageSize=2&systemId=" + system.Id + "&token=" + TestServer.Token);
            Assert.Equal(new[] { ids[0] }, page["Data"].Select(c => (int)c["Id"]));

            Assert.Equal("页二", (string)TestServer.Get("api/CertificateInfo/QueryById?Id=" + ids[1] + "&token=" + TestServer.Token)["Data"]["Name"]);
            Assert.Equal(100000003, (int)TestServer.Get("api/CertificateInfo/QueryById?Id=999999&token=" + TestServer.Token)["Code"]);
        }

        [Fact]
        public void AnUnknownTokenIsRefused()
        {
            var answer = TestServer.Post("api/CertificateInfo/AddCertificateInfo", new { Token = "unknown", Data = JsonConvert.SerializeObject(new CertificateInfo { Name = "无权合格证" }) });
            Assert.Equal(100000005, (int)answer["Code"]);
            // The refused add must leave no certificate with this name.
            Assert.False(TestServer.Db().CertificateInfoes.Any(c => c.Name == "无权合格证"));
        }
    }
}
