using System;
using System.Collections.Generic;
using System.Linq;

namespace act2arena
{
    public static class StringExtensions
    {
        public static int CompareTalmerel(this string stringone, string stringtwo)
        {
            int same = 0;
            List<char> mutli = new List<char>();

            // CompareTo is culture-sensitive; when stringone does not sort after stringtwo, the
            // result is 0. A null stringtwo passes this check, then throws in the loop.
            if (stringone.CompareTo(stringtwo) > 0)
            {
                foreach (var character in stringone)
                {
                    // Each matching pair counts, so "bb" against "b" gives 2.
                    foreach (var character2 in stringtwo)
                    {
                        if (character == character2 && !mutli.Contains(character))
                        {
                            // A character occurring more than three times in stringone is counted
                            // once, then skipped.
                            if (stringone.ToList().FindAll(c => c == character2).Count > 3)
                            {
                                mutli.Add(character);
                            }
                            same++;
                        }
                    }
                }
            }

            return same;
        }
    }
}
