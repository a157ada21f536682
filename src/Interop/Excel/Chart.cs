/*
 * Wraps one chart held as two late-bound references: the chart itself and, for embedded charts,
 * the container object that places it on a sheet. Scalar properties are read and written by name
 * through xl on each access. ChartTitle, ChartObject and PageSetup wrappers are created lazily,
 * cached, and rebuilt if the cached one has been disposed. Dispose releases both raw references
 * and then disposes every cached wrapper, so wrappers taken from this chart stop working along
 * with it.
 */
using System;
using Quarelix.Core.IO;

namespace Quarelix.Core.Interop.Excel
{
    public class Chart : IDisposable
    {
        private Excel xl;
        /// <summary>
        /// Container of an embedded chart. Charts passes null here for charts that are not
        /// embedded, and ChartObject then returns null.
        /// </summary>
        private object _chartObject;
        /// <summary>
        /// The chart itself; every property call targets it, and IsDisposed tests only this field.
        /// </summary>
        private object _chart;
        /// <summary>
        /// Cached wrappers, each built on first use and disposed with this chart.
        /// </summary>
        private ChartObject chartObject;
        private ChartTitle chartTitle;
        private PageSetup pageSetup;

        /// <summary>
        /// Internal: Charts builds each instance from the references it obtained, and this object
        /// then takes over releasing them.
        /// </summary>
        internal Chart(object chartObject, object chart, Excel xl)
        {
            _chartObject = chartObject;
            _chart = chart;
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
                return xl.Get<XlCreator>(_chart, "Creator");
            }
        }

        /// <summary>
        /// This property and the other scalar ones below are not cached; each get and set is a
        /// separate call through xl.
        /// </summary>
        public Boolean AutoScaling
        {
            get
            {
                return xl.Get<Boolean>(_chart, "AutoScaling");
            }
            set
            {
                xl.Set(_chart, "AutoScaling", value);
            }
        }

        public XlBarShape BarShape
        {
            get
            {
                return xl.Get<XlBarShape>(_chart, "BarShape");
            }
            set
            {
                xl.Set(_chart, "BarShape", value);
            }
        }

        public Int32 ChartStyle
        {
            get
            {
                return xl.Get<Int32>(_chart, "ChartStyle");
            }
            set
            {
                xl.Set(_chart, "ChartStyle", value);
            }
        }

        /// <summary>
        /// The title object is fetched only when no live wrapper is cached, so repeated reads
        /// return the same ChartTitle until it is disposed.
        /// </summary>
        public ChartTitle ChartTitle
        {
            get
            {
                if (chartTitle == null || chartTitle.IsDisposed)
                    chartTitle = new ChartTitle(xl.Get(_chart, "ChartTitle"), xl);
                return chartTitle;
            }
        }

        /// <summary>
        /// Forwarded to the chart's Type property; the name differs only on this side.
        /// </summary>
        public XlChartType ChartType
        {
            get
            {
                return xl.Get<XlChartType>(_chart, "Type");
            }
            set
            {
                xl.Set(_chart, "Type", value);
            }
        }

        /// <summary>
        /// Returns null rather than throwing when there is no container reference, so callers must
        /// check before using the result.
        /// </summary>
        public ChartObject ChartObject
        {
            get
            {
                if (_chartObject == null)
                    return null;
                if (chartObject == null || chartObject.IsDisposed)
                    chartObject = new ChartObject(_chartObject, xl);
                return chartObject;
            }
        }

        public Int32 DepthPercent
        {
            get
            {
                return xl.Get<Int32>(_chart, "DepthPercent");
            }
            set
            {
                xl.Set(_chart, "DepthPercent", value);
            }
        }

        public XlDisplayBlanksAs DisplayBlanksAs
        {
            get
            {
                return xl.Get<XlDisplayBlanksAs>(_chart, "DisplayBlanksAs");
            }
            set
            {
                xl.Set(_chart, "DisplayBlanksAs", value);
            }
        }

        public Int32 Elevation
        {
            get
            {
                return xl.Get<Int32>(_chart, "Elevation");
            }
            set
            {
                xl.Set(_chart, "Elevation", value);
            }
        }

        public Int32 GapDepth
        {
            get
            {
                return xl.Get<Int32>(_chart, "GapDepth");
            }
            set
            {
                xl.Set(_chart, "GapDepth", value);
            }
        }

        public Boolean HasDataTable
        {
            get
            {
                return xl.Get<Boolean>(_chart, "HasDataTable");
            }
            set
            {
                xl.Set(_chart, "HasDataTable", value);
            }
        }

        public Boolean HasLegend
        {
            get
            {
                return xl.Get<Boolean>(_chart, "HasLegend");
            }
            set
            {
                xl.Set(_chart, "HasLegend", value);
            }
        }

