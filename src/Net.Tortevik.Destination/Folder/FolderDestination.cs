/*
 * Folder destination that shows its configured path as Text, or a not-set text, and recomputes it
 * when a configuration is assigned or its Path property changes. Connection, consistency, files
 * and test helpers come from the factory overrides, each bound to this destination.
 */
using System.ComponentModel;
using System.IO;

using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.Folder
{
	public class FolderDestination: BackupDestinationBase
	{
		public FolderDestination()
		{
			InitializeInstance(this);
		}
		
		private static void InitializeInstance(FolderDestination destination)
		{
			destination.Name = "Folder";
		}
		
		#region Implementation of IDestinationDescription

		private string _text;
		
		public override string Text
		{
			get { return _text; }
			protected set
			{
				if (_text != value)
				{
					_text = value;
					RaisePropertyChanged("Text");
				}
			}
		}

		private string EvaluateText()
		{
			FolderDestinationConfiguration config = Configuration as FolderDestinationConfiguration;
			// Null or non-folder configuration gives an empty string; a folder configuration gives
			// Path when set, otherwise the not-set text.
			return config != null ? config.ConfigurationInfo.IsSet ? config.Path : LocalStrings.PathNotSetText : string.Empty;
		}
		
		public override string Name { get; protected set; }

		#endregion

		#region Internal overrides

		protected override IDestinationConnection CreateConnection()
		{
			return new FolderDestinationConnection(this);
		}

		protected override IDestinationConsistency CreateConsistency()
		{
			return new FolderDestinationConsistency(this);
		}

		protected override IDestinationFiles CreateDestinationFiles()
		{
			return new FolderDestinationFiles(this);
		}

		protected override IDestinationTest CreateTest()
		{
			return new FolderDestinationTest(this);
		}
		
		protected override void OnConfigurationChanging(IDestinationConfiguration configuration)
		{
			base.OnConfigurationChanging(configuration);
			// Only configurations deriving from DestinationConfigurationBase get the Path handler;
			// others still get the base class's connection handling.
			DestinationConfigurationBase internalConfiguration = configuration as DestinationConfigurationBase;
			if (internalConfiguration != null)
			{
				internalConfiguration.PropertyChanged -= OnConfigurationPropertyChanged;
			}
		}
		
		protected override void OnConfigurationChanged(IDestinationConfiguration configuration)
		{
			base.OnConfigurationChanged(configuration);
			DestinationConfigurationBase internalConfiguration = configuration as DestinationConfigurationBase;
			if (internalConfiguration != null)
			{
				internalConfiguration.PropertyChanged += OnConfigurationPropertyChanged;
			}
			// Unlike the FTP destination, Text is recomputed even when the configuration is null,
			// which sets it to an empty string.
			Text = EvaluateText();
		}
		
		private void OnConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// Only Path changes refresh Text; other property changes are ignored here.
				case "Path":
					Text = EvaluateText();
					break;
			}
		}
		
		#endregion
	}
}
