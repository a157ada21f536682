namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies how a corrupt workbook is loaded.
	public enum XlCorruptLoad
	{
	}
}
