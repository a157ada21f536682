/*
 * Wraps a late-bound Worksheet COM object, with each member forwarded through the owning Excel
 * instance. PageSetup, HPageBreaks and Charts are each built once and kept, and a new one is made
 * only when the kept one is null or disposed. Each Range getter instead makes a new Range and adds
 * it to list. Dispose disposes every Range in list, then the kept child objects, and releases the
 * worksheet itself last.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing.Imaging;
using Microsoft.CSharp.RuntimeBinder;
using System.Reflection;
using Quarelix.Core.Utils;

namespace Quarelix.Core.Interop.Excel
{
	public class Worksheet : IDisposable
	{
		internal object obj;
        private Excel xl;
        private PageSetup pageSetup=null;
        private HPageBreaks hPageBreaks=null;
        private Charts charts=null;
        /// <summary>
        /// Every Range this sheet hands out, owned here and disposed with the sheet.
        /// </summary>
        private List<Range> list = new List<Range>() ;

		/// <param name="obj">Worksheet object</param>
		internal Worksheet(object obj, Excel xl)
		{
			this.obj = obj ;
			this.xl = xl ;
		}

		public PageSetup PageSetup
		{
		    get
		    {
		    	if (pageSetup == null || pageSetup.IsDisposed)
		    		pageSetup = new PageSetup(xl.Get(obj, "PageSetup"), xl);
		    	return pageSetup;
		    }
		}
		
		/// <seealso cref="https://msdn.microsoft.com/en-us/library/office/ff196605.aspx"/>
		public XlSheetType Type { get { return xl.Get<XlSheetType>(obj, "Type"); } }
		
		public Charts Charts
		{
            get
            {
                if (charts == null || charts.IsDisposed)
                {
                    // Missing.Value leaves the index argument of ChartObjects out, so the call
                    // returns the whole ChartObjects collection, not a single chart.
                    object temp = xl.Call(obj, "ChartObjects", Missing.Value);
                    charts = new Charts(temp, xl, true);
                }
                return charts;
            }
		}
		
		public Excel Application { get { return xl; } }

        public string Name
        {
            get { return xl.Get<string>(obj, "Name"); }
            set { xl.Set(obj, "Name", value); }
        }

        /// <seealso cref="https://msdn.microsoft.com/en-us/library/office/ff839514.aspx"/>
        public void Activate()
		{
            xl.Call(obj, "Activate");
		}
		
		/// <seealso cref="https://msdn.microsoft.com/en-us/library/office/ff841836.aspx"/>
		public void Delete()
		{
            xl.Call(obj, "Delete");
		}
		
	    /// <seealso cref="https://msdn.microsoft.com/en-us/library/office/ff839568.aspx"/>
		public Range Cells
		{
			get 
			{
				object o = xl.Get(obj, "Cells");
				Range rng = new Range(o, xl);
				list.Add(rng);
				return rng;
			}
		}

        /// <seealso cref="https://msdn.microsoft.com/en-us/library/office/ff838238.aspx"/>
        public Range Columns
        {
            get
            {
                object o = xl.Get(obj, "Columns");
                Range rng = new Range(o, xl);
                list.Add(rng);
                return rng;
            }
        }

        /// <seealso cref="https://msdn.microsoft.com/en-us/library/office/ff822779.aspx"/>
        public Range UsedRange
		{
			get 
			{
				object o = xl.Get(obj, "UsedRange");
				Range rng = new Range(o, xl);
				list.Add(rng);
				return rng;
			}
		}

        /// <seealso cref="https://msdn.microsoft.com/en-us/library/office/ff839568.aspx"/>
        public Range this[string Cell1, string Cell2=null]
		{
			get
			{
				string address = Cell1;
				// A second cell is joined with ':' to form an area address, and a null or empty
				// Cell2 gives a single-cell address.
				if (!String.IsNullOrEmpty(Cell2)) address += ":" + Cell2;
				object o = xl.Get(obj, "Range", address);
				Range rng = new Range(o, xl);
				list.Add(rng);
				return rng;
			}
		}

        /// <seealso cref="https://msdn.microsoft.com/en-us/library/office/ff839568.aspx"/>
		public Range this[int row1, int col1, int? row2, int? col2]
		{
		    get
		    {
		        // col1 - 1 is passed to ExcelUtils.ToLetters and row1 is appended to form the
		        // first address.
		        string address = ExcelUtils.ToLetters(col1 - 1) + row1;
		        string address2 = null;
		        // The second corner is used only when both row2 and col2 have values; otherwise
		        // the result is the single cell.
		        if (row2.HasValue && col2.HasValue) address2 = ExcelUtils.ToLetters(col2.Value - 1) + row2;
		        return this[address, address2];
            }
		}

        /// <seealso cref="https://msdn.microsoft.com/en-us/library/office/ff839568.aspx"/>
		public Range get_Range(string Cell1, string Cell2=null)
		{
			return this[Cell1, Cell2];
		}

        /// <seealso cref="https://msdn.microsoft.com/en-us/library/office/ff839368.aspx"/>
        public HPageBreaks HPageBreaks
		{
            get
            {
                if (hPageBreaks == null || hPageBreaks.IsDisposed)
                    hPageBreaks = new HPageBreaks(xl.Get(obj, "HPageBreaks"), xl);
                return hPageBreaks;
            }
		}

		/// <summary>Calls Marshal.ReleaseComObject</summary>
		public void Dispose()
        {
            // Ranges are disposed and list is set to null before the worksheet object is released.
            if (list != null)
            {
                foreach (Range rng in list)
                    rng.Dispose();
                list = null;
            }
		    if (pageSetup != null)
            {
                pageSetup.Dispose();
                pageSetup = null;
            }
            if (hPageBreaks != null)
            {
                hPageBreaks.Dispose();
                hPageBreaks = null;
            }
		    if (charts != null)
		    {
		        charts.Dispose();
		        charts = null;
		    }
		    if (obj != null)
		    {
		    	// obj is set to null afterwards, so IsDisposed reports true and a repeated Dispose
		    	// skips the release.
		    	Marshal.ReleaseComObject(obj);
		    	obj = null;
		    }
		}
		
		public bool IsDisposed { get { return obj == null; } }
	}

}
