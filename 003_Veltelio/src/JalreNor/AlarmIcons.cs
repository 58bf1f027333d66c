namespace JalreNor
{
    /// <summary>
    /// The glyphs shown for an alarm: its type and its handling state.
    /// </summary>
    public class AlarmIcons
    {
        public char Icon { get; set; }

        public char StateIcon { get; set; }
    }
}
