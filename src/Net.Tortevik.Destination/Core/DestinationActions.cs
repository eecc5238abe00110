using System;
using System.Threading;

namespace Net.Tortevik.Destination.Core
{
    /// <summary>
    /// Runs an action of a destination with the same retry rule as DestinationFilesBase.AttemptAction.
    /// </summary>
    internal static class DestinationActions
    {
        /// <summary>
        /// Runs the action until it succeeds. After failed try i it pauses attempts[i]
        /// milliseconds. The array length is the number of tries, so an empty array never runs the
        /// action.
        /// </summary>
        internal static void AttemptAction(Action action, int[] attempts, IBackupDestination destination)
        {
            for (int attemptCounter = 0; attemptCounter < attempts.Length; attemptCounter++)
            {
                try
                {
                    action();
                }
                catch (DestinationException e)
                {
                    if ((attemptCounter >= attempts.Length - 1) || !e.CanAttempt) throw;

                    destination.Logger.LogWarning(e);
                    Thread.Sleep(attempts[attemptCounter]);
                    destination.Logger.LogInfo(Resources.Strings.TryingActionAgain);
                    continue;
                }
                catch (Exception e)
                {
                    // Only a DestinationException with CanAttempt is retried. Any other exception
                    // is wrapped and thrown at once.
                    throw new DestinationException(DestinationErrors.GeneralDestination,
                                                   Resources.Strings.GeneralDestinationError, e);
                }

                break;
            }
        }
    }
}
