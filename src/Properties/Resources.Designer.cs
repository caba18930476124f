namespace MyEMRRDP.Properties
{
    /// <summary>
    /// Reads the images in Properties/Resources.resx.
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
                    resourceMan = new System.Resources.ResourceManager("MyEMRRDP.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap Download
        {
            get
            {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Download")));
            }
        }
    }
}