        public Boolean HasTitle
        {
            get
            {
                return xl.Get<Boolean>(_chart, "HasTitle");
            }
            set
            {
                xl.Set(_chart, "HasTitle", value);
            }
        }

        public Int32 HeightPercent
        {
            get
            {
                return xl.Get<Int32>(_chart, "HeightPercent");
            }
            set
            {
                xl.Set(_chart, "HeightPercent", value);
            }
        }

        /// <summary>
        /// Read-only here; Charts.FindCharts keys its lookup on this value.
        /// </summary>
        public String Name
        {
            get
            {
                return xl.Get<String>(_chart, "Name");
            }
        }

        /// <summary>
        /// Follows the same lazy pattern as ChartTitle: a disposed cached wrapper causes a fresh
        /// PageSetup reference to be fetched.
        /// </summary>
        public PageSetup PageSetup
        {
            get
            {
                if (pageSetup == null || pageSetup.IsDisposed)
                {
                    object _pageSetup = xl.Get(_chart, "PageSetup");
                    pageSetup = new PageSetup(_pageSetup, xl);
                }
                return pageSetup;
            }
        }

        public int Perspective
        {
            get
            {
                return xl.Get<Int32>(_chart, "Perspective");
            }
            set
            {
                xl.Set(_chart, "Perspective", value);
            }
        }

        public XlRowCol PlotBy
        {
            get
            {
                return xl.Get<XlRowCol>(_chart, "PlotBy");
            }
            set
            {
                xl.Set(_chart, "PlotBy", value);
            }
        }

        /// <summary>
        /// Read-only: no setter passes a value on.
        /// </summary>
        public Int32 PrintedCommentPages
        {
            get
            {
                return xl.Get<Int32>(_chart, "PrintedCommentPages");
            }
        }

        public Boolean ProtectData
        {
            get
            {
                return xl.Get<Boolean>(_chart, "ProtectData");
            }
            set
            {
                xl.Set(_chart, "ProtectData", value);
            }
        }

        public Boolean ProtectFormatting
        {
            get
            {
                return xl.Get<Boolean>(_chart, "ProtectFormatting");
            }
            set
            {
                xl.Set(_chart, "ProtectFormatting", value);
            }
        }

        public Boolean ProtectSelection
        {
            get
            {
                return xl.Get<Boolean>(_chart, "ProtectSelection");
            }
            set
            {
                xl.Set(_chart, "ProtectSelection", value);
            }
        }

        public Boolean RightAngleAxes
        {
            get
            {
                return xl.Get<Boolean>(_chart, "RightAngleAxes");
            }
            set
            {
                xl.Set(_chart, "RightAngleAxes", value);
            }
        }

        public Int32 Rotation
        {
            get
            {
                return xl.Get<Int32>(_chart, "Rotation");
            }
            set
            {
                xl.Set(_chart, "Rotation", value);
            }
        }

        public Boolean ShowAllFieldButtons
        {
            get
            {
                return xl.Get<Boolean>(_chart, "ShowAllFieldButtons");
            }
            set
            {
                xl.Set(_chart, "ShowAllFieldButtons", value);
            }
        }

        public Boolean ShowDataLabelsOverMaximum
        {
            get
            {
                return xl.Get<Boolean>(_chart, "ShowDataLabelsOverMaximum");
            }
            set
            {
                xl.Set(_chart, "ShowDataLabelsOverMaximum", value);
            }
        }

        /// <summary>
        /// Returns whatever the chart's Export call gives back, as an untyped object. FilterName
        /// and Interactive are passed as given, including null.
        /// </summary>
        public object Export(String Filename, object FilterName, object Interactive)
        {
            object o = xl.Call(_chart, "Export", Filename, FilterName, Interactive);
            return o;
        }

        /// <summary>
        /// Raw references are released before the wrappers are disposed, and each field is nulled,
        /// so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_chart != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(_chart);
                _chart = null;
            }
            if (_chartObject != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(_chartObject);
                _chartObject = null;
            }
            // The ChartObject wrapper only drops its own reference, so the container itself is
            // released by the step above.
            if (chartObject != null)
            {
                chartObject.Dispose();
                chartObject = null;
            }
            if (chartTitle != null)
            {
                chartTitle.Dispose();
                chartTitle = null;
            }
            if (pageSetup != null)
            {
                pageSetup.Dispose();
                pageSetup = null;
            }
        }

        /// <summary>
        /// Based only on the chart reference, so a chart whose container is null still counts as
        /// live.
        /// </summary>
        public bool IsDisposed
        {
            get { return _chart == null; }
        }
    }
}
