/*
 * Decides whether an Azure Storage configuration is complete enough to use, and reports the
 * largest file size this destination accepts. The base class hands configurations in and out
 * through SetConfiguration and DropConfiguration, which attach and detach a property listener so
 * that IsSet is recomputed when the account name or access key changes.
 */
using System;
using Net.Tortevik.Destination.Core;
using XDSerialization;

namespace Net.Tortevik.Destination.AzureStorage
{
	public class AzureStorageConfigurationInfo : ConfigurationInfoBase<AzureStorageConfiguration>
	{
		public AzureStorageConfigurationInfo([XDReferenceObject] AzureStorageConfiguration configuration)
			: base(configuration)
		{
		}

		/// <summary>
		/// Computes IsSet once at attach time, because the listener only reacts to later changes.
		/// </summary>
		protected override void SetConfiguration(IDestinationConfiguration configuration)
		{
			configuration.PropertyChanged += OnConfigurationPropertyChanged;
			IsSet = EvaluateIsSet(configuration as AzureStorageConfiguration);
		}

		protected override void DropConfiguration(IDestinationConfiguration configuration)
		{
			configuration.PropertyChanged -= OnConfigurationPropertyChanged;
		}

		private void OnConfigurationPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			var configuration = sender as AzureStorageConfiguration;
			if (configuration != null)
			{
				// Only the two credential properties affect IsSet, so other property names are
				// ignored.
				switch (e.PropertyName)
				{
					case "AccountName":
					case "AccessKey":
						IsSet = EvaluateIsSet(configuration);
						break;
				}
			}
		}

		/// <summary>
		/// True only for a non-null configuration whose account name and access key are both
		/// non-empty; a missing container name does not clear it.
		/// </summary>
		private static bool EvaluateIsSet(AzureStorageConfiguration configuration)
		{
			return
				(configuration != null)
				&& !String.IsNullOrEmpty(configuration.AccountName)
				&& !String.IsNullOrEmpty(configuration.AccessKey);
		}

		protected override long? DoGetMaxFileSize()
		{
			// 150 × 1024 × 1024 × 1024 = 161,061,273,600 bytes, that is 150 GiB.
			return 150L * 1024 * 1024 * 1024;
		}
	}
}
