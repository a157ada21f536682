/*
 * Wraps a late-bound Excel application object and several of its child objects (workbooks,
 * windows, sheets, ranges, fonts, page setup, page breaks, format conditions) in thin C# classes.
 * Their properties and methods forward by member name, as strings, to the Get, Set and Call
 * helpers of the owning Excel instance. Each wrapper holds its raw COM object and that Excel
 * instance. It creates child wrappers on demand, either caching one per property and rebuilding it
 * once disposed, or appending each new one to a list. Disposal runs down that tree: a wrapper
 * disposes the children it recorded before releasing its own COM object, and Excel.Quit starts the
 * chain at the application.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Quarelix.Core.Interop.Excel
{
  /// <summary>
  /// Root of the wrapper tree. Every child wrapper receives this instance and routes its own COM
  /// object through the Get, Set and Call members that this class inherits from Interop.
  /// </summary>
  public class Excel : Interop, IDisposable
  {
    /// <summary>
    /// The application object created in the constructor. Only Quit sets it back to null, after
    /// calling Quit on it and releasing it.
    /// </summary>
    private object app = null;

    /// <summary>
    /// Cached collection wrappers, built lazily by their properties and disposed and nulled by
    /// Quit.
    /// </summary>
    private Workbooks books = null;
    private Windows windows = null;
    private Sheets worksheets = null;
    /// <summary>
    /// Holds every window wrapper handed out by ActiveWindow so Quit can release them. Quit sets
    /// the list itself to null.
    /// </summary>
    private List<Window> activeWindows = new List<Window>();

    public Excel()
    {
      // Looks the type up first by assembly-qualified name. Only if that yields null does it fall
      // back to the registered ProgID.
      Type t = Type.GetType("Excel.Application, Excel") ?? Type.GetTypeFromProgID("Excel.Application");
      // Fails before anything is created when neither lookup finds a type, so a constructed
      // instance always has an application object.
      if (t == null) throw new ArgumentException("Excel is not installed (Excel.Application is not found)");
      app = Activator.CreateInstance(t);
    }

    /// <summary>
    /// Forwards straight to the application property of the same name, with no caching. Most of the
    /// simple properties below follow this pattern.
    /// </summary>
    public MsoAutomationSecurity AutomationSecurity
    {
      get { return Get<MsoAutomationSecurity>(app, "AutomationSecurity"); }
      set { Set(app, "AutomationSecurity", value); }
    }

    public int SheetsInNewWorkbook
    {
      get { return Get<int>(app, "SheetsInNewWorkbook"); }
      set { Set(app, "SheetsInNewWorkbook", value); }
    }

    public bool Visible
    {
      get { return Get<bool>(app, "Visible"); }
      set { Set(app, "Visible", value); }
    }

    public bool DisplayAlerts
    {
      get { return Get<bool>(app, "DisplayAlerts"); }
      set { Set(app, "DisplayAlerts", value); }
    }

    public string Build
    {
      // Converts the raw value to double and formats it with the round-trip "r" specifier, so no
      // digits are dropped in the string.
      get { return Convert.ToDouble(Get<object>(app, "Build")).ToString("r"); }
    }

    public string Version
    {
      // Parses with the invariant culture, so a string such as "12.5" becomes 12.5 whatever the
      // thread's decimal separator is. It is then printed in round-trip form.
      get { return Convert.ToDouble(Get<object>(app, "Version"), System.Globalization.CultureInfo.InvariantCulture).ToString("r"); }
    }
    
    public Window ActiveWindow
    {
      get
      {
        // When the application reports no active window, this returns null and records nothing.
        object o = Get(app, "ActiveWindow");
        if (o == null) return null;
        // Builds a new wrapper on every read, even for the same window. Each one stays in
        // activeWindows until Quit releases it.
        Window w = new Window(o, this);
        activeWindows.Add(w);
        return w;
      }
    }

    public Windows Windows
    {
      get
      {
        // Rebuilt only when it was never created or has been disposed, so callers share one
        // wrapper while it is alive.
        if (windows == null || windows.IsDisposed) windows = new Windows(Get(app, "Windows"), this);
        return windows;
      }
    }    

    public double CentimetersToPoints(double Centimeters)
    {
      return Call<double>(app, "CentimetersToPoints", Centimeters);
    }

    public double InchesToPoints(double Inches)
    {
      return Call<double>(app, "InchesToPoints", Inches);
    }

    public string Path
    {
      get
      {
        // This is a direct cast, not a conversion, so the value must already be a string or null.
        return (string)Get(app, "Path");
      }
    }

    public Workbooks Workbooks
    {
      get
      {
        // Same lazy pattern as Windows. Quit relies on this field to find the workbooks it must
        // close.
        if (books == null || books.IsDisposed) books = new Workbooks(Get(app, "Workbooks"), this);
        return books;
      }
    }

    public Sheets Worksheets
    {
      get
      {
        // This application-level sheet collection is cached separately from the one each Workbook
        // keeps.
        if (worksheets == null || worksheets.IsDisposed) worksheets = new Sheets(Get(app, "Worksheets"), this);
        return worksheets;
      }
    }

    /// <summary>
    /// Shuts down in a fixed order: workbooks are closed and every cached wrapper is disposed
    /// before Excel's own Quit, so no child wrapper outlives the application. Each field is nulled
    /// after use, so a second call does nothing.
    /// </summary>
    public void Quit(bool? SaveChanges = null, bool? RouteWorkbooks = null)
    {
      if (books != null)
      {
        // Both arguments go to CloseAll unchanged, so null leaves the choice to it.
        books.CloseAll(SaveChanges, RouteWorkbooks);
        books.Dispose();
        books = null;
      }

      if (windows != null)
      {
        windows.Dispose();
        windows = null;
      }

      // This check matters on a repeated call, because the list itself is set to null below.
      if (activeWindows != null)
      {
        foreach (Window w in activeWindows) w.Dispose();
        activeWindows = null;
      }

      if(worksheets != null)
      {
        worksheets.Dispose();
        worksheets = null;
      }

      if (app != null)
      {
        // Quit must come before the release, since the reference is no longer usable for calls
        // once it has been released.
        Call(app, "Quit");
        // Releases only when the object really is a COM object. Otherwise the reference is just
        // dropped.
        if (System.Runtime.InteropServices.Marshal.IsComObject(app))
          System.Runtime.InteropServices.Marshal.ReleaseComObject(app);
        app = null;
      }
    }

    public void Dispose()
    {
      // Passes false for both SaveChanges and RouteWorkbooks. Because Quit nulls every field it
      // touches, later Dispose calls do nothing.
      Quit(false, false);
    }

    private static readonly object m = Missing.Value; // object placeholder
  }

  /// <summary>
  /// Forwards each font property by name with no caching, so every read goes to Excel. Range caches
  /// one instance per range.
  /// </summary>
  public class Font : IDisposable
  {
    private object obj;
    private Excel xl;
    internal Font(object obj, Excel xl)
    {
      this.obj = obj;
      this.xl = xl;
    }
    
    public Excel Application { get { return xl; } }
    public XlBackground Background { get { return xl.Get<XlBackground>(obj, "Background"); } set { xl.Set(obj, "Background", value); } }
    public bool Bold { get { return xl.Get<bool>(obj, "Bold"); } set { xl.Set(obj, "Bold", value); } }
    /// <summary>
    /// Typed as object so that whatever value Excel returns, and whatever the caller assigns,
    /// passes through without conversion.
    /// </summary>
    public object Color { get { return xl.Get<object>(obj, "Color"); } set { xl.Set(obj, "Color", value); } }
    public int ColorIndex { get { return xl.Get<int>(obj, "ColorIndex"); } set { xl.Set(obj, "ColorIndex", value); } }
    public object FontStyle { get { return xl.Get<object>(obj, "FontStyle"); } set { xl.Set(obj, "FontStyle", value); } }
    public bool Italic { get { return xl.Get<bool>(obj, "Italic"); } set { xl.Set(obj, "Italic", value); } }
    public string Name { get { return xl.Get<string>(obj, "Name"); } set { xl.Set(obj, "Name", value); } }
    public bool OutlineFont { get { return xl.Get<bool>(obj, "OutlineFont"); } set { xl.Set(obj, "OutlineFont", value); } }
    public bool Shadow { get { return xl.Get<bool>(obj, "Shadow"); } set { xl.Set(obj, "Shadow", value); } }
    public double Size { get { return xl.Get<double>(obj, "Size"); } set { xl.Set(obj, "Size", value); } }
    public bool Strikethrough { get { return xl.Get<bool>(obj, "Strikethrough"); } set { xl.Set(obj, "Strikethrough", value); } }
    public bool Subscript { get { return xl.Get<bool>(obj, "Subscript"); } set { xl.Set(obj, "Subscript", value); } }
    public bool Superscript { get { return xl.Get<bool>(obj, "Superscript"); } set { xl.Set(obj, "Superscript", value); } }
    public XlThemeColor ThemeColor { get { return xl.Get<XlThemeColor>(obj, "ThemeColor"); } set { xl.Set(obj, "ThemeColor", value); } }
    public XlThemeFont ThemeFont { get { return xl.Get<XlThemeFont>(obj, "ThemeFont"); } set { xl.Set(obj, "ThemeFont", value); } }
    public float TintAndShade { get { return xl.Get<float>(obj, "TintAndShade"); } set { xl.Set(obj, "TintAndShade", value); } }
    public XlUnderlineStyle Underline { get { return xl.Get<XlUnderlineStyle>(obj, "Underline"); } set { xl.Set(obj, "Underline", value); } }
    public XlCreator Creator { get { return xl.Get<XlCreator>(obj, "Creator"); } }

    /// <summary>
    /// Releases only its own object. Nulling it makes IsDisposed true, and Range then builds a
    /// fresh Font on the next access.
    /// </summary>
    public void Dispose()
    {
      if (obj != null)
      {
        System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
        obj = null;
      }
    }

    public bool IsDisposed { get { return obj == null; } }
  }

  public class FormatCondition : IDisposable
  {
    private object obj;
    private Excel xl;

    /// <summary>
    /// Built on first access to Interior and rebuilt after it has been disposed.
    /// </summary>
    private Interior interior = null;

    internal FormatCondition(object obj, Excel xl)
    {
      this.obj = obj;
      this.xl = xl;
    }

    public bool StopIfTrue
    {
      get { return xl.Get<bool>(obj, "StopIfTrue"); }
      set { xl.Set(obj, "StopIfTrue", value); }
    }

    public Interior Interior
    {
      get
      {
        // Rebuilt when it has never been created or was released, so a disposed Interior is never
        // returned from here.
        if (interior == null || interior.IsDisposed) interior = new Interior(xl.Get(obj, "Interior"), xl);
        return interior;
      }
    }

    public void Dispose()
    {
      // The child Interior is released before the condition's own object: child first, then
      // parent.
      if (interior != null)
      {
        interior.Dispose();
        interior = null;
      }
      if (obj != null)
      {
        System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
        obj = null;
      }
    }

    public bool IsDisposed { get { return obj == null; } }
  }

  public class FormatConditions : IDisposable
  {
    private object obj;
    private Excel xl;
    /// <summary>
    /// Records every condition created by Add so Dispose can release them. Nothing removes entries
    /// before then.
    /// </summary>
    private List<FormatCondition> list = new List<FormatCondition>();

    internal FormatConditions(object obj, Excel xl)
    {
      this.obj = obj;
      this.xl = xl;
    }

    public FormatCondition Add(
          XlFormatConditionType Type,
          XlFormatConditionOperator? Operator = null,
          object Formula1 = null,
          object Formula2 = null,
          string String = null,
          XlContainsOperator? TextOperator = null,
          object DateOperator = null,
          object ScopeType = null)
    {
      // All eight arguments reach Add in this positional order. Nullable arguments the caller
      // omits are passed as null.
      FormatCondition x = new FormatCondition(xl.Call(obj, "Add",
                Type, Operator,
                Formula1, Formula2,
                String, TextOperator,
                DateOperator, ScopeType),
          xl);
      list.Add(x);
      return x;
    }

    public void Dispose()
    {
      if (list != null)
      {
        // Children are disposed before the collection object. Nulling the list makes a second call
        // skip this step.
        foreach (FormatCondition x in list) x.Dispose();
        list = null;
      }

      if (obj != null)
      {
        System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
        obj = null;
      }
    }

    public bool IsDisposed { get { return obj == null; } }
  }

  /// <summary>
  /// Holds one page-break object. It exposes only its owner and disposal.
  /// </summary>
  public class HPageBreak : IDisposable
  {
    private Excel xl;
    private object obj;

    internal HPageBreak(object obj, Excel xl)
    {
      this.obj = obj;
      this.xl = xl;
    }

    public Excel Application { get { return xl; } }

    public void Dispose()
    {
      if (obj != null)
      {
        System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
        obj = null;
      }
    }

    public bool IsDisposed { get { return obj == null; } }
  }

  public class HPageBreaks : IDisposable
  {
    private Excel xl;
    private object obj;
    /// <summary>
    /// Records each wrapper returned by the indexer or Add. Dispose releases them all.
    /// </summary>
    private List<HPageBreak> list = new List<HPageBreak>();
    internal HPageBreaks(object obj, Excel xl)
    {
      this.obj = obj;
      this.xl = xl;
    }

    private Excel Application { get { return xl; } }
    public int Count { get { return xl.Get<int>(obj, "Count"); } }
    public XlCreator Creator { get { return xl.Get<XlCreator>(obj, "Creator"); } }

    public HPageBreak this[int Index]
    {
      get
      {
        // The caller's index is forwarded unchanged. Every read creates and records a new wrapper,
        // so reading the same index twice yields two wrappers, both released by Dispose.
        object hpb = xl.Get(obj, "Item", Index);
        HPageBreak x = new HPageBreak(hpb, xl);
        list.Add(x);
        return x;
      }
    }

    public HPageBreak Add(object Before)
    {
      // A Range wrapper is replaced by its internal COM object, so Excel receives the underlying
      // range. Any other value, including null, is passed as is.
      if (Before is Range)
      {
        Before = ((Range)Before).obj;
      }
      object hpb = xl.Call(obj, "Add", Before);
      HPageBreak x = new HPageBreak(hpb, xl);
      list.Add(x);
      return x;
    }

    public void Dispose()
    {
      if (list != null)
      {
        foreach (HPageBreak x in list) x.Dispose();
        list = null;
      }

      if (obj != null)
      {
        System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
        obj = null;
      }
    }

    public bool IsDisposed { get { return obj == null; } }
  }

  public class Interior : IDisposable
  {
    private object obj;
    private Excel xl;
    /// <summary>
    /// Exposes only Color, read and written as an int. Owned and released by FormatCondition.
    /// </summary>
    internal Interior(object obj, Excel xl)
    {
      this.obj = obj;
      this.xl = xl;
    }
    public int Color { get { return xl.Get<int>(obj, "Color"); } set { xl.Set(obj, "Color", value); } }
    public void Dispose()
    {
      if (obj != null)
      {
        System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
        obj = null;
      }
    }
    public bool IsDisposed { get { return obj == null; } }
  }

  public class PageSetup : IDisposable
  {
    private Excel xl;
    private object obj;

    /// <summary>
    /// Forwards each property by name, with no caching and no checks on the values assigned.
    /// </summary>
    internal PageSetup(object obj, Excel xl)
    {
      this.obj = obj;
      this.xl = xl;
    }

    public Excel Application { get { return xl; } }
    public bool AlignMarginsHeaderFooter { get { return xl.Get<bool>(obj, "AlignMarginsHeaderFooter"); } set { xl.Set(obj, "AlignMarginsHeaderFooter", value); } }
    public bool BlackAndWhite { get { return xl.Get<bool>(obj, "BlackAndWhite"); } set { xl.Set(obj, "BlackAndWhite", value); } }
    public bool CenterHorizontally { get { return xl.Get<bool>(obj, "CenterHorizontally"); } set { xl.Set(obj, "CenterHorizontally", value); } }
    public bool CenterVertically { get { return xl.Get<bool>(obj, "CenterVertically"); } set { xl.Set(obj, "CenterVertically", value); } }
    public bool DifferentFirstPageHeaderFooter { get { return xl.Get<bool>(obj, "DifferentFirstPageHeaderFooter"); } set { xl.Set(obj, "DifferentFirstPageHeaderFooter", value); } }
    public bool Draft { get { return xl.Get<bool>(obj, "Draft"); } set { xl.Set(obj, "Draft", value); } }
    public bool OddAndEvenPagesHeaderFooter { get { return xl.Get<bool>(obj, "OddAndEvenPagesHeaderFooter"); } set { xl.Set(obj, "OddAndEvenPagesHeaderFooter", value); } }
    public bool PrintGridlines { get { return xl.Get<bool>(obj, "PrintGridlines"); } set { xl.Set(obj, "PrintGridlines", value); } }
    public bool PrintHeadings { get { return xl.Get<bool>(obj, "PrintHeadings"); } set { xl.Set(obj, "PrintHeadings", value); } }
    public bool PrintNotes { get { return xl.Get<bool>(obj, "PrintNotes"); } set { xl.Set(obj, "PrintNotes", value); } }
    public bool ScaleWithDocHeaderFooter { get { return xl.Get<bool>(obj, "ScaleWithDocHeaderFooter"); } set { xl.Set(obj, "ScaleWithDocHeaderFooter", value); } }
    public double BottomMargin { get { return xl.Get<double>(obj, "BottomMargin"); } set { xl.Set(obj, "BottomMargin", value); } }
    public double FooterMargin { get { return xl.Get<double>(obj, "FooterMargin"); } set { xl.Set(obj, "FooterMargin", value); } }
    public double HeaderMargin { get { return xl.Get<double>(obj, "HeaderMargin"); } set { xl.Set(obj, "HeaderMargin", value); } }
    public double LeftMargin { get { return xl.Get<double>(obj, "LeftMargin"); } set { xl.Set(obj, "LeftMargin", value); } }
    public double RightMargin { get { return xl.Get<double>(obj, "RightMargin"); } set { xl.Set(obj, "RightMargin", value); } }
    public double TopMargin { get { return xl.Get<double>(obj, "TopMargin"); } set { xl.Set(obj, "TopMargin", value); } }
    public int FirstPageNumber { get { return xl.Get<int>(obj, "FirstPageNumber"); } set { xl.Set(obj, "FirstPageNumber", value); } }
    public string CenterFooter { get { return xl.Get<string>(obj, "CenterFooter"); } set { xl.Set(obj, "CenterFooter", value); } }
    public string CenterHeader { get { return xl.Get<string>(obj, "CenterHeader"); } set { xl.Set(obj, "CenterHeader", value); } }
    public string LeftFooter { get { return xl.Get<string>(obj, "LeftFooter"); } set { xl.Set(obj, "LeftFooter", value); } }
    public string LeftHeader { get { return xl.Get<string>(obj, "LeftHeader"); } set { xl.Set(obj, "LeftHeader", value); } }
    public string PrintArea { get { return xl.Get<string>(obj, "PrintArea"); } set { xl.Set(obj, "PrintArea", value); } }
    public string PrintTitleColumns { get { return xl.Get<string>(obj, "PrintTitleColumns"); } set { xl.Set(obj, "PrintTitleColumns", value); } }
    public string PrintTitleRows { get { return xl.Get<string>(obj, "PrintTitleRows"); } set { xl.Set(obj, "PrintTitleRows", value); } }
    public string RightFooter { get { return xl.Get<string>(obj, "RightFooter"); } set { xl.Set(obj, "RightFooter", value); } }
    public string RightHeader { get { return xl.Get<string>(obj, "RightHeader"); } set { xl.Set(obj, "RightHeader", value); } }
    public XlCreator Creator { get { return xl.Get<XlCreator>(obj, "Creator"); } }
    public XlObjectSize ChartSize { get { return xl.Get<XlObjectSize>(obj, "ChartSize"); } set { xl.Set(obj, "ChartSize", value); } }
    public XlOrder Order { get { return xl.Get<XlOrder>(obj, "Order"); } set { xl.Set(obj, "Order", value); } }
    public XlPageOrientation Orientation { get { return xl.Get<XlPageOrientation>(obj, "Orientation"); } set { xl.Set(obj, "Orientation", value); } }
    public XlPaperSize PaperSize { get { return xl.Get<XlPaperSize>(obj, "PaperSize"); } set { xl.Set(obj, "PaperSize", value); } }
    public XlPrintErrors PrintErrors { get { return xl.Get<XlPrintErrors>(obj, "PrintErrors"); } set { xl.Set(obj, "PrintErrors", value); } }
    public XlPrintLocation PrintComments { get { return xl.Get<XlPrintLocation>(obj, "PrintComments"); } set { xl.Set(obj, "PrintComments", value); } }

    public void Dispose()
    {
      if (obj != null)
      {
        System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
        obj = null;
      }
    }

    public bool IsDisposed { get { return obj == null; } }

    public double[] PrintQuality
    {
      get
      {
        // Reads positions 1 and 2, not 0 and 1, so the returned array is expected to start at
        // index 1. Each element is cast straight to double, so a stored value of another type
        // throws.
        Array a = (Array)xl.Get(obj, "PrintQuality");
        double x = (double)a.GetValue(1);
        double y = (double)a.GetValue(2);
        double[] b = new double[] { x, y };
        return b;
      }
      set
      {
        // Fetches the current array to keep its shape and bounds, overwrites positions 1 and 2
        // with value[0] and value[1], then writes it back. The value must therefore have at least
        // two elements.
        Array a = (Array)xl.Get(obj, "PrintQuality");
        a.SetValue(value[0], 1);
        a.SetValue(value[1], 2);
        xl.Set(obj, "PrintQuality", a);
      }
    }
    
    /// <summary>
    /// These are typed as object so values that are not numbers pass through both ways.
    /// </summary>
    public object FitToPagesTall { get { return xl.Get<object>(obj, "FitToPagesTall"); } set { xl.Set(obj, "FitToPagesTall", value); } }
    public object FitToPagesWide { get { return xl.Get<object>(obj, "FitToPagesWide"); } set { xl.Set(obj, "FitToPagesWide", value); } }
    public object Zoom { get { return xl.Get(obj, "Zoom"); } set { xl.Set(obj, "Zoom", value); } }
  }

  public class Range : IDisposable
  {
    /// <summary>
    /// Internal so that HPageBreaks.Add can unwrap a Range into its COM object.
    /// </summary>
    internal object obj = null;
    private Excel xl = null;

    private Font font = null;
    private FormatConditions formatConditions = null;
    private Borders borders = null;
    /// <summary>
    /// Grows with each derived range read, whether from the indexer, Rows, Columns, EntireRow,
    /// EntireColumn or Resize. Entries are released only in Dispose.
    /// </summary>
    private List<Range> ranges = new List<Range>();

    internal Range(object obj, Excel xl)
    {
      this.obj = obj;
      this.xl = xl;
    }

    public object this[int RowIndex, object ColumnIndex = null]
    {
      get
      {
          // A null ColumnIndex is forwarded as is, so a single index picks a cell by position
          // within this range.
          Range x = new Range(xl.Get(obj, "Item", RowIndex, ColumnIndex), xl);
          ranges.Add(x);
        return x;
      }

      set
      {
        // The setter passes a single linear index instead of two. Without a column, RowIndex is
        // used as that index unchanged.
        int i = RowIndex;
        if (ColumnIndex != null) 
        {
          int col = 0;
          // An int column is used as is, and a string is mapped to ToIndex(name) + 1. Any other
          // type fails at the string cast.
          if (ColumnIndex is int) col = (int)ColumnIndex;
          else col = Quarelix.Core.Utils.ExcelUtils.ToIndex((string)ColumnIndex) + 1;

          // Reading Columns creates a child Range that is kept until Dispose, so each assignment
          // with a column adds one wrapper.
          int num_cols = Columns.Count;
          // Row-major order: in a range with 5 columns, row 2 column 3 gives 5 * (2 - 1) + 3 = 8.
          i = num_cols * (RowIndex - 1) + col;
        }
        xl.Set(obj, "Item", i, value);
      }
    }

    public int Count { get { return xl.Get<int>(obj, "Count"); } }
    public Range EntireColumn { get { Range x = new Range(xl.Get(obj, "EntireColumn"), xl); ranges.Add(x); return x; } }
    public Range EntireRow { get { Range x = new Range(xl.Get(obj, "EntireRow"), xl); ranges.Add(x); return x; } }
    
    public string NumberFormat
    {
      get { return xl.Get<string>(obj, "NumberFormat"); }
      set { xl.Set(obj, "NumberFormat", value); }
    }

    public Font Font
    {
      get
      {
        // One Font is cached per range, and a disposed one is rebuilt on the next read.
        if (font == null || font.IsDisposed) font = new Font(xl.Get(obj, "Font"), xl);
        return font;
      }
    }

    public bool? WrapText
    {
      get { return xl.Get<bool?>(obj, "WrapText"); }
      set { xl.Set(obj, "WrapText", value); }
    }

    public Constants HorizontalAlignment
    {
      get { return xl.Get<Constants>(obj, "HorizontalAlignment"); }
      set { xl.Set(obj, "HorizontalAlignment", value); }
    }
    
    public Constants VerticalAlignment
    {
      get { return xl.Get<Constants>(obj, "VerticalAlignment"); }
      set { xl.Set(obj, "VerticalAlignment", value); }
    }

    public void AutoFit()
    {
      xl.Call(obj, "AutoFit");
    }
    
    public Range Resize(int? RowSize = null, int? ColumnSize = null)
    {
      // Null sizes are forwarded as null. The resized range is recorded like every derived range.
      object obj2 = xl.Get(obj, "Resize", RowSize, ColumnSize);
      Range x = new Range(obj2, xl);
      ranges.Add(x);
      return x;
    }

    public object Value
    {
      get { return xl.Get(obj, "Value"); }
      set { xl.Set(obj, "Value", value); }
    }

    public object Formula
    {
      get { return xl.Get(obj, "Formula"); }
      set { xl.Set(obj, "Formula", value); }
    }

    public object FormulaArray
    {
      get { return xl.Get(obj, "FormulaArray"); }
      set { xl.Set(obj, "FormulaArray", value); }
    }

    public double? ColumnWidth 
    {
      get { return xl.Get<double?>(obj, "ColumnWidth"); }
      set { xl.Set(obj, "ColumnWidth", value); }
    }

    public FormatConditions FormatConditions
    {
      get
      {
        // Cached like Font. The cached collection is released with this range.
        if (formatConditions == null || formatConditions.IsDisposed) formatConditions = new FormatConditions(xl.Get(obj, "FormatConditions"), xl);
        return formatConditions;
      }
    }
    
    public void Merge(bool? Across = null)
    {
      xl.Call(obj, "Merge", Across);
    }

    public bool MergeCells
    {
      get { return xl.Get<bool>(obj, "MergeCells"); }
      set { xl.Set(obj, "MergeCells", value); }
    }

    public Range Rows
    {
      get
      {
        // Creates and records a new wrapper on each read, with no caching, unlike Font or Borders.
        Range x = new Range(xl.Get(obj, "Rows"), xl);
        ranges.Add(x);
        return x;
      }
    }

    public Range Columns
    {
      get
      {
        Range x = new Range(xl.Get(obj, "Columns"), xl);
        ranges.Add(x);
        return x;
      }
    }

    public Borders Borders
    {
      get
      {
        if (borders == null || borders.IsDisposed) borders = new Borders(xl.Get(obj, "Borders"), xl);
        return borders;
      }
    }

    /// <summary>
    /// Release order is font, derived ranges, borders, format conditions, then the range's own
    /// object, so children always go before their parent. Each field is nulled, so a second call
    /// does nothing.
    /// </summary>
    public void Dispose()
    {
      if (font != null)
      {
        font.Dispose();
        font = null;
      }

      if (ranges != null)
      {
        foreach (Range x in ranges) x.Dispose();
        ranges = null;
      }

      if (borders != null)
      {
        borders.Dispose();
        borders = null;
      }

      if (formatConditions != null)
      {
        formatConditions.Dispose();
        formatConditions = null;
      }

      if (obj != null)
      {
        System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
        obj = null;
      }
    }

    public bool IsDisposed { get { return obj == null; } }

  }

  public class Sheets : IDisposable
  {
    /// <summary>
    /// Public, unlike the object field of the other wrappers.
    /// </summary>
    public object obj = null;
    private Excel xl = null;
    /// <summary>
    /// Holds each Worksheet returned by Add or the indexer. Dispose releases them.
    /// </summary>
    private List<Worksheet> list = new List<Worksheet>();

    internal Sheets(object obj, Excel xl)
    {
      this.obj = obj;
      this.xl = xl;
    }

    public int Count { get { return xl.Get<int>(obj, "Count"); } }

    
    public Worksheet Add(
                Worksheet Before = null,
                Worksheet After = null,
                int? Count = null,
                XlSheetType? Type = null)
    {
      // Before and After are unwrapped to their COM objects, and a missing one stays null. The new
      // sheet is recorded for disposal.
      Worksheet x = new Worksheet(
          xl.Call(obj, "Add",
          Before == null ? null : Before.obj,
          After == null ? null : After.obj,
          Count, Type),
          xl);
      list.Add(x);
      return x;
    }

    
    public Worksheet this[int Index]
    {
      get
      {
        // Rejects 0 and negative values before any call is made. For example, index 0 throws here,
        // while index 1 reaches Excel.
        if (Index <= 0) throw new ArgumentException("Worksheets index is base-1, invalid index: " + Index);

        object ws = xl.Get(obj, "Item", Index);
        Worksheet x = new Worksheet(ws, xl);
        list.Add(x);
        return x;
      }
    }

    public void Dispose()
    {
      if (list != null)
      {
        foreach (Worksheet x in list) x.Dispose();
        list = null;
      }

      if (obj != null)
      {
        System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
        obj = null;
      }
    }

    public bool IsDisposed { get { return obj == null; } }
  }

  public class Window : IDisposable
  {
    private object obj;
    private Excel xl;
    /// <summary>
    /// Exposes split and freeze settings of a single window. Windows and Excel.ActiveWindow create
    /// these wrappers and keep them so they can release them.
    /// </summary>
    internal Window(object obj, Excel xl)
    {
      this.obj = obj;
      this.xl = xl;
    }

    public int SplitRow
    {
      get { return xl.Get<int>(obj, "SplitRow"); }
      set { xl.Set(obj, "SplitRow", value); }
    }

    public bool FreezePanes
    {
      get { return xl.Get<bool>(obj, "FreezePanes"); }
      set { xl.Set(obj, "FreezePanes", value); }
    }

    public void Dispose()
    {
      if (obj != null)
      {
        System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
        obj = null;
      }
    }

    public bool IsDisposed { get { return obj == null; } }
  }

  public class Windows : IDisposable
  {
    private Excel xl;
    private object obj;
    /// <summary>
    /// Records each window wrapper created by the indexer so Dispose can release it.
    /// </summary>
    private List<Window> list = new List<Window>();
    internal Windows(object obj, Excel xl)
    {
      this.obj = obj;
      this.xl = xl;
    }

    public int Count { get { return xl.Get<int>(obj, "Count"); } }

    public Window this[int Index]
    {
      get
      {
        // Unlike the Sheets indexer, this does no range check; the index goes to Excel unchanged.
        Window x = new Window(xl.Get(obj, "Item", Index), xl);
        list.Add(x);
        return x;
      }
    }

    public void Dispose()
    {
      if (list != null)
      {
        foreach (Window x in list) x.Dispose();
        list = null;
      }

      if (obj != null)
      {
        System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
        obj = null;
      }
    }

    public bool IsDisposed { get { return obj == null; } }
  }

  public class Workbook : IDisposable
  {
    private object obj = null;
    private Excel xl = null;

    /// <summary>
    /// Lazily built children. Close disposes both of them after releasing the workbook.
    /// </summary>
    private Sheets sheets = null;
    private Charts charts = null;

    internal Workbook(object obj, Excel xl)
    {
      this.obj = obj;
      this.xl = xl;
    }

    public XlFileFormat FileFormat { get { return xl.Get<XlFileFormat>(obj, "FileFormat"); } }

    public Sheets Worksheets
    {
      get
      {
        // Cached per workbook, separately from Excel.Worksheets.
        if (sheets == null || sheets.IsDisposed) sheets = new Sheets(xl.Get(obj, "Worksheets"), xl);
        return sheets;
      }
    }

    public Charts Charts
    {
      get
      {
        if (charts == null || charts.IsDisposed)
        {
          object o = xl.Get(obj, "Charts");
          // Built with a third argument of false; it is rebuilt when missing or disposed.
          charts = new Charts(o, xl, false);
        }
        return charts;
      }
    }

    // ref http://msdn.microsoft.com/en-us/library/bb220581%28v=office.12%29
    public void Activate()
    {
      xl.Call(obj, "Activate");
    }

    public void SaveAs(string Filename,
                        XlFileFormat? FileFormat = null,
                        string Password = null,
                        object WriteResPassword = null,
                        bool? ReadOnlyRecommended = null,
                        bool? CreateBackup = null,
                        XlSaveAsAccessMode? AccessMode = null,
                        XlSaveConflictResolution? ConflictResolution = null,
                        bool? AddToMru = null,
                        object TextCodepage = null,
                        object TextVisualLayout = null,
                        bool? Local = null)
    {
      // A null file name is rejected before Excel is called. Every other argument is forwarded in
      // order, with null for those left out.
      if (Filename == null) throw new ArgumentNullException("Filename");

      xl.Call(obj, "SaveAs",
        Filename, FileFormat, Password, WriteResPassword,
        ReadOnlyRecommended, CreateBackup, AccessMode, ConflictResolution,
        AddToMru, TextCodepage, TextVisualLayout, Local);
    }

    public void Save()
    {
      xl.Call(obj, "Save");
    }

    public void Close(bool? SaveChanges = null, 
      string Filename = null,
      bool? RouteWorkbook = null)
    {
      // Closes first, then releases and nulls the workbook, and only afterwards disposes the
      // cached sheets and charts. After this, IsDisposed is true.
      xl.Call(obj, "Close", SaveChanges, Filename, RouteWorkbook);
      if (System.Runtime.InteropServices.Marshal.IsComObject(obj))
        System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
      obj = null;

      if (sheets != null)
      {
        sheets.Dispose();
        sheets = null;
      }

      if (charts != null)
      {
        charts.Dispose();
        charts = null;
      }
    }

    public void Dispose()
    {
      // Closes only a workbook that is still open, passing false for SaveChanges and RouteWorkbook
      // and null for Filename. Once it is closed, further Dispose calls do nothing.
      if (obj != null)
      {
        Close(false, null, false);
      }
    }

    public bool IsDisposed { get { return obj == null; } }
  }
}
