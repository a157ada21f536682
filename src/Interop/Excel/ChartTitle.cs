/*
 * Holds two late-bound wrappers. ExcelEnumerator steps through an enumerator object by calling
 * MoveNext and reading Current by name, and it accepts either a boolean or a text result from
 * MoveNext. ChartTitle exposes a chart title's text, formulas, placement and alignment through xl.
 * It caches Border, Font and Interior wrappers created on first use and releases its own reference
 * before disposing those wrappers.
 */
using Quarelix.Core.Interop;
using System;

namespace Quarelix.Core.Interop.Excel
{
    /// <summary>
    /// Keeps no position of its own; MoveNext and Current are each a direct call to the wrapped
    /// enumerator.
    /// </summary>
    public class ExcelEnumerator
    {
        object obj;
        Excel xl;
        /// <summary>
        /// Internal, so only this assembly can wrap an enumerator reference.
        /// </summary>
        internal ExcelEnumerator(object obj, Excel xl)
        {
            this.obj = obj;
            this.xl = xl;
        }

        /// <summary>
        /// A boolean result is returned directly. Anything else is turned into text and compared
        /// without regard to case: "True" or "1" gives true, while "0", "False" or a null result
        /// gives false.
        /// </summary>
        public bool MoveNext()
        {
            object o = xl.Call(obj, "MoveNext");
            if (o is bool)
                return (bool)o;
            String s = String.Concat(o);
            return string.Compare(s, "true", true) == 0 || string.Compare(s, "1", true) == 0;
        }

        public object Current
        {
            get
            {
                // Read fresh on each access and returned untyped, without a wrapper.
                return xl.Get(obj, "Current");
            }
        }
    }

    /// <summary>
    /// The title of a chart, usually obtained through Chart.ChartTitle, which caches one instance
    /// per chart.
    /// </summary>
    public class ChartTitle : IDisposable
    {
        private Border border;
        private Font font;
        private Interior interior;

        private object obj;
        private Excel xl;

        /// <summary>
        /// Public constructor; the caller hands over the title reference, which Dispose later
        /// releases.
        /// </summary>
        public ChartTitle(object obj, Excel xl)
        {
            this.obj = obj;
            this.xl = xl;
        }

        public Excel Application
        {
            get { return xl; }
        }

        public XlCreator Creator
        {
            get
            {
                return xl.Get<XlCreator>(obj, "Creator");
            }
        }

        public bool AutoScaleFont
        {
            get { return xl.Get<bool>(obj, "AutoScaleFont"); }
            set { xl.Set(obj, "AutoScaleFont", value); }
        }

        /// <summary>
        /// Border, Font and Interior share one pattern: fetch and wrap on first read, reuse while
        /// the wrapper is live, and fetch again once it has been disposed.
        /// </summary>
        public Border Border
        {
            get
            {
                if (border == null || border.IsDisposed)
                {
                    object o = xl.Get(obj, "Border");
                    border = new Border(o, xl);
                }
                return border;
            }
        }

        /// <summary>
        /// Caption and Text each map straight to a property of the same name; nothing on this side
        /// keeps them in step.
        /// </summary>
        public String Caption
        {
            get { return xl.Get<String>(obj, "Caption"); }
            set { xl.Set(obj, "Caption", value); }
        }

        public Font Font
        {
            get
            {
                if (font == null || font.IsDisposed)
                {
                    object o = xl.Get(obj, "Font");
                    font = new Font(o, xl);
                }
                return font;
            }
        }

        /// <summary>
        /// Four formula forms are offered, each passed on unchanged: A1 or R1C1 reference style, in
        /// invariant or local language.
        /// </summary>
        public String Formula
        {
            get { return xl.Get<String>(obj, "Formula"); }
            set { xl.Set(obj, "Formula", value); }
        }

        public String FormulaLocal
        {
            get { return xl.Get<String>(obj, "FormulaLocal"); }
            set { xl.Set(obj, "FormulaLocal", value); }
        }

        public String FormulaR1C1
        {
            get { return xl.Get<String>(obj, "FormulaR1C1"); }
            set { xl.Set(obj, "FormulaR1C1", value); }
        }

        public String FormulaR1C1Local
        {
            get { return xl.Get<String>(obj, "FormulaR1C1Local"); }
            set { xl.Set(obj, "FormulaR1C1Local", value); }
        }

        public double Height
        {
            get { return xl.Get<double>(obj, "Height"); }
            set { xl.Set(obj, "Height", value); }
        }

        public Constants HorizontalAlignment
        {
            get { return xl.Get<Constants>(obj, "HorizontalAlignment"); }
            set { xl.Set(obj, "HorizontalAlignment", value); }
        }

        public bool IncludeInLayout
        {
            get { return xl.Get<bool>(obj, "IncludeInLayout"); }
            set { xl.Set(obj, "IncludeInLayout", value); }
        }

        public Interior Interior
        {
            get
            {
                if (interior == null || interior.IsDisposed)
                {
                    object o = xl.Get(obj, "Interior");
                    interior = new Interior(o, xl);
                }
                return interior;
            }
        }

        public double Left
        {
            get { return xl.Get<double>(obj, "Left"); }
            set { xl.Set(obj, "Left", value); }
        }

        /// <summary>
        /// Read-only; so is Width below, which has no setter.
        /// </summary>
        public String Name
        {
            get { return xl.Get<String>(obj, "Name"); }
        }

        public XlOrientation Orientation
        {
            get { return xl.Get<XlOrientation>(obj, "Orientation"); }
            set { xl.Set(obj, "Orientation", value); }
        }

        public XlChartElementPosition Position
        {
            get { return xl.Get<XlChartElementPosition>(obj, "Position"); }
            set { xl.Set(obj, "Position", value); }
        }

        public Constants ReadingOrder
        {
            get { return xl.Get<Constants>(obj, "ReadingOrder"); }
            set { xl.Set(obj, "ReadingOrder", value); }
        }

        public bool Shadow
        {
            get { return xl.Get<bool>(obj, "Shadow"); }
            set { xl.Set(obj, "Shadow", value); }
        }

        public String Text
        {
            get { return xl.Get<String>(obj, "Text"); }
            set { xl.Set(obj, "Text", value); }
        }

        public double Top
        {
            get { return xl.Get<double>(obj, "Top"); }
            set { xl.Set(obj, "Top", value); }
        }

        public Constants VerticalAlignment
        {
            get { return xl.Get<Constants>(obj, "VerticalAlignment"); }
            set { xl.Set(obj, "VerticalAlignment", value); }
        }

        /// <summary>
        /// Read-only, unlike Height, Left and Top.
        /// </summary>
        public double Width
        {
            get { return xl.Get<double>(obj, "Width"); }
        }

        /// <summary>
        /// The title's own reference is released and cleared first, then each cached child wrapper
        /// is disposed; a second call finds every field null and does nothing.
        /// </summary>
        public void Dispose()
        {
            if (obj != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
                obj = null;
            }
            if (border != null)
            {
                border.Dispose();
                border = null;
            }
            if (font != null)
            {
                font.Dispose();
                font = null;
            }
            if (interior != null)
            {
                interior.Dispose();
                interior = null;
            }
        }

        public bool IsDisposed
        {
            get { return obj == null; }
        }
    }
}
