namespace fentevo.Blockships.Behaviors
{
    /// <summary>
    /// The signal that turns a ship's attractors on or off.
    /// </summary>
    public class ToggleAttractors
    {
        public readonly bool On;

        public ToggleAttractors(bool on)
        {
            On = on;
        }
    }
}
