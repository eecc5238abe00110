/*
 * Holds the persisted settings of a Google Drive destination as XML attributes: path, maximum file
 * size, trace logging and chunk size multiplier. It also creates the matching destination, info
 * object, control and clones. Path, TraceLog and ChunkSizeMultiplier live in fields, while
 * MaxFileSize is stored in the GoogleDriveConfigurationInfo, so that property requires
 * ConfigurationInfo to be of that type. Setters notify only on change. The destination listens for
 * Path changes and for InitializeAuthorization, which the connection raises after saving a new
 * authorization.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;
using Net.Tortevik.Destination.Core;

namespace Com.Tortevik.Destination.GoogleDrive
{
	public class GoogleDriveDestinationConfiguration : DestinationConfigurationBase
	{
		public GoogleDriveDestinationConfiguration()
		{
		}

		public GoogleDriveDestinationConfiguration(Guid destinationId)
		{
			DestinationId = destinationId;
		}

		public override string Name
		{
			get {return Resources.LocalStrings.GoogleDriveConfigurationName;}
		}

		protected override IConfigurationInfo<IDestinationConfiguration> DoCreateConfigurationInfo()
		{
			return new GoogleDriveConfigurationInfo(this);
		}

		protected override IBackupDestination DoCreateDestination()
		{
			return new GoogleDriveDestination() { Configuration = this };
		}

		protected override Control CreateConfigurationControl()
		{
			return new GoogleDriveConfigurationControl();
		}

		protected override DestinationConfigurationBase CreateClone()
		{
			// The clone starts with only the DestinationId; CopyTo copies the remaining settings
			// onto a configuration of this type.
			return new GoogleDriveDestinationConfiguration(DestinationId);
		}

		public override void CopyTo(IDestinationConfiguration configuration)
		{
			// The target must be a GoogleDriveDestinationConfiguration, or the casts below yield
			// null and throw.
			base.CopyTo(configuration);
			(configuration as GoogleDriveDestinationConfiguration).Path = Path;
			(configuration as GoogleDriveDestinationConfiguration).MaxFileSize = MaxFileSize;
			(configuration as GoogleDriveDestinationConfiguration).TraceLog = TraceLog;
			(configuration as GoogleDriveDestinationConfiguration).ChunkSizeMultiplier = ChunkSizeMultiplier;
			var gConfigurationInfo = ConfigurationInfo as GoogleDriveConfigurationInfo;
			// User info is copied only when this side's info reports it was updated, so an
			// unchanged value is not pushed onto the target.
			if (gConfigurationInfo.IsUserinfoUpdated)
			{
				(configuration.ConfigurationInfo as GoogleDriveConfigurationInfo).Userinfo = gConfigurationInfo.Userinfo;
			}
		}

		private string _path;

		[XmlAttribute("Path")]
		public string Path
		{
			get {return _path;}
			set
			{
				if (_path != value)
				{
					_path = value;
					RaisePropertyChanged(nameof(Path));
				}
			}
		}

		[XmlAttribute("MaxFileSize")]
		public long? MaxFileSize
		{
			get {return ConfigurationInfo.MaxFileSize;}
			set
			{
				var gConfigurationInfo = ConfigurationInfo as GoogleDriveConfigurationInfo;
				if (gConfigurationInfo.MaxFileSize != value)
				{
					// Zero and null both mean no limit and are stored as null. Setting 0 while
					// null is stored still passes the check above, stores null again and raises
					// the change.
					gConfigurationInfo.SetMaxFileSize(value.HasValue && value.Value != 0 ? value : null);
					RaisePropertyChanged(nameof(MaxFileSize));
				}
			}
		}

		private bool _traceLog;

		[XmlAttribute("TraceLog")]
		public bool TraceLog
		{
			get {return _traceLog;}
			set
			{
				if (_traceLog != value)
				{
					_traceLog = value;
					RaisePropertyChanged(nameof(TraceLog));
				}
			}
		}

		private int? _chunkSizeMultiplier;

		[XmlAttribute(nameof(ChunkSizeMultiplier))]
		public int? ChunkSizeMultiplier
		{
			get { return _chunkSizeMultiplier; }
			set
			{
				if (_chunkSizeMultiplier != value)
				{
					_chunkSizeMultiplier = value;
					RaisePropertyChanged(nameof(ChunkSizeMultiplier));
				}
			}
		}

		/// <summary>
		/// Raised through RaiseInitializeAuthorization, which the connection calls after it saves a
		/// new authorization state.
		/// </summary>
		internal event EventHandler<EventArgs> InitializeAuthorization;

		internal void RaiseInitializeAuthorization(EventArgs e)
		{
			InitializeAuthorization?.Invoke(this, e);
		}
	}
}
