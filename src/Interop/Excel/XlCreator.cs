namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies the application that created an object.
	public enum XlCreator
	{
	}
}
