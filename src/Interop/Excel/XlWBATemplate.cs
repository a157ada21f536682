namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies the type of workbook to create.
	public enum XlWBATemplate
	{
	}
}
