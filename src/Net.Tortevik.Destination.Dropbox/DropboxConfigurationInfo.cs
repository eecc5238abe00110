using System;
using Net.Tortevik.Destination.Core;
using Spring.Social.Dropbox.Api;
using Spring.Social.Dropbox.Api.Impl;

namespace Net.Tortevik.Destination.Dropbox
{
	public class DropboxConfigurationInfo : ConfigurationInfoBase<DropboxDestinationConfiguration>
	{
		/// <summary>
		/// Volatile so the unlocked null check in UserProfile sees a value written under the lock
		/// by another thread.
		/// </summary>
		private volatile DropboxProfile _userProfile;

		private readonly object _syncRoot = new object();

		public DropboxConfigurationInfo(DropboxDestinationConfiguration configuration)
			: base(configuration)
		{
		}

		protected override void SetConfiguration(IDestinationConfiguration configuration)
		{
			configuration.PropertyChanged += ConfigurationPropertyChanged;

			var dropboxConfiguration = configuration as DropboxDestinationConfiguration;
			IsSet = EvaluateIsSet(dropboxConfiguration);
			dropboxConfiguration.InitializeAuthorization += OnInitializeAuthorization;
		}

		protected override void DropConfiguration(IDestinationConfiguration configuration)
		{
			configuration.PropertyChanged -= ConfigurationPropertyChanged;

			var dropboxConfiguration = configuration as DropboxDestinationConfiguration;
			dropboxConfiguration.InitializeAuthorization -= OnInitializeAuthorization;
		}

		/// <summary>
		/// The path and the tokens all decide IsSet, so any change evaluates it again.
		/// </summary>
		private void ConfigurationPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			IsSet = EvaluateIsSet(sender as DropboxDestinationConfiguration);
		}

		private void OnInitializeAuthorization(object sender, EventArgs e)
		{
			IsSet = true;
		}

		/// <summary>
		/// Set when the account is signed in or a path is chosen.
		/// </summary>
		private bool EvaluateIsSet(DropboxDestinationConfiguration configuration)
		{
			return IsAuthorized() || !string.IsNullOrEmpty(configuration.Path);
		}

		/// <summary>
		/// Signed in with an OAuth2 token, or with the older OAuth1 token and secret that the
		/// profile page and the connection exchange for one.
		/// </summary>
		internal bool IsAuthorized()
		{
			var configuration = Configuration;
			return (configuration.Auth2Token != null && !string.IsNullOrEmpty(configuration.Auth2Token.AccessToken))
				|| (!string.IsNullOrEmpty(configuration.AccessToken) && !string.IsNullOrEmpty(configuration.AccessSecret));
		}

		/// <summary>
		/// The signed-in account's profile, fetched once with the OAuth2 token; null while there is
		/// no OAuth2 token.
		/// </summary>
		public DropboxProfile UserProfile
		{
			get
			{
				if (_userProfile == null)
				{
					var token = Configuration.Auth2Token;
					if (token == null || string.IsNullOrEmpty(token.AccessToken))
					{
						return null;
					}

					lock (_syncRoot)
					{
						// Checked again because another thread may have filled it while this one
						// waited for the lock.
						if (_userProfile == null)
						{
							_userProfile = new DropboxTemplate(token.AccessToken).GetUserProfile();
						}
					}
				}

				return _userProfile;
			}
		}

		internal void SetUserProfile(DropboxProfile userProfile)
		{
			lock (_syncRoot)
			{
				_userProfile = userProfile;
			}
		}

		internal bool IsUserProfileDefined
		{
			get { return _userProfile != null; }
		}
	}
}
