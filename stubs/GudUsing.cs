// Stand-in for the outside library GudUsing.
using System.Collections.Generic;

namespace GudUsing
{
    public static class EnumHelper
    {
        public static void AddSkipSame<T>(List<T> lsTarget, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                if (!lsTarget.Contains(item)) lsTarget.Add(item);
            }
        }
    }
}
