namespace PBXCommunicator.Resources
{
    /// <summary>
    /// Strongly typed access to the strings of ResourceText.resx.
    /// </summary>
    internal class ResourceText
    {
        private static System.Resources.ResourceManager _ResourceManager;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (_ResourceManager == null)
                {
                    _ResourceManager = new System.Resources.ResourceManager("PBXCommunicator.Resources.ResourceText", typeof(ResourceText).Assembly);
                }
                return _ResourceManager;
            }
        }

        /// <summary>Error text for a reply whose status cannot be read.</summary>
        internal static string InvalidResponse
        {
            get { return ResourceManager.GetString("InvalidResponse"); }
        }
    }
}
