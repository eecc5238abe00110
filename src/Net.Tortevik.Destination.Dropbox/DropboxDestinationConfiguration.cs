using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Dropbox.Business;
using Net.Tortevik.Destination.Dropbox.Controls;
using Net.Tortevik.Destination.Dropbox.Resources;

namespace Net.Tortevik.Destination.Dropbox
{
	public class DropboxDestinationConfiguration : DestinationConfigurationBase
	{
		private string _path;
		private string _accessToken;
		private string _accessSecret;
		private AuthToken _auth2Token;

		public DropboxDestinationConfiguration()
		{
			// Only the parameterless constructor applies defaults; the Guid constructor used by
			// CreateClone leaves them for CopyTo to fill.
			InitializeInstance(this);
		}

		public DropboxDestinationConfiguration(Guid destinationId)
		{
			DestinationId = destinationId;
		}

		private static void InitializeInstance(DropboxDestinationConfiguration configuration)
		{
			configuration._path = String.Empty;
		}

		/// <summary>
		/// The folder on the Dropbox, from its root.
		/// </summary>
		[XmlAttribute("Path")]
		public string Path
		{
			get { return _path; }
			set
			{
				if (_path != value)
				{
					_path = value;

					RaisePropertyChanged("Path");
				}
			}
		}

		/// <summary>
		/// The OAuth1 token of an older sign-in, exchanged for an OAuth2 token when none is set.
		/// </summary>
		[XmlAttribute("AccessToken")]
		public string AccessToken
		{
			get { return _accessToken; }
			set
			{
				if (_accessToken != value)
				{
					_accessToken = value;

					RaisePropertyChanged("AccessToken");
				}
			}
		}

		/// <summary>
		/// The secret of the OAuth1 token.
		/// </summary>
		[XmlAttribute("AccessSecret")]
		public string AccessSecret
		{
			get { return _accessSecret; }
			set
			{
				if (_accessSecret != value)
				{
					_accessSecret = value;

					RaisePropertyChanged("AccessSecret");
				}
			}
		}

		/// <summary>
		/// The OAuth2 token of the signed-in account.
		/// </summary>
		[XmlElement("Auth2Token")]
		public AuthToken Auth2Token
		{
			get { return _auth2Token; }
			set
			{
				if (_auth2Token != value)
				{
					_auth2Token = value;

					RaisePropertyChanged("Auth2Token");
				}
			}
		}

		public override string Name
		{
			get
			{
				return LocalStrings.DropboxConfigurationName;
			}
		}

		internal event EventHandler<EventArgs> InitializeAuthorization;

		/// <summary>
		/// The cached profile is dropped first so listeners reading it load the newly authorized
		/// account.
		/// </summary>
		internal void RaiseInitializeAuthorization(EventArgs e)
		{
			((DropboxConfigurationInfo)ConfigurationInfo).SetUserProfile(null);
			var eh = InitializeAuthorization;
			if (eh != null)
			{
				eh(this, e);
			}
		}

		protected override IConfigurationInfo<IDestinationConfiguration> DoCreateConfigurationInfo()
		{
			return new DropboxConfigurationInfo(this);
		}

		protected override IBackupDestination DoCreateDestination()
		{
			return new DropboxDestination { Configuration = this };
		}

		protected override Control CreateConfigurationControl()
		{
			return new DropboxConfigurationControl();
		}

		protected override DestinationConfigurationBase CreateClone()
		{
			return new DropboxDestinationConfiguration(DestinationId);
		}

		/// <summary>
		/// The profile is copied only when already loaded, so cloning never calls the Dropbox.
		/// </summary>
		public override void CopyTo(IDestinationConfiguration configuration)
		{
			base.CopyTo(configuration);

			var dropboxConfiguration = (DropboxDestinationConfiguration)configuration;
			dropboxConfiguration.Path = Path;
			dropboxConfiguration.AccessToken = AccessToken;
			dropboxConfiguration.AccessSecret = AccessSecret;
			dropboxConfiguration.Auth2Token = Auth2Token != null ? new AuthToken { AccessToken = Auth2Token.AccessToken } : null;
			var configurationInfo = (DropboxConfigurationInfo)ConfigurationInfo;
			if (configurationInfo.IsUserProfileDefined)
			{
				((DropboxConfigurationInfo)dropboxConfiguration.ConfigurationInfo).SetUserProfile(configurationInfo.UserProfile);
			}
		}
	}
}
