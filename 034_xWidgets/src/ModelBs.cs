namespace xWidgets
{
    using System.Collections.Generic;
    using System.Windows.Forms;

    /// <summary>
    /// Combo box options made by a model's MakeCbOptions: the binding source, the members to show
    /// and to return, the drop-down columns, the ids of the added rows (Opts) and the facility the
    /// rows are limited to (rows whose FacilityCol equals FacilityId; all rows when FacilityId is null).
    /// </summary>
    public class ExCb
    {
        public BindingSource Bs { get; set; }
        public List<int> Opts { get; set; } = new List<int>();
        public string DisplayMember { get; set; } = string.Empty;
        public string ValueMember { get; set; } = string.Empty;
        public string DropDownColumns { get; set; } = string.Empty;
        public string DropDownColumnsHeaders { get; set; } = string.Empty;
        public string FacilityCol { get; set; } = string.Empty;
        public int? FacilityId { get; set; }
    }

    /// <summary>
    /// Binding sources of the models' lists for the combo boxes.
    /// </summary>
    public static class ModelBs
    {
        /// <summary>
        /// The code shown for an added row (Select, New, ...).
        /// </summary>
        public static string FromType(eBsAdditions type_)
        {
            switch (type_)
            {
                case eBsAdditions.Screen: return "Screen";
                case eBsAdditions.All: return "All";
                case eBsAdditions.None: return "None";
                case eBsAdditions.Default: return "Default";
                case eBsAdditions.Select: return "Select";
                case eBsAdditions.New: return "New";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// A binding source over the added rows (opts) followed by the model's rows (Bs).
        /// </summary>
        public static BindingSource MakeBs<T>(List<T> Bs, List<T> opts)
        {
            List<T> list_ = new List<T>();
            if (opts != null) list_.AddRange(opts);
            if (Bs != null) list_.AddRange(Bs);
            return new BindingSource { DataSource = list_ };
        }

        /// <summary>
        /// Fills the combo box with the rows of the options: the added rows and the rows of the
        /// options' facility.
        /// </summary>
        public static void SetComboEx(GenericComboBoxEx cb_, ExCb options_, AutoCompleteMode mode_ = AutoCompleteMode.None)
        {
            cb_.BeginUpdate();
            cb_.Items.Clear();
            cb_.DisplayMember = options_.DisplayMember;
            cb_.ValueMember = options_.ValueMember;
            cb_.DropDownColumns = options_.DropDownColumns;
            foreach (object item_ in options_.Bs)
            {
                if (options_.FacilityId.HasValue && !string.IsNullOrEmpty(options_.FacilityCol)
                    && !options_.Opts.Contains(cb_.ValueOf(item_, options_.ValueMember) ?? 0)
                    && cb_.ValueOf(item_, options_.FacilityCol) != options_.FacilityId)
                {
                    continue;
                }
                cb_.Items.Add(item_);
            }
            cb_.EndUpdate();
            cb_.AutoCompleteMode = mode_;
            cb_.AutoCompleteSource = mode_ == AutoCompleteMode.None ? AutoCompleteSource.None : AutoCompleteSource.ListItems;
        }
    }
}
