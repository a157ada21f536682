namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies how a conflict is resolved when a shared workbook is saved.
	public enum XlSaveConflictResolution
	{
	}
}
