/*
 * Collects per-destination results from worker runs, merges results from other instances, and
 * summarises them either as a text report grouped by data text or as the distinct destinations
 * that succeeded. The backing list is created lazily on first use of ItemsList, and Items hands
 * out a copy, so callers can't change the stored results through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Net.Tortevik.Destination.Core
{
    public class DestinationsWorkerResult
    {
        private List<DestinationResult> _items;

        /// <summary>
        /// ToList returns a snapshot, so later Add or JoinResult calls don't change a sequence
        /// already handed out.
        /// </summary>
        public IEnumerable<DestinationResult> Items => ItemsList.ToList();

        internal List<DestinationResult> ItemsList => _items ?? (_items = new List<DestinationResult>());

        public void JoinResult(DestinationsWorkerResult result)
        {
            if(result == null) throw new ArgumentNullException(nameof(result));
            ItemsList.AddRange(result.ItemsList);
        }

        public void Add(DestinationResult result)
        {
            ItemsList.Add(result);
        }

        public string GetReport()
        {
            var items = ItemsList;

            List<string> messages = new List<string>();
            foreach (var item in items)
            {
                // Builds the distinct data texts in first-seen order; each becomes one report
                // line.
                if (!messages.Contains(item.DataText)) messages.Add(item.DataText);
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (string message in messages)
            {
                sb.AppendFormat("{0}: ", message);
                foreach (var item in items)
                {
                    if (item.DataText == message)
                    {
                        var destination = item.Destination;
                        // Example: two "Copy" items for A (Success) and B (Failed) give "Copy: A -
                        // Success, B - Failed, " before trimming; a null destination prints an
                        // empty name.
                        sb.AppendFormat("{0} - {1}, ", destination == null ? string.Empty : destination.Name, item.Result);
                    }
                }
                // Every message came from at least one item, so each line ends with a ", " that is
                // removed here.
                sb.Remove(sb.Length - 2, 2);
                sb.AppendLine();
            }
            return sb.ToString();
        }

        public IEnumerable<IBackupDestination> GetDestinationsWithSuccess()
        {
            List<IBackupDestination> items = new List<IBackupDestination>();
            var results = Items;
            foreach (var result in results)
            {
                var destination = result.Destination;
                if (destination == null) continue;
                if (result.Result != DestinationResult.State.Success) continue;
                // Contains keeps one entry per destination, in the order of its first successful
                // result.
                if (!items.Contains(destination)) items.Add(destination);
            }
            return items;
        }

    }
}
