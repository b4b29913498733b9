using System;

namespace DataLayer
{
    public static class Utils
    {
        /// <summary>
        /// An empty or null string is stored as NULL.
        /// </summary>
        public static object EmptyString2DBNull(string value)
        {
            return string.IsNullOrEmpty(value) ? (object)DBNull.Value : value;
        }

        /// <summary>
        /// Rounds an amount to whole cents, halves away from zero.
        /// </summary>
        public static decimal LinkRound(decimal value)
        {
            return Math.Round(value, 2, MidpointRounding.AwayFromZero);
        }
    }
}
