namespace TlxEdit.Properties
{
    using System;

    /// <summary>
    /// Strongly typed access to the resources of Resources.resx (embedded as
    /// TlxEdit.Properties.Resources.resources).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        // Null: look-ups use the current UI culture.
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        /// The ResourceManager of this class, created on first use.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TlxEdit.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// The image of the search button (binoculars).
        /// </summary>
        internal static System.Drawing.Bitmap BINOCULR
        {
            get
            {
                object obj = ResourceManager.GetObject("BINOCULR", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
