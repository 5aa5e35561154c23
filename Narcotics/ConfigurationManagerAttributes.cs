namespace Narcotics
{
    // Configuration-Manager UI hints (display order, browsable/advanced) for a bound config
    // entry. The Bind call site passes an instance as the ConfigDescription tag.
    public sealed class ConfigurationManagerAttributes
    {
        /// <summary>
        /// Null fields are left unset, so the manager keeps its own default for that hint.
        /// </summary>
        public int? Order;
        public bool? Browsable;
        public bool? IsAdvanced;
    }
}
