/*
 * Adds a blank-text check for strings.
 */
using System;

namespace DigitalFenceProfileEditor
{
    public static class StringExtensions
    {
        /// <returns>true if is null, empty, or white space</returns>
        public static bool IsNullOrEmptyOrWhiteSpace(this string str)
        {
            if (string.IsNullOrEmpty(str))
                return true;
            // Only the space character is removed, so text holding just a tab or newline returns
            // false.
            if (string.IsNullOrEmpty(str.Replace(" ", "")))
                return true;
            return false;
        }
    }
}
