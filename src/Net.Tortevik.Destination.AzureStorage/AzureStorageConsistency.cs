/*
 * Validates an Azure Storage destination and keeps its list of consistency messages current. Each
 * check either adds or removes a fixed message, so a condition that gets fixed also clears its
 * message. The checks cover the license level outside job mode, non-empty credentials, and the
 * container name's presence, length, letter case and allowed characters. Each message is created
 * lazily once and cached in a static field, so every instance shares the same message objects.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Net.Tortevik.Destination.AzureStorage.Resources;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.License;

namespace Net.Tortevik.Destination.AzureStorage
{
	public class AzureStorageConsistency : DestinationConsistencyBase
	{
		public const string ConsistencyCodeLicenseKey = "license";
		/// <summary>
		/// Although the property is per instance, this field is static, so the formatted license
		/// text and upgrade URL come from whichever destination first reads the property.
		/// </summary>
		private static IConsistencyMessage _invalidLicenseLevelMessage;
		public IConsistencyMessage InvalidLicenseLevelMessage
		{
			get
			{
				// The number passed last differs for each message: 0 here, then 1 through 6 for
				// the others.
				return _invalidLicenseLevelMessage ?? (_invalidLicenseLevelMessage = new DefaultConsistencyMessage(
					ConsistencyCodeLicenseKey,
					ConsistencyType.Error,
					String.Format(LocalStrings.LicenseErrorMessage0Upgrade1,
						LicenseProvider.GetLicenseName(AzureStorageDestination.LicenseLevel),
						Destination.Configuration.JobDescription.UpgradeUrl),
					0));
			}
		}

		public const string ConsistencyCodeAccountName = "accountName";
		private static IConsistencyMessage _emptyAccountNameMessage;
		public static IConsistencyMessage EmptyAccountNameMessage
		{
			get
			{
				return _emptyAccountNameMessage ?? (_emptyAccountNameMessage = new DefaultConsistencyMessage(
					ConsistencyCodeAccountName,
					ConsistencyType.Error,
					LocalStrings.ConsistencyAccountNameIsEmpty,
					1));
			}
		}

		public const string ConsistencyCodeAccessKey = "accessKey";
		private static IConsistencyMessage _emptyAccessKeyMessage;
		public static IConsistencyMessage EmptyAccessKeyMessage
		{
			get
			{
				return _emptyAccessKeyMessage ?? (_emptyAccessKeyMessage = new DefaultConsistencyMessage(
					ConsistencyCodeAccessKey,
					ConsistencyType.Error,
					LocalStrings.ConsistencyAccessKeyIsEmpty,
					2));
			}
		}

		public const string ConsistencyCodeEmptyContainerName = "containerName-Empty";
		private static IConsistencyMessage _emptyContainerNameMessage;
		public static IConsistencyMessage EmptyContainerNameMessage
		{
			get
			{
				return _emptyContainerNameMessage ?? (_emptyContainerNameMessage = new DefaultConsistencyMessage(
					ConsistencyCodeEmptyContainerName,
					ConsistencyType.Error,
					LocalStrings.ConsistencyContainerNameIsEmpty,
					3));
			}
		}

		public const string ConsistencyCodeLengthContainerName = "containerName-Length";
		private static IConsistencyMessage _lentghContainerNameMessage;
		public static IConsistencyMessage LengthContainerNameMessage
		{
			get
			{
				return _lentghContainerNameMessage ?? (_lentghContainerNameMessage = new DefaultConsistencyMessage(
					ConsistencyCodeLengthContainerName,
					ConsistencyType.Error,
					LocalStrings.ConsistencyContainerNameLength,
					4));
			}
		}

		public const string ConsistencyCodeCaseContainerName = "containerName-Case";
		/// <summary>
		/// Declared beside the case code, but used by NameRuleContainerNameMessage below.
		/// </summary>
		public const string ConsistencyCodeRuleContainerName = "containerName-Rule";
		private static IConsistencyMessage _letterCaseContainerNameMessage;
		public static IConsistencyMessage LetterCaseContainerNameMessage
		{
			get
			{
				return _letterCaseContainerNameMessage ?? (_letterCaseContainerNameMessage = new DefaultConsistencyMessage(
					ConsistencyCodeCaseContainerName,
					ConsistencyType.Error,
					LocalStrings.ConsistencyContainerNameCase,
					5));
			}
		}

		private static IConsistencyMessage _nameRuleContainerNameMessage;
		public static IConsistencyMessage NameRuleContainerNameMessage
		{
			get
			{
				return _nameRuleContainerNameMessage ?? (_nameRuleContainerNameMessage = new DefaultConsistencyMessage(
					ConsistencyCodeRuleContainerName,
					ConsistencyType.Error,
					LocalStrings.ConsistencyContainerNameRule,
					6));
			}
		}

		public AzureStorageConsistency(IBackupDestination destination)
			: base(destination)
		{
		}

		protected override void DoCheckConsistency()
		{
			// In job mode the license message is always removed, so the license level is enforced
			// only in the other execution modes.
			if (Destination.Configuration.JobDescription.ExecutionMode == ApplicationExecutionMode.Job)
			{
				RemoveMessage(InvalidLicenseLevelMessage);
			}
			else
			{
				// The destination requires license level 3 (AzureStorageDestination.LicenseLevel);
				// for example, a job at level 2 gets the error message.
				AssertConsistency(
					(Destination.Configuration.JobDescription.LicenseLevel >= AzureStorageDestination.LicenseLevel), InvalidLicenseLevelMessage);
			}

			// For any other configuration type, none of the checks below run and their messages
			// stay as they were.
			var configuration = Destination.Configuration as AzureStorageConfiguration;
			if (configuration != null)
			{
				AssertConsistency(
					!String.IsNullOrEmpty(configuration.AccountName), EmptyAccountNameMessage);
				AssertConsistency(
					!String.IsNullOrEmpty(configuration.AccessKey), EmptyAccessKeyMessage);
				var containerName = configuration.ContainerName;
				AssertConsistency(
					!String.IsNullOrEmpty(containerName), EmptyContainerNameMessage);
				// The shape checks run only for a non-empty name, so an empty name reports only
				// the empty-name error.
				if (!String.IsNullOrEmpty(containerName))
				{
					// Length from 3 to 63 inclusive: "ab" fails and "abc" passes.
					AssertConsistency(
						(containerName.Length >= 3) && (containerName.Length <= 63), LengthContainerNameMessage);
					// This is separate from the pattern check, so an upper-case name such as
					// "Backups" gets both the case message and the rule message.
					AssertConsistency(
						containerName.All(x => !Char.IsUpper(x)), LetterCaseContainerNameMessage);
					// Lower-case letters and digits in groups joined by single hyphens: "my-box-1"
					// passes, while "my--box", "-box" and "box-" fail.
					AssertConsistency(
						Regex.IsMatch(containerName, "^[a-z0-9]+(-[a-z0-9]+)*$"), NameRuleContainerNameMessage);
				}
				else
				{
					// Messages of an earlier, non-empty name go.
					RemoveMessage(LengthContainerNameMessage);
					RemoveMessage(LetterCaseContainerNameMessage);
					RemoveMessage(NameRuleContainerNameMessage);
				}
			}
		}

		/// <summary>
		/// Adding on failure and removing on success makes every run replace the previous result of
		/// the same check.
		/// </summary>
		private void AssertConsistency(bool consistency, IConsistencyMessage message)
		{
			if (!consistency)
			{
				AddMessage(message);
			}
			else
			{
				RemoveMessage(message);
			}
		}
	}
}
