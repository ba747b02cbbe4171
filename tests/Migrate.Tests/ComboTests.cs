/*
 * Builds a facility combo the way the migration form does, with the model's rows behind a Select
 * sentinel row, and checks which value it reports after each Set call.
 */
using System.Collections.Generic;
using Xunit;
using xWidgets;

namespace Migrate.Tests
{
    public class ComboTests
    {
        public class Facility
        {
            public int? fid { get; set; }
            public string fname { get; set; }
            public int? facility { get; set; }
        }

        [Fact]
        public void TheComboOffersTheFacilityRowsAndFallsBackToTheSentinel()
        {
            // As MakeCbOptions builds it: the Select row (-2) ahead of the model's rows, limited to facility 2.
            var select = new Facility { fid = (int)eBsAdditions.Select, fname = "Select Facility" };
            var rows = new List<Facility> { new Facility { fid = 1, fname = "A", facility = 1 }, new Facility { fid = 2, fname = "B", facility = 2 } };
            // FacilityId 2 with FacilityCol "facility" keeps only row B. The two items at 748 are
            // the Select row, whose facility is null, and B; row A, of facility 1, is left out.
            var options = new ExCb { DisplayMember = "fname", ValueMember = "fid", FacilityCol = "facility", FacilityId = 2, Opts = new List<int> { -2 }, Bs = ModelBs.MakeBs(rows, new List<Facility> { select }) };
            var cb = new GenericComboBoxEx();
            ModelBs.SetComboEx(cb, options);
            Assert.Equal(2, cb.Items.Count);

            // Row 1 is not among the items, so setting it leaves the Select row picked and
            // GetSelected gives -2.
            cb.Set(1, eBsAdditions.Other);
            Assert.Equal(-2, cb.GetSelected());
            cb.Set(2, eBsAdditions.Other);
            Assert.Equal(2, cb.GetSelected(eBsAdditions.DefaultGEP));
            Assert.Equal("B", cb.Text);
            // After a null value with DefaultFacility, GetSelected returns the fallback it is
            // passed, DefaultGEP.
            cb.Set(null, eBsAdditions.DefaultFacility);
            Assert.Equal((int)eBsAdditions.DefaultGEP, cb.GetSelected(eBsAdditions.DefaultGEP));
        }
    }
}
