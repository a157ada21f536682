 /*
  * Wraps a late-bound Workbooks COM object and makes every call through the owning Excel
  * instance's Call and Get helpers. Each Workbook wrapper this class hands out, whether from Open,
  * Add or the indexer, is recorded in a list. CloseAll closes the recorded wrappers and clears the
  * list, and Dispose runs CloseAll without saving before it releases the COM object.
  */
 using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.IO;
using Microsoft.CSharp.RuntimeBinder;

namespace Quarelix.Core.Interop.Excel
{
	public class Workbooks : IDisposable
	{
		private Excel xl;
        private object obj;
		private List<Workbook> list = new List<Workbook>() ;

		/// <param name="obj">A Workbooks object</param>
		internal Workbooks(object obj, Excel xl)
		{
			this.obj = obj ;
			this.xl = xl ;
		}

		/// <seealso cref="https://msdn.microsoft.com/en-us/library/office/ff193638.aspx"/>
		public Workbook Open(string Filename, object UpdateLinks = null, bool? ReadOnly = null, object Format = null, string Password = null, string WriteResPassword = null, bool? IgnoreReadOnlyRecommended = null, XlPlatform? Origin = null, string Delimiter = null, bool? Editable = null, bool? Notify = null, object Converter = null, bool? AddToMru = null, object Local = null, XlCorruptLoad? CorruptLoad = null)
		{
			// create temp dir if it does not exist
            string tempDir = System.IO.Path.GetTempPath();
			// Makes sure the user temp folder exists before Open, and ignores any failure in doing
			// so.
			try
			{
				if (!Directory.Exists(tempDir)) Directory.CreateDirectory(tempDir);
			}
			catch {}

			// All fifteen arguments are passed by position in the order of Workbooks.Open,
			// including the ones left null.
			object rv = xl.Call(obj, "Open", new object[] { Filename, UpdateLinks, ReadOnly, Format, Password, WriteResPassword, IgnoreReadOnlyRecommended, Origin, Delimiter, Editable, Notify, Converter, AddToMru, Local, CorruptLoad }) ;
			Workbook wb = new Workbook(rv, xl);
			list.Add(wb);
			return wb;
		}

        public int Count
        {
            get { return xl.Get<int>(obj, "Count"); }
        }

        public Workbook this[int Index]
        {
            get
            {
            	// Each read makes a new wrapper and records it, so reading the same index twice
            	// records two wrappers.
            	Workbook wb = new Workbook(xl.Get(obj, "Item", Index), xl);
			    list.Add(wb);
			    return wb;
            }
        }

		/// <param name="SaveChanges">true to save all changes. false to clear all changes. null to save any changes by showing dialog</param>
		public void CloseAll(bool? SaveChanges=null, bool? RouteWorkbooks=null)
		{
			// Wrappers that already report IsDisposed are skipped.
			foreach (Workbook wb in list)
			{
				if (!wb.IsDisposed) wb.Close(SaveChanges, null, RouteWorkbooks);
			}
			list.Clear();
		}

        /// <seealso cref="https://msdn.microsoft.com/en-us/library/office/ff194819.aspx"/>
        public Workbook Add(object Template=null)
		{
			Workbook wb = new Workbook(xl.Call(obj, "Add", Template), xl);
			list.Add(wb);
			return wb;
		}

        /// <seealso cref="https://msdn.microsoft.com/en-us/library/office/ff194819.aspx"/>
        public Workbook Add(XlWBATemplate Template)
        {
            return Add((object)Template);
        }

        /// <seealso cref="https://msdn.microsoft.com/en-us/library/office/ff194819.aspx"/>
        public Workbook Add(string filename)
        {
            return Add((object)filename);
        }
		
		/// <summary>Calls Marshal.ReleaseComObject</summary>
		public void Dispose()
		{
			// obj is set to null at the end, so a second Dispose does nothing.
			if (obj != null)
			{
				// Open workbooks are closed with SaveChanges false before the collection object is
				// released.
				CloseAll(false, false);
				if (Marshal.IsComObject(obj))
					Marshal.ReleaseComObject(obj);
				obj = null;
			}
		}

		public bool IsDisposed { get { return obj == null; } }
	}
}
