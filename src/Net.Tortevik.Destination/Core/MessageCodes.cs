/*
 * Numeric codes for destination consistency, verification and general errors, numbered upward from
 * 1000.
 */
namespace Net.Tortevik.Destination.Core
{
	class MessageCodes
	{
		internal const int GeneralConsistencyError = 1000;
		internal const int DestinationVerificationException = 1001;
		internal const int GeneralDestinationError = 1002;
		internal const int FileVerificationException = 1003;
		internal const int FilePartialsError = 1004;

	}
}
