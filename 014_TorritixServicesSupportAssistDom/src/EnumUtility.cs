namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;

    /// <summary>
    /// Turns the enum names stored as text (database, settings, server replies) back into values.
    /// </summary>
    public static class EnumUtility<T> where T : struct
    {
        /// <summary>
        /// The exact name first, then the name in any letter case; text that names no member
        /// (null, empty, unknown) gives default(T).
        /// </summary>
        public static T Parse(string value)
        {
            T result;
            if (Enum.TryParse(value, false, out result) || Enum.TryParse(value, true, out result))
            {
                return result;
            }

            return default(T);
        }
    }
}
