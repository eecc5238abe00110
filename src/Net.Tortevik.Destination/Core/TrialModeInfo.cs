using System;

namespace Net.Tortevik.Destination.Core
{
    /// <summary>
    /// Represents information about trail mode.
    /// </summary>
    public class TrialModeInfo : ITrialModeInfo
    {
        /// <summary>
        /// Gets or sets value wheatear application runs in the trial mode.
        /// </summary>
        public bool IsTrial { get; set; }

        /// <summary>
        /// Gets or sets start date.
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Gets or sets end date.
        /// </summary>
        public DateTime EndDate { get; set; }
    }
}
