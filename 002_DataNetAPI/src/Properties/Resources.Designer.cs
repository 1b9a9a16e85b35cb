namespace DataNetAPI.Properties
{
    /// <summary>
    /// Strongly typed access to the images of Resources.resx (placeholder images).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("DataNetAPI.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap AlarmStrip
        {
            get
            {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("AlarmStrip");
            }
        }

        internal static global::System.Drawing.Icon CoolTrakIcon16px
        {
            get
            {
                return (global::System.Drawing.Icon)ResourceManager.GetObject("CoolTrakIcon16px");
            }
        }
    }
}
