namespace Belvatix.Global
{
    static class SpObjectAux
    {
        /// <summary>The object as T, or null.</summary>
        public static T As<T>(this object obj) where T : class
        {
            return obj as T;
        }
    }
}
