// Stand-in for the spreadsheet program's interop types: no spreadsheet program runs here; a worksheet
// keeps the cells written to it, in memory.
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
  public class Application
  {
    public bool Visible { get; set; }
    public Workbooks Workbooks { get; } = new Workbooks();
    public Sheets Worksheets { get; } = new Sheets();
  }

  public class Workbook { }

  public class Workbooks : List<Workbook>
  {
    public Workbook Add(object template)
    {
      Workbook book = new Workbook();
      base.Add(book);
      return book;
    }
  }

  public class Sheets : List<Worksheet>
  {
    /// <summary>Adds a worksheet at the end.</summary>
    public object Add(object before, object after, object count, object type)
    {
      Worksheet sheet = new Worksheet();
      base.Add(sheet);
      return sheet;
    }
  }

  public class Worksheet
  {
    /// <summary>The cells written, by row and column (1-based).</summary>
    public Dictionary<(int Row, int Column), object> Values { get; } = new Dictionary<(int, int), object>();
    public Range Cells => new Range(this, 1, 1, int.MaxValue, int.MaxValue);

    /// <summary>A range between two cells named like "A1".</summary>
    public Range get_Range(object cell1, object cell2)
    {
      (int r1, int c1) = Parse((string)cell1);
      (int r2, int c2) = Parse((string)cell2);
      return new Range(this, r1, c1, r2, c2);
    }

    static (int, int) Parse(string name)
    {
      int col = 0, i = 0;
      for (; i < name.Length && char.IsLetter(name[i]); i++) col = col * 26 + char.ToUpper(name[i]) - 'A' + 1;
      return (int.Parse(name.Substring(i)), col);
    }
  }

  public class Font
  {
    public bool Bold { get; set; }
  }

  public class Range
  {
    readonly Worksheet m_sheet;
    internal Range(Worksheet sheet, int row1, int col1, int row2, int col2) { m_sheet = sheet; Row = row1; Column = col1; LastRow = row2; LastColumn = col2; }
    public int Row { get; }
    public int Column { get; }
    internal int LastRow { get; }
    internal int LastColumn { get; }
    public Font Font { get; } = new Font();
    public Range EntireColumn => new Range(m_sheet, 1, Column, int.MaxValue, LastColumn);

    /// <summary>The cell at the row and column, counted from the range's first cell; setting writes it.</summary>
    public object this[object row, object column]
    {
      get => m_sheet.Values.TryGetValue((Row + (int)row - 1, Column + (int)column - 1), out object v) ? v : null;
      set => m_sheet.Values[(Row + (int)row - 1, Column + (int)column - 1)] = value;
    }

    /// <summary>Fitting columns to their text changes nothing that is kept.</summary>
    public object AutoFit() => true;
  }
}
