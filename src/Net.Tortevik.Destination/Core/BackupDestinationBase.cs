/*
 * Base for backup destinations: holds a configuration and creates the connection, consistency,
 * files, test and logger helpers lazily through factory methods, each built once on first access
 * and then reused. Setting Configuration moves the PropertyChanged subscription from the old
 * object to the new one, and both a new configuration and any property change on it deactivate an
 * active connection.
 */
#region Using Directives

using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;

using Net.Tortevik.Destination.Resources;
using Net.Tortevik.Destination.Settings;

using XDSerialization;

#endregion

namespace Net.Tortevik.Destination.Core
{
	public abstract class BackupDestinationBase: IBackupDestination, INotifyPropertyChanged
	{
		private IDestinationConfiguration _configuration;
		private IDestinationConnection _connection;
		private IDestinationConsistency _consistency;
		private IDestinationFiles _files;
		private IDestinationTest _test;
		private ILogger _logger;
		
		#region Abstract members

		public abstract string Text { get; protected set; }

		public abstract string Name { get; protected set; }
		
		#endregion

		#region Abstract methods

		protected abstract IDestinationConnection CreateConnection();
		protected abstract IDestinationConsistency CreateConsistency();
		protected abstract IDestinationFiles CreateDestinationFiles();
		protected abstract IDestinationTest CreateTest();
		
		#endregion
		
		public IDestinationConfiguration Configuration
		{
			get { return _configuration; }
			set
			{
				// Reference comparison; assigning the same configuration raises no events and
				// leaves the connection alone.
				if (_configuration != value)
				{
					// The old configuration is unhooked while still stored, the new one is hooked
					// and the connection reset, and only then are listeners told.
					OnConfigurationChanging(_configuration);
					_configuration = value;
					OnConfigurationChanged(_configuration);
					RaisePropertyChanged("Configuration");
				}
			}
		}

		protected virtual void OnConfigurationChanging(IDestinationConfiguration configuration)
		{
			if (configuration != null)
			{
				configuration.PropertyChanged -= OnConfigurationPropertyChanged;
			}
		}
		
		protected virtual void OnConfigurationChanged(IDestinationConfiguration configuration)
		{
			if (configuration != null)
			{
				configuration.PropertyChanged += OnConfigurationPropertyChanged;
			}
			IDestinationConnection connection = _connection;
			// Reads the field rather than Connection, so no connection is created here when none
			// exists yet.
			if (connection != null && connection.IsActive)
			{
				connection.IsActive = false;
			}
		}

		private void OnConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			IDestinationConnection connection = _connection;
			if (connection != null && connection.IsActive)
			{
				connection.IsActive = false;
			}
		}
		
						
		public IDestinationConnection Connection
		{
			// Built by the subclass factory on first use and kept for the life of this instance; a
			// later Configuration change does not rebuild it.
			get { return _connection ?? (_connection = CreateConnection()); }
		}
		
		public IDestinationConsistency Consistency
		{
			get { return _consistency ?? (_consistency = CreateConsistency()); }
		}
		
		public IDestinationFiles Files
		{
			get { return _files ?? (_files = CreateDestinationFiles()); }
		}
		
		public IDestinationTest Test
		{
			get { return _test ?? (_test = CreateTest()); }
		}

		public ILogger Logger
		{
			// DefaultLogger is used unless SetLogger supplied one first; SetLogger(null) makes the
			// next read create a DefaultLogger again.
			get { return _logger ?? (_logger = new DefaultLogger()); }
		}

		public bool IsBusy { get; protected set; }
		
		public bool CheckExecution(out string message)
		{
			return DoCheckExecution(out message);
		}

		/// <summary>
		/// By default execution is allowed with an empty message; subclasses override this to
		/// refuse.
		/// </summary>
		protected virtual bool DoCheckExecution(out string message)
		{
			message = string.Empty;
			return true;
		}

		internal void SetLogger(ILogger logger)
		{
			_logger = logger;
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(PropertyChangedEventArgs e)
		{
			// Copied to a local so a handler removed between the null check and the call cannot
			// cause a null invocation.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		
		protected void RaisePropertyChanged(string propertyName)
		{
			RaisePropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
	
}
