namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies the orientation of text.
	public enum XlOrientation
	{
	}
}
