namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies the underline style of a font.
	public enum XlUnderlineStyle
	{
	}
}
