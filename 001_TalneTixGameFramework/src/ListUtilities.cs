using System;
using System.Collections.Generic;
using System.Linq;

namespace TalneTix.GameFramework
{
    public class ListUtilities
    {
        /// <summary>
        /// This function moves all the values of a list one step to the left, wrapping the value that would be deleted around to the end of the list. E.g: [1][4][5] --> [4][5][1]
        /// </summary>
        public static void ShiftLeft<T>(IList<T> list)
        {
            // Lists with zero or one element are already their own rotation, and returning early
            // avoids indexing an empty list.
            if (list.Count < 2)
            {
                return;
            }

            // The first element is saved before the loop overwrites slot 0, so it can be wrapped
            // to the end.
            var temp = list[0];
            for (var i = 1; i < list.Count; ++i)
            {
                list[i - 1] = list[i];
            }

            list[list.Count - 1] = temp;
        }

        /// <summary>
        /// This function moves all the values of a list one step right, wrapping the value that would be deleted around to the front of the list. E.g: [1][4][5] --> [5][1][4]
        /// </summary>
        public static void ShiftRight<T>(IList<T> list)
        {
            if (list.Count < 2)
            {
                return;
            }

            // The last element is saved first. The loop runs from the back so that each value is
            // read before it is overwritten.
            var temp = list[list.Count - 1];
            for (var i = list.Count - 1; i > 0; --i)
            {
                list[i] = list[i - 1];
            }

            list[0] = temp;
        }
    }
}
