namespace Outlook2016AddIn.Properties
{
    /// <summary>
    /// Country flags (CountryFlags.resx), keyed by the FlagId of Resources/text/CountryPhoneCodes.xml.
    /// </summary>
    internal class CountryFlags
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("Outlook2016AddIn.Properties.CountryFlags", typeof(CountryFlags).Assembly));

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

    }
}
