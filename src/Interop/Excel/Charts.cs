/*
 * Wraps a late-bound chart collection whose items are either containers holding a chart or charts
 * directly, as the embedded flag says. The indexer builds a new Chart on each access and tracks it
 * in list. FindCharts reads every chart by index, matches the names against chartNamePattern
 * through DirUtil.GetFiles and returns the wrappers whose names come back. Dispose disposes every
 * tracked Chart before releasing the collection reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Quarelix.Core.IO;

namespace Quarelix.Core.Interop.Excel
{
    public class Charts : IDisposable
    {
        Excel xl;
        object chartObjects;
        List<Chart> list = new List<Chart>();
        Chart singleton = null;
        /// <summary>
        /// True when the items are containers whose Chart property holds the chart; false when Item
        /// returns the chart itself.
        /// </summary>
        bool embedded = false;

        internal Charts(object obj, Excel xl, bool embedded)
        {
            this.chartObjects = obj;
            this.xl = xl;
            this.embedded = embedded;
        }

        public int Count
        {
            get
            {
                return xl.Get<int>(chartObjects, "Count");
            }
        }

        public Chart this[Object Index]
        {
            get
            {
                object rawChartObject = null;
                object chart = null;
                // Embedded case: Item is invoked as a method and the chart is read from the
                // container, which is also kept so the Chart can release it.
                if (embedded)
                {
                    rawChartObject = xl.Call(chartObjects, "Item", Index);
                    chart = xl.Get(rawChartObject, "Chart");
                }
                else
                {
                    chart = xl.Get(chartObjects, "Item", new object[] { Index });
                }

                // Every access makes and tracks a new wrapper, even for an index that was already
                // read.
                Chart cht = new Chart(rawChartObject, chart, xl);
                list.Add(cht);
                return cht;
            }
        }

        /// <summary>
        /// A null or empty pattern becomes "*". Indexes run from 1 to Count. Every chart read
        /// during the scan stays in list until Dispose, whether it matches or not. If two charts
        /// share a name, the hashtable keeps the later one, so that name maps to it.
        /// </summary>
        public List<Chart> FindCharts(String chartNamePattern)
        {
            if (string.IsNullOrEmpty(chartNamePattern))
                chartNamePattern = "*";
            Charts charts = this;
            int count = charts.Count;
            Hashtable chartsByName = new Hashtable();

            List<string> chartNames = new List<string>();
            for (int i = 1; i <= count; i++)
            {
                Chart ch = charts[i];
                string name = ch.Name;
                chartNames.Add(name);
                chartsByName[name] = ch;
            }

            List<Chart> found = new List<Chart>();
            foreach (string name in DirUtil.GetFiles(chartNamePattern, chartNames))
            {
                string chartName = name;
                Chart ch = (Chart)chartsByName[chartName];
                found.Add(ch);
            }

            return found;
        }


        public Excel Application
        {
            get { return xl; }
        }

        public void Dispose()
        {
            if (list != null)
            {
                foreach (Chart ch in list)
                {
                    ch.Dispose();
                }
                list = null;
            }
            if (singleton != null)
            {
                singleton.Dispose();
                singleton = null;
            }
            if (chartObjects != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(chartObjects);
                chartObjects = null;
            }
        }

        public bool IsDisposed
        {
            get { return chartObjects == null; }
        }
    }
}
