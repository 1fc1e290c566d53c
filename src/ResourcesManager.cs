using System;

namespace Rain.Model
{
    /// <summary>
    /// Tells the controls that show localised resources when the program's language changes.
    /// </summary>
    public static class ResourcesManager
    {
        private static string cultureName = string.Empty;

        public static event EventHandler CultureChanged;

        /// <summary>
        /// Raises CultureChanged when cultureName differs from the language set before.
        /// </summary>
        public static void ChangeCulture(string cultureName)
        {
            if (cultureName == ResourcesManager.cultureName) { return; }
            ResourcesManager.cultureName = cultureName;
            CultureChanged?.Invoke(null, EventArgs.Empty);
        }
    }
}
