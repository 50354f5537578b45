namespace LorneRel
{
    /// <summary>
    /// The native RECT, as WINDOWPLACEMENT embeds it.
    /// </summary>
    internal struct NativeRectangle
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
