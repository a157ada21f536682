/*
 * Wraps a late-bound collection of borders. The indexer fetches a border through the collection's
 * Item property, wraps it in a new Border each time and remembers every wrapper in list. The other
 * properties read or write the collection object itself. Dispose first disposes every wrapper it
 * handed out and then releases the collection reference, so Border objects obtained here stop
 * working once the collection is disposed.
 */
using Quarelix.Core.Interop;
using System;
using System.Collections.Generic;

namespace Quarelix.Core.Interop.Excel
{
    public class Borders : IDisposable
    {
        private Excel xl;
        private object obj;

        /// <summary>
        /// Every Border the indexer has handed out, kept so Dispose can release them; set to null
        /// once disposed.
        /// </summary>
        List<Border> list = new List<Border>();

        internal Borders(object obj, Excel xl)
        {
            this.obj = obj;
            this.xl = xl;
        }

        /// <summary>
        /// Asking for the same index twice gives two separate wrappers over two references, and
        /// both stay in list until Dispose.
        /// </summary>
        public Border this[XlBordersIndex Index]
        {
            get
            {
                object o = xl.Get(obj, "Item", new object[] { Index });
                Border b = new Border(o, xl);
                list.Add(b);
                return b;
            }
        }

        public Excel Application
        {
            get { return xl; }
        }

        public object Color
        {
            get
            {
                return xl.Get(obj, "Color");
            }
            set
            {
                xl.Set(obj, "Color", value);
            }
        }

        public int? ColorIndex
        {
            get
            {
                return xl.Get<int?>(obj, "ColorIndex");
            }
            set
            {
                xl.Set(obj, "ColorIndex", value);
            }
        }

        /// <summary>
        /// Read from the collection on each access, not from list.
        /// </summary>
        public int Count
        {
            get
            {
                return xl.Get<int>(obj, "Count");
            }
        }

        public XlCreator Creator
        {
            get
            {
                return xl.Get<XlCreator>(obj, "Creator");
            }
        }

        public XlLineStyle LineStyle
        {
            get
            {
                return xl.Get<XlLineStyle>(obj, "LineStyle");
            }
            set
            {
                xl.Set(obj, "LineStyle", value);
            }
        }

        public XlBorderWeight Weight
        {
            get
            {
                return xl.Get<XlBorderWeight>(obj, "Weight");
            }
            set
            {
                xl.Set(obj, "Weight", value);
            }
        }

        public XlThemeColor? ThemeColor
        {
            get
            {
                return xl.Get<XlThemeColor?>(obj, "ThemeColor");
            }
            set
            {
                xl.Set(obj, "ThemeColor", value);
            }
        }

        public double TintAndShade
        {
            get
            {
                return xl.Get<double>(obj, "TintAndShade");
            }
            set
            {
                xl.Set(obj, "TintAndShade", value);
            }
        }

        /// <summary>
        /// Children are disposed before the collection reference is released; nulling list and obj
        /// makes a second call do nothing.
        /// </summary>
        public void Dispose()
        {
            if (list != null)
            {
                foreach (Border b in list)
                    b.Dispose();
                list = null;
            }
            if (obj != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
                obj = null;
            }
        }

        /// <summary>
        /// Checks only obj, so it turns true as soon as Dispose has run.
        /// </summary>
        public bool IsDisposed
        {
            get { return obj == null; }
        }
    }
}
