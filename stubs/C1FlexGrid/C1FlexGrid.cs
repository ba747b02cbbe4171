// Stand-in for C1.Win.C1FlexGrid.C1FlexGrid (ComponentOne FlexGrid for WinForms, not served): a
// grid of cells addressed by row and column (index or column name), with the printing members
// the code calls - PrintParameters (PrintDocument, Header, HeaderFont, Footer) and PrintGrid,
// which prints the cells through the PrintDocument - and the editing members 023 calls (column
// Editor/AllowEditing, AfterEdit, CellChecked, MouseRow, AutoSizeCols, ExtendLastCol). Row 0 is the header row, as in the original.
// On screen it draws the visible rows and columns in fixed-height lines; a mouse press sets
// MouseRow and, on a cell of an editable column with an Editor, shows the Editor there; choosing
// in it (or leaving it) puts its text in the cell and raises AfterEdit.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace C1.Win.C1FlexGrid
{
    [Flags]
    public enum PrintGridFlags
    {
        None = 0,
        FitToPageWidth = 2
    }

    public class RowColEventArgs : EventArgs
    {
        public RowColEventArgs(int row_, int col_)
        {
            Row = row_;
            Col = col_;
        }

        public int Row { get; }
        public int Col { get; }
    }

    public delegate void RowColEventHandler(object sender, RowColEventArgs e);

    public class Column
    {
        internal Column(C1FlexGrid grid_)
        {
            m_grid = grid_;
        }

        private readonly C1FlexGrid m_grid;

        public string Name { get; set; }
        public bool Visible { get; set; } = true;
        public Type DataType { get; set; }
        public bool AllowEditing { get; set; } = true;
        public Control Editor { get; set; }
        public int Index { get { return m_grid.Cols.IndexOf(this); } }
    }

    public class Row
    {
        internal Row(C1FlexGrid grid_)
        {
            m_grid = grid_;
        }

        private readonly C1FlexGrid m_grid;
        private readonly Dictionary<Column, object> m_cells = new Dictionary<Column, object>();

        public bool Visible { get; set; } = true;

        public object this[int col_]
        {
            get { return this[m_grid.Cols[col_]]; }
            set { this[m_grid.Cols[col_]] = value; }
        }

        public object this[string colName_]
        {
            get { return this[m_grid.Cols[colName_]]; }
            set { this[m_grid.Cols[colName_]] = value; }
        }

        private object this[Column col_]
        {
            get
            {
                object value;
                return m_cells.TryGetValue(col_, out value) ? value : null;
            }
            set
            {
                m_cells[col_] = value;
                m_grid.Invalidate();
            }
        }
    }

    public class RowCollection
    {
        internal RowCollection(C1FlexGrid grid_)
        {
            m_grid = grid_;
        }

        private readonly C1FlexGrid m_grid;
        private readonly List<Row> m_rows = new List<Row>();

        public Row this[int index_] { get { return m_rows[index_]; } }

        public int Count
        {
            get { return m_rows.Count; }
            set
            {
                while (m_rows.Count > value)
                    m_rows.RemoveAt(m_rows.Count - 1);
                while (m_rows.Count < value)
                    m_rows.Add(new Row(m_grid));
                m_grid.Invalidate();
            }
        }

        public Row Add()
        {
            Count = Count + 1;
            return m_rows[m_rows.Count - 1];
        }
    }

    public class ColumnCollection
    {
        internal ColumnCollection(C1FlexGrid grid_)
        {
            m_grid = grid_;
        }

        private readonly C1FlexGrid m_grid;
        private readonly List<Column> m_cols = new List<Column>();

        public Column this[int index_] { get { return m_cols[index_]; } }

        /// <summary>
        /// The column of that name, ignoring case.
        /// </summary>
        public Column this[string name_]
        {
            get
            {
                Column col = m_cols.Find(c => string.Equals(c.Name, name_, StringComparison.OrdinalIgnoreCase));
                if (col == null)
                    throw new ArgumentException("Column not found: " + name_);
                return col;
            }
        }

        public int Count
        {
            get { return m_cols.Count; }
            set
            {
                while (m_cols.Count > value)
                    m_cols.RemoveAt(m_cols.Count - 1);
                while (m_cols.Count < value)
                    m_cols.Add(new Column(m_grid));
                m_grid.Invalidate();
            }
        }

        public int IndexOf(Column col_)
        {
            return m_cols.IndexOf(col_);
        }
    }

    public class GridPrinter
    {
        public PrintDocument PrintDocument { get; } = new PrintDocument();
        public string Header { get; set; }
        public Font HeaderFont { get; set; }
        public string Footer { get; set; }
    }

    public class C1FlexGrid : Control
    {
        public C1FlexGrid()
        {
            Rows = new RowCollection(this);
            Cols = new ColumnCollection(this);
            PrintParameters = new GridPrinter();
        }

        public RowCollection Rows { get; }
        public ColumnCollection Cols { get; }
        public GridPrinter PrintParameters { get; }
        /// <summary>
        /// ExtendLastCol is only stored in this stub. In C1FlexGrid it stretches the last column to
        /// fill the grid's width.
        /// </summary>
        public bool ExtendLastCol { get; set; }

        /// <summary>
        /// The row under the mouse at the last press, or -1.
        /// </summary>
        public int MouseRow { get; set; } = -1;

        public event RowColEventHandler AfterEdit;
        /// <summary>
        /// CellChecked is never raised in this stub, unlike C1FlexGrid, which raises it when a
        /// check box cell is toggled.
        /// </summary>
        public event RowColEventHandler CellChecked;

        private const int RowHeight = 20;
        private int m_editRow = -1;
        private Column m_editCol;

        private List<Column> VisibleCols()
        {
            var cols = new List<Column>();
            for (int c = 0; c < Cols.Count; c++)
                if (Cols[c].Visible)
                    cols.Add(Cols[c]);
            return cols;
        }

        private int ColWidth(List<Column> cols_)
        {
            return cols_.Count == 0 ? 0 : ClientSize.Width / cols_.Count;
        }

        /// <summary>
        /// In this stub the visible columns share the client width evenly and every row is 20
        /// pixels high. C1FlexGrid gives each column and row its own size.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            List<Column> cols = VisibleCols();
            int w = ColWidth(cols);
            for (int r = 0; r < Rows.Count; r++)
            {
                for (int c = 0; c < cols.Count; c++)
                {
                    var cell = new Rectangle(c * w, r * RowHeight, w, RowHeight);
                    e.Graphics.DrawRectangle(Pens.Gray, cell);
                    TextRenderer.DrawText(e.Graphics, Convert.ToString(Rows[r][cols[c].Index]), Font, cell, ForeColor, TextFormatFlags.VerticalCenter);
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (m_editCol != null)
                FinishEdit(m_editCol.Editor);
            int row = e.Y / RowHeight;
            MouseRow = row < Rows.Count ? row : -1;
            List<Column> cols = VisibleCols();
            int w = ColWidth(cols);
            int c = w == 0 ? -1 : e.X / w;
            if (MouseRow > 0 && c >= 0 && c < cols.Count && cols[c].Editor != null && cols[c].AllowEditing)
            {
                m_editRow = MouseRow;
                m_editCol = cols[c];
                Control editor = m_editCol.Editor;
                if (editor.Parent != this)
                {
                    Controls.Add(editor);
                    editor.Leave += (s_, e_) => FinishEdit((Control)s_);
                    if (editor is ComboBox)
                        ((ComboBox)editor).SelectionChangeCommitted += (s_, e_) => FinishEdit((Control)s_);
                }
                editor.Bounds = new Rectangle(c * w, MouseRow * RowHeight, w, RowHeight);
                editor.Text = Convert.ToString(Rows[m_editRow][m_editCol.Index]);
                editor.Visible = true;
                editor.Focus();
            }
            base.OnMouseDown(e);
        }

        private void FinishEdit(Control editor_)
        {
            if (m_editCol == null || m_editCol.Editor != editor_)
                return;
            int row = m_editRow;
            Column col = m_editCol;
            m_editCol = null;
            Rows[row][col.Index] = editor_.Text;
            editor_.Visible = false;
            Invalidate();
            OnAfterEdit(new RowColEventArgs(row, col.Index));
        }

        /// <summary>
        /// This stub only repaints. C1FlexGrid's AutoSizeCols widens each column to fit its
        /// contents.
        /// </summary>
        public void AutoSizeCols()
        {
            Invalidate();
        }

        protected virtual void OnAfterEdit(RowColEventArgs e_)
        {
            AfterEdit?.Invoke(this, e_);
        }

        protected virtual void OnCellChecked(RowColEventArgs e_)
        {
            CellChecked?.Invoke(this, e_);
        }

        /// <summary>
        /// Cell text as shown: empty for an empty cell.
        /// </summary>
        public string GetDataDisplay(int row_, int col_)
        {
            return Convert.ToString(Rows[row_][col_]);
        }

        /// <summary>
        /// Prints the visible rows and columns through PrintParameters.PrintDocument, the header
        /// on top of the first page and the footer (with {0} the page number and {1} the page
        /// count) at the bottom of each. FitToPageWidth shares the page width among the columns.
        /// </summary>
        public void PrintGrid(string docName_, PrintGridFlags flags_)
        {
            PrintDocument pd = PrintParameters.PrintDocument;
            pd.DocumentName = docName_;
            List<Column> cols = new List<Column>();
            for (int c = 0; c < Cols.Count; c++)
                if (Cols[c].Visible)
                    cols.Add(Cols[c]);
            List<Row> rows = new List<Row>();
            for (int r = 0; r < Rows.Count; r++)
                if (Rows[r].Visible)
                    rows.Add(Rows[r]);
            int next = 0;
            int page = 0;
            Font font = Font ?? SystemFonts.DefaultFont;
            PrintPageEventHandler handler = (s, e) =>
            {
                page++;
                float y = e.MarginBounds.Top;
                if (page == 1 && !string.IsNullOrEmpty(PrintParameters.Header))
                {
                    Font hf = PrintParameters.HeaderFont ?? font;
                    e.Graphics.DrawString(PrintParameters.Header, hf, Brushes.Black, e.MarginBounds.Left, y);
                    y += hf.GetHeight(e.Graphics) * 1.5f;
                }
                float colWidth = cols.Count == 0 ? 0 : ((flags_ & PrintGridFlags.FitToPageWidth) != 0 ? e.MarginBounds.Width / (float)cols.Count : 100f);
                float lineHeight = font.GetHeight(e.Graphics) + 2;
                float bottom = e.MarginBounds.Bottom - lineHeight * 2;
                while (next < rows.Count && y + lineHeight <= bottom)
                {
                    for (int c = 0; c < cols.Count; c++)
                    {
                        RectangleF cell = new RectangleF(e.MarginBounds.Left + c * colWidth, y, colWidth, lineHeight);
                        e.Graphics.DrawString(Convert.ToString(rows[next][cols[c].Index]), font, Brushes.Black, cell);
                    }
                    y += lineHeight;
                    next++;
                }
                e.HasMorePages = next < rows.Count;
                if (!string.IsNullOrEmpty(PrintParameters.Footer))
                {
                    int pages = e.HasMorePages ? page + 1 : page;
                    e.Graphics.DrawString(PrintParameters.Footer.Replace("{0}", page.ToString()).Replace("{1}", pages.ToString()).Replace('\t', ' '),
                        font, Brushes.Black, e.MarginBounds.Left, e.MarginBounds.Bottom - lineHeight);
                }
            };
            pd.PrintPage += handler;
            try
            {
                pd.Print();
            }
            finally
            {
                pd.PrintPage -= handler;
            }
        }
    }
}
