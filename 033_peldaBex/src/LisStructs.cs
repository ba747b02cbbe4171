/*
 * Holds record classes whose fields are wrapped in container objects, and each constructor marks
 * the record as eStatus.New. PRINTORDER owns a list of XTESTPO entries, and each XTESTPO owns a
 * list of XRESULTPO entries, forming a three-level tree. DrugParent adds typed properties over its
 * containers, while the other classes expose only their container fields.
 */
using System;
using System.Collections.Generic;

namespace peldaBex
{
    public class DrugParent
    {
        /// <summary>
        /// Set to eStatus.New by the constructor, so a freshly built record starts out marked New.
        /// </summary>
        public eStatus status;

        public NullableInt32Container drugp_idx = new NullableInt32Container();
        public StringContainer drugp_code = new StringContainer();
        public StringContainer drugp_name = new StringContainer();
        public NullableInt32Container drugp_class = new NullableInt32Container();
        /// <summary>
        /// Unlike the four containers above, drugp_confirm has no wrapping property and is reached
        /// only through the field.
        /// </summary>
        public BoolConverter drugp_confirm = new BoolConverter();

        public DrugParent()
        {
            status = eStatus.New;
        }

        /// <summary>
        /// Each property forwards to its container's Get and Set, so the property and the field are
        /// two views of the same container.
        /// </summary>
        public int? idx
        {
            get { return drugp_idx.Get(); }
            set { drugp_idx.Set(value); }
        }

        public String code
        {
            get { return drugp_code.Get(); }
            set { drugp_code.Set(value); }
        }

        public String name
        {
            get { return drugp_name.Get(); }
            set { drugp_name.Set(value); }
        }

        public int? dclass
        {
            get { return drugp_class.Get(); }
            set { drugp_class.Set(value); }
        }

        /// <summary>
        /// A plain auto-property, not backed by a container like the properties above.
        /// </summary>
        public String parentClass { get; set; }
    }

    public class PRINTORDER
    {
        public eStatus status;

        public NullableInt32Container po_id = new NullableInt32Container();
        public StringContainer po_name = new StringContainer();

        /// <summary>
        /// Created empty, so tests can be added without a null check.
        /// </summary>
        public List<XTESTPO> testlist = new List<XTESTPO>();

        public PRINTORDER()
        {
            status = eStatus.New;
        }
    }

    public class XTESTPO
    {
        public eStatus status;

        public NullableInt32Container x_pid = new NullableInt32Container();
        public NullableInt32Container x_pts = new NullableInt32Container();
        public NullableInt32Container x_ptsorder = new NullableInt32Container();
        /// <summary>
        /// Result entries under this test, created empty like testlist.
        /// </summary>
        public List<XRESULTPO> resultlist = new List<XRESULTPO>();
        public StringContainer ts_code = new StringContainer();
        public StringContainer ts_name = new StringContainer();

        public XTESTPO()
        {
            status = eStatus.New;
        }
    }

    public class XRESULTPO
    {
        public eStatus status;

        public NullableInt32Container x_poid = new NullableInt32Container();
        public NullableInt32Container x_tspid = new NullableInt32Container();
        public NullableInt32Container x_rs = new NullableInt32Container();
        public NullableInt32Container x_rsorder = new NullableInt32Container();
        public StringContainer rs_code = new StringContainer();
        public StringContainer rs_name = new StringContainer();

        public XRESULTPO()
        {
            status = eStatus.New;
        }
    }
}
