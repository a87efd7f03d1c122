/*
 * Counts equal character pairs between two strings, except that a character occurring more than
 * three times in the first string is counted only once.
 */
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
            List<char> frequent = new List<char>();

            // Every pair of strings is scored. A null stringtwo throws in the loop.
            {
                foreach (var character in stringone)
                {
                    foreach (var character2 in stringtwo)
                    {
                        if (character == character2 && !frequent.Contains(character))
                        {
                            // For example, "aaaa" against "aa" gives 1, while "aab" against "a"
                            // gives 2, since 'a' occurs only twice there.
                            if (stringone.ToList().FindAll(c => c == character2).Count > 3)
                            {
                                frequent.Add(character);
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
