// Stands in for Excel (Microsoft.Office.Interop.Excel), the host program, which cannot run here:
// a plain in-memory stand-in holding only the members that the add-in and ExcelHost call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlListObjectSourceType
    {
        xlSrcRange = 1
    }

    public enum XlYesNoGuess
    {
        xlYes = 1
    }

    /// <summary>
    /// The Excel application; the workbook added last is the active one
    /// </summary>
    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks();
        }

        public Workbooks Workbooks { get; private set; }

        public Workbook ActiveWorkbook
        {
            get { return Workbooks.Active; }
        }
    }

    public class Workbooks
    {
        private readonly List<Workbook> workbooks = new List<Workbook>();

        internal Workbook Active
        {
            get { return workbooks.LastOrDefault(); }
        }

        /// <summary>
        /// Adds a workbook holding one empty sheet and makes it the active one
        /// </summary>
        public Workbook Add()
        {
            Workbook workbook = new Workbook();
            workbooks.Add(workbook);
            return workbook;
        }
    }

    public class Workbook
    {
        internal Workbook()
        {
            Worksheets = new Sheets();
            CustomXMLParts = new Core.CustomXMLParts();
            Worksheets.Add();
        }

        public Sheets Worksheets { get; private set; }

        public Core.CustomXMLParts CustomXMLParts { get; private set; }
    }

    public class Sheets : IEnumerable<Worksheet>
    {
        private readonly List<Worksheet> sheets = new List<Worksheet>();
        private int added;

        /// <summary>
        /// Adds an empty sheet named SheetN
        /// </summary>
        public Worksheet Add()
        {
            added++;
            Worksheet sheet = new Worksheet(this, "Sheet" + added);
            sheets.Add(sheet);
            return sheet;
        }

        /// <summary>
        /// Excel's rules for a sheet name: 1 to 31 characters, none of []:*?/\, not taken by another sheet
        /// </summary>
        internal void CheckName(Worksheet sheet, string name)
        {
            // Excel also refuses a sheet name that begins or ends with an apostrophe; this check
            // lets one through.
            if (string.IsNullOrEmpty(name) || name.Length > 31 || name.IndexOfAny(@"[]:*?/\".ToCharArray()) >= 0)
                throw new ArgumentException("You typed an invalid name for a sheet or chart: " + name);
            if (sheets.Any(s => s != sheet && string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException("That name is already taken. Try a different one: " + name);
        }

        public IEnumerator<Worksheet> GetEnumerator()
        {
            return sheets.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Worksheet
    {
        private const int MAX_ROWS = 1048576;
        private const int MAX_COLUMNS = 16384;

        private readonly Sheets sheets;
        private readonly Dictionary<Tuple<int, int>, object> cells = new Dictionary<Tuple<int, int>, object>();
        private string name;

        internal Worksheet(Sheets sheets, string name)
        {
            this.sheets = sheets;
            this.name = name;
            ListObjects = new ListObjects();
        }

        public string Name
        {
            get { return name; }
            set
            {
                sheets.CheckName(this, value);
                name = value;
            }
        }

        public ListObjects ListObjects { get; private set; }

        public Range Cells
        {
            get { return new Range(this, 1, 1, MAX_ROWS, MAX_COLUMNS); }
        }

        /// <summary>
        /// The rectangle from the first to the last filled row and column (A1 alone on an empty sheet)
        /// </summary>
        public Range UsedRange
        {
            get
            {
                int top = cells.Count == 0 ? 1 : cells.Keys.Min(k => k.Item1);
                int left = cells.Count == 0 ? 1 : cells.Keys.Min(k => k.Item2);
                int bottom = cells.Count == 0 ? 1 : cells.Keys.Max(k => k.Item1);
                int right = cells.Count == 0 ? 1 : cells.Keys.Max(k => k.Item2);
                return new Range(this, top, left, bottom, right);
            }
        }

        public Range get_Range(object Cell1, object Cell2)
        {
            Range first = (Range)Cell1;
            Range second = (Range)Cell2;
            return new Range(this, Math.Min(first.Top, second.Top), Math.Min(first.Left, second.Left),
                Math.Max(first.Bottom, second.Bottom), Math.Max(first.Right, second.Right));
        }

        internal object GetValue(int row, int column)
        {
            object value;
            return cells.TryGetValue(Tuple.Create(row, column), out value) ? value : null;
        }

        internal void SetValue(int row, int column, object value)
        {
            if (value == null || value is DBNull || value as string == string.Empty)
                cells.Remove(Tuple.Create(row, column));
            else
                cells[Tuple.Create(row, column)] = value;
        }
    }

    /// <summary>
    /// A rectangle of cells; Rows and Columns give it counted and indexed by rows or by columns
    /// </summary>
    public class Range
    {
        private enum Kind
        {
            Cells,
            Rows,
            Columns
        }

        private readonly Worksheet sheet;
        private readonly Kind kind;

        internal Range(Worksheet sheet, int top, int left, int bottom, int right)
            : this(sheet, top, left, bottom, right, Kind.Cells)
        {
        }

        private Range(Worksheet sheet, int top, int left, int bottom, int right, Kind kind)
        {
            this.sheet = sheet;
            this.kind = kind;
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        internal int Top { get; private set; }
        internal int Left { get; private set; }
        internal int Bottom { get; private set; }
        internal int Right { get; private set; }

        public Range Rows
        {
            get { return new Range(sheet, Top, Left, Bottom, Right, Kind.Rows); }
        }

        public Range Columns
        {
            get { return new Range(sheet, Top, Left, Bottom, Right, Kind.Columns); }
        }

        public int Count
        {
            get
            {
                int rows = Bottom - Top + 1;
                int columns = Right - Left + 1;
                return kind == Kind.Rows ? rows : kind == Kind.Columns ? columns : rows * columns;
            }
        }

        /// <summary>
        /// On Rows the n-th row, on Columns the n-th column, else the cell at (row, column) counted from the top left cell
        /// </summary>
        public Range this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                int index = Convert.ToInt32(RowIndex);
                if (kind == Kind.Rows)
                    return new Range(sheet, Top + index - 1, Left, Top + index - 1, Right);
                if (kind == Kind.Columns)
                    return new Range(sheet, Top, Left + index - 1, Bottom, Left + index - 1);
                int column = Convert.ToInt32(ColumnIndex is Missing ? null : ColumnIndex);
                return new Range(sheet, Top + index - 1, Left + column - 1, Top + index - 1, Left + column - 1);
            }
        }

        /// <summary>
        /// Written to the cells: an object[,] fills them from the top left cell, anything else fills every cell
        /// </summary>
        public object Value
        {
            // Write-only here, unlike Excel, where Value can also be read. When an object[,] is
            // smaller than the range, the cells past its edge keep their values here, whereas
            // Excel writes #N/A into them.
            set
            {
                object[,] values = value as object[,];
                for (int row = Top; row <= Bottom; row++)
                {
                    for (int column = Left; column <= Right; column++)
                    {
                        if (values == null)
                            sheet.SetValue(row, column, value);
                        else if (row - Top < values.GetLength(0) && column - Left < values.GetLength(1))
                            sheet.SetValue(row, column, values[values.GetLowerBound(0) + row - Top, values.GetLowerBound(1) + column - Left]);
                    }
                }
            }
        }

        /// <summary>
        /// The text the cells show when they all show the same, else DBNull
        /// </summary>
        public object Text
        {
            get
            {
                List<string> texts = new List<string>();
                for (int row = Top; row <= Bottom; row++)
                    for (int column = Left; column <= Right; column++)
                        texts.Add(ShownText(sheet.GetValue(row, column)));
                return texts.Distinct().Count() == 1 ? (object)texts[0] : DBNull.Value;
            }
        }

        private static string ShownText(object value)
        {
            if (value is bool)
                return (bool)value ? "TRUE" : "FALSE";
            IFormattable formattable = value as IFormattable;
            return formattable != null ? formattable.ToString(null, CultureInfo.CurrentCulture) : Convert.ToString(value);
        }
    }

    public class ListObjects
    {
        private readonly List<ListObject> lists = new List<ListObject>();

        /// <summary>
        /// Makes a table of the source range, named TableN until renamed
        /// </summary>
        public ListObject Add(XlListObjectSourceType SourceType, object Source, object LinkSource, XlYesNoGuess XlListObjectHasHeaders, object Destination)
        {
            // Source, LinkSource, headers and Destination are ignored, and no cells are changed or
            // claimed. Excel instead turns the source range into the table and refuses a range
            // that overlaps another table.
            ListObject list = new ListObject();
            list.Name = "Table" + (lists.Count + 1);
            lists.Add(list);
            return list;
        }
    }

    public class ListObject
    {
        public string Name { get; set; }
    }
}
