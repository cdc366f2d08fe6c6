namespace Common
{
    public static class Const
    {
        /// <summary>How many random action IDs are tried before a command is given up.</summary>
        public const int MaxTryRandomId = 100;
    }
}
