namespace Agent.UI.Properties
{
    /// <summary>
    /// The typed access to Properties/Resources.resx (embedded as Agent.UI.Properties.Resources).
    /// </summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new System.Resources.ResourceManager("Agent.UI.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap LargeLogo
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("LargeLogo"); }
        }
    }
}
