/*
 * Treats two items as equal when their names match exactly, with an ordinal, case-sensitive
 * comparison that ignores id and type. SearchItems uses it to merge pages without repeating names.
 */
using System.Collections.Generic;

namespace Net.Tortevik.Destination.Boxcom.Business
{
    internal class BoxItemMiniInfoComparer : IEqualityComparer<BoxItemMiniInfo>
    {
        public bool Equals(BoxItemMiniInfo x, BoxItemMiniInfo y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }

            return x.Name == y.Name;
        }

        public int GetHashCode(BoxItemMiniInfo obj)
        {
            // Null and empty names share hash 0, which agrees with Equals.
            if (string.IsNullOrEmpty(obj.Name))
            {
                return 0;
            }

            return obj.Name.GetHashCode();
        }
    }
}
