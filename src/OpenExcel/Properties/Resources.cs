using System.Drawing;
using System.IO;

namespace OpenExcel.Properties
{
	/// <summary>
	/// The program's embedded resources.
	/// </summary>
	internal static class Resources
	{
		/// <summary>
		/// The icon of the window and the tray when Excel's own can't be had: a blank placeholder.
		/// </summary>
		internal static Icon OpenExcel
		{
			get
			{
				using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("OpenExcel.Properties.OpenExcel.ico"))
					return new Icon(stream);
			}
		}
	}
}
