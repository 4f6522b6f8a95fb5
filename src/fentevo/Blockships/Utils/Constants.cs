namespace fentevo.Blockships.Utils
{
    /// <summary>
    /// Animator parameter and state names, and the message that sets a block's trail time.
    /// </summary>
    public static class Constants
    {
        public const string Player = "Player";
        public const string Active = "Active";
        public const string GunIdle = "Idle";
        public const string GunFiring = "Firing";
        public const string UpdateTrail = "UpdateTrail";
    }
}
