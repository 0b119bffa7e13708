namespace App.Data
{
    /// <summary>
    /// The table of the program's hidden strings. This source carries none of its data: every
    /// accessor gives a placeholder that names the id asked for, never the hidden text.
    /// </summary>
    internal static class StringTable
    {
        public static string Get(int id)
        {
            return "{StringTable:" + id + "}";
        }

        public static string GetString(int id)
        {
            return Get(id);
        }
    }
}
