/*
 * Wraps the container that places an embedded chart on a worksheet and exposes its position, size,
 * protection flags and visibility by name through xl. Border, Interior and the two corner cells
 * are fetched as wrappers on first use, cached, and fetched again only after the cached wrapper
 * has been disposed. Dispose marks this wrapper disposed and disposes those cached wrappers.
 * Releasing the container reference is left to whoever supplied it, as Chart.Dispose does.
 */
using Quarelix.Core.Interop;
using System;

namespace Quarelix.Core.Interop.Excel
{
    public class ChartObject : IDisposable
    {
        private Excel xl;
        /// <summary>
        /// Raw container reference; it is null once Dispose has run, which is what IsDisposed
        /// checks.
        /// </summary>
        private object obj;

        /// <summary>
        /// Lazily created child wrappers; Dispose disposes and clears each one.
        /// </summary>
        private Border border;
        private Range botRightCell;
        private Range topLeftCell;
        private Interior interior;

        /// <summary>
        /// Public, unlike the other wrappers here, so code outside the assembly can wrap a
        /// container reference it already holds.
        /// </summary>
        public ChartObject(object obj, Excel xl)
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

        /// <summary>
        /// A new Border is fetched only when none is cached or the cached one was disposed, so two
        /// reads normally return the same object.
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
        /// Wrapped as a Range over the cell under the object's lower-right corner. It is cached
        /// like Border, so repeated reads share one Range.
        /// </summary>
        public Range BottomRightCell
        {
            get
            {
                if (botRightCell == null || botRightCell.IsDisposed)
                {
                    object o = xl.Get(obj, "BottomRightCell");
                    botRightCell = new Range(o, xl);
                }
                return botRightCell;
            }
        }

        public bool Enabled
        {
            get { return xl.Get<bool>(obj, "Enabled"); }
            set { xl.Set(obj, "Enabled", value); }
        }

        public double Height
        {
            get { return xl.Get<double>(obj, "Height"); }
            set { xl.Set(obj, "Height", value); }
        }

        /// <summary>
        /// Read-only; the object's position in its collection cannot be set through this wrapper.
        /// </summary>
        public int Index
        {
            get { return xl.Get<int>(obj, "Index"); }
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

        public bool Locked
        {
            get { return xl.Get<bool>(obj, "Locked"); }
            set { xl.Set(obj, "Locked", value); }
        }

        public String Name
        {
            get { return xl.Get<String>(obj, "Name"); }
            set { xl.Set(obj, "Name", value); }
        }

        public bool PrintObject
        {
            get { return xl.Get<bool>(obj, "PrintObject"); }
            set { xl.Set(obj, "PrintObject", value); }
        }

        public bool ProtectChartObject
        {
            get { return xl.Get<bool>(obj, "ProtectChartObject"); }
            set { xl.Set(obj, "ProtectChartObject", value); }
        }

        public bool RoundedCorners
        {
            get { return xl.Get<bool>(obj, "RoundedCorners"); }
            set { xl.Set(obj, "RoundedCorners", value); }
        }

        public bool Shadow
        {
            get { return xl.Get<bool>(obj, "Shadow"); }
            set { xl.Set(obj, "Shadow", value); }
        }

        public double Top
        {
            get { return xl.Get<double>(obj, "Top"); }
            set { xl.Set(obj, "Top", value); }
        }

        /// <summary>
        /// Mirrors BottomRightCell for the upper-left corner, with its own cache field.
        /// </summary>
        public Range TopLeftCell
        {
            get
            {
                if (topLeftCell == null || topLeftCell.IsDisposed)
                {
                    object o = xl.Get(obj, "TopLeftCell");
                    topLeftCell = new Range(o, xl);
                }
                return topLeftCell;
            }
        }

        public bool Visible
        {
            get { return xl.Get<bool>(obj, "Visible"); }
            set { xl.Set(obj, "Visible", value); }
        }

        public double Width
        {
            get { return xl.Get<double>(obj, "Width"); }
            set { xl.Set(obj, "Width", value); }
        }

        public int ZOrder
        {
            get { return xl.Get<int>(obj, "ZOrder"); }
            set { xl.Set(obj, "ZOrder", value); }
        }

        public bool IsDisposed
        {
            get { return obj == null; }
        }

        /// <summary>
        /// Clearing obj first makes IsDisposed true before the children are disposed. The reference
        /// is only dropped here; Chart.Dispose is where a Chart's container gets released.
        /// </summary>
        public void Dispose()
        {
            obj = null;
            if (border != null)
            {
                border.Dispose();
                border = null;
            }
            if (botRightCell != null)
            {
                botRightCell.Dispose();
                botRightCell = null;
            }
            if (topLeftCell != null)
            {
                topLeftCell.Dispose();
                topLeftCell = null;
            }
            if (interior != null)
            {
                interior.Dispose();
                interior = null;
            }
        }
    }
}
