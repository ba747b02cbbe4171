using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Enterprise.Tests;
using peldaBex;
using QueryPath.Tests;
using Xunit;

namespace PeldaBex.Tests
{
    /// <summary>
    /// The reference-data caches of peldaBex through the query-server stand-in, on a database
    /// made from 033_peldaBex/sql/xlab.sql.
    /// </summary>
    public class PersistentTests : IClassFixture<QueryServerFixture>
    {
        private readonly QueryServerFixture m_fx;

        public PersistentTests(QueryServerFixture fx_)
        {
            m_fx = fx_;
            if (m_fx.Db.Scalar("SHOW TABLES LIKE 'billingtype'") == null)
                m_fx.Db.LoadScript(Path.Combine(TestUtil.Root, "033_peldaBex", "sql", "xlab.sql"));
        }

        [Fact]
        public void ReadAllPersistentLoadsEveryCache()
        {
            m_fx.Db.LoadScript(Path.Combine(TestUtil.Root, "tests", "PeldaBex.Tests", "PersistentRows.sql"));
            BuildPersistent.m_ModelDict.Clear();
            BuildPersistent.ReadAllPersistent();

            Assert.Equal(50, BuildPersistent.m_ModelDict.Count);
            foreach (var entry in BuildPersistent.m_ModelDict)
            {
                Type model = entry.Value.Method.DeclaringType;
                // Some models keep no Status; they only log their errors.
                var status = model.GetField("Status")?.GetValue(null) as DataBaseStatus;
                Assert.True(status == null || status.Status != eDbStatus.Error, status?.Message);
                var rows = (ICollection)model.GetField("Persistent").GetValue(null);
                Assert.True(rows.Count > 0, model.Name + " loaded no rows");
            }

            // The caches are joined up: a test with its results and their ranges, a host with its
            // parameters, maps and device, a physician with the location linked to it.
            TestsDto test = TestModel.Persistent.Find(t => t.ts_code == "GLU");
            Assert.Equal(new[] { "CAL", "GLU" }, test.resultsList.Select(r => r.rs_code).OrderBy(c => c));
            ResultsDto glu = ResultsModel.Persistent.Find(r => r.rs_code == "GLU");
            Assert.Equal(110m, Assert.Single(glu.referenceRangeList).refrng_high);
            Assert.Equal("[GLU]*2", ResultsModel.Persistent.Find(r => r.rs_code == "CAL").calculation.calc_calc);
            Assert.Equal("Yellow", Assert.Single(ResultsModel.Persistent.Find(r => r.rs_code == "COL").alphaResultList).ars_desc);
            HostDto host = Assert.Single(HostModel.Persistent);
            Assert.Equal("utf8", host.parms.hostparmencoding);
            Assert.Equal("G", Assert.Single(host.x_order).hxo_code);
            Assert.Equal("Host", host.dev_name);
        }

        [Fact]
        public void BillingTypeInsertOrUpdateRoundTrip()
        {
            var dto = new BillingTypeDto { bt_code = "RT", bt_description = "Round trip", Status = eStatus.New };
            Assert.True(BillingTypeModel.InsertOrUpdate(dto), BillingTypeModel.Status.Message);
            Assert.True(dto.bt_id > 0);
            Assert.Equal(eStatus.Existing, dto.Status);
            Assert.Equal("Round trip", m_fx.Db.Scalar("SELECT bt_description FROM billingtype WHERE bt_id = " + dto.bt_id));
            Assert.Same(dto, BillingTypeModel.FromCode("RT"));

            dto.bt_description = "Changed";
            dto.Status = eStatus.Dirty;
            Assert.True(BillingTypeModel.InsertOrUpdate(dto), BillingTypeModel.Status.Message);
            Assert.Equal("Changed", m_fx.Db.Scalar("SELECT bt_description FROM billingtype WHERE bt_id = " + dto.bt_id));
            Assert.Single(BillingTypeModel.Persistent, b => b.bt_code == "RT");

            dto.Status = eStatus.Delete;
            Assert.True(BillingTypeModel.InsertOrUpdate(dto), BillingTypeModel.Status.Message);
            Assert.Null(m_fx.Db.Scalar("SELECT bt_id FROM billingtype WHERE bt_id = " + dto.bt_id));
            Assert.Null(BillingTypeModel.FromCode("RT"));
        }
    }
}
