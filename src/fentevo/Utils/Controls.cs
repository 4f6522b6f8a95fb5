namespace fentevo.Utils
{
    /// <summary>
    /// Rewired action ids.
    /// </summary>
    public static class Controls
    {
        public const int Horizontal = 1;
        public const int Vertical = 2;
        public const int Start = 5;
    }
}
