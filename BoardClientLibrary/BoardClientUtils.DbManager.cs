namespace BoardClientLibrary
{
    public static partial class BoardClientUtils
    {
        /// <summary>The built-in periods take entity indexes 1 to 7; 8 to 10 are the time entities a database defines itself.</summary>
        public static bool IsCustomTimeEntity(int entityIdx)
        {
            return entityIdx >= 8 && entityIdx <= 10;
        }
    }
}
