namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies how the bound control or data source is updated when editing.
	public enum DataSourceUpdateMode
	{
		//
		// Summary:
		//     The bound control or the data source is updated when a change is committed. By
		//     default, changes are committed any time the value of the bound control changes.
		//     However, changes to the value of the control that occur through user editing may
		//     not be committed and written to the data source until the Validating event has
		//     fired for the bound control.
		OnValidation,
		//
		// Summary:
		//     The bound control or the data source is updated any time the bound property changes
		//     through user editing or programmatic change.
		OnPropertyChanged,
		//
		// Summary:
		//     The bound control or the data source is not automatically updated. The associated
		//     System.Windows.Forms.BindingSource controls when the value is updated.
		Never
	}
}
