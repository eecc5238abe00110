/*
 * Binds the months and days editors two-way to the KeepMonths and KeepDays properties of an
 * IBackupKeepInfo, pushing each edit back as soon as a value changes; assigning a different
 * KeepInfo clears the old bindings before binding the new object.
 */
using System.Windows.Forms;

using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Resources;

namespace Net.Tortevik.Destination.CommonControls.Configuration
{
	public partial class CleanupConfigControl : UserControl
	{
		private IBackupKeepInfo _keepInfo;
		
		public CleanupConfigControl()
		{
			InitializeComponent();
		}

		public IBackupKeepInfo KeepInfo
		{
			get { return _keepInfo; }
			set
			{
				// Reassigning the same object does nothing; otherwise the old bindings are cleared
				// first, since a control cannot hold two bindings to Value.
				if (_keepInfo != value)
				{
					if (_keepInfo != null)
					{
						UnbindControls(_keepInfo);
					}
					_keepInfo = value;
					if (_keepInfo != null)
					{
						BindControls(_keepInfo);
					}
				}
			}
		}

		private void BindControls(IBackupKeepInfo keepInfo)
		{
			monthsEdit.DataBindings.Add("Value", keepInfo, "KeepMonths", false, DataSourceUpdateMode.OnPropertyChanged);
			daysEdit.DataBindings.Add("Value", keepInfo, "KeepDays", false, DataSourceUpdateMode.OnPropertyChanged);
		}
		
		private void UnbindControls(IBackupKeepInfo keepInfo)
		{
			monthsEdit.DataBindings.Clear();
			daysEdit.DataBindings.Clear();
		}
	}
}
