/*
 * Adds an extension that replaces a word in each element of a string array.
 */
using System;
using System.Linq;

namespace WelvaZa.EnviroCom.Reports
{
    internal static class ReportExt
    {
        public static string[] ReplaceWord(this string[] source, string word, string newWord)
        {
            for(int i = 0; i < source.Length; i++)
            {
                if(source[i].Contains(word))
                {
                    source[i] = source[i].Replace(word, newWord);
                }
            }

            // The input array itself is changed and returned, so callers share one instance.
            return source;
        }
    }
}
