namespace Narcotics
{
    // Street names for each operation's new drug, and the case title built from one.
    internal static class NarcNames
    {
        static readonly string[] Drugs =
        {
            "Glass", "Blue Sky", "Crank", "Velvet", "Rattle", "Halo", "Static", "Nightshade",
            "Ember", "Quartz", "Drift", "Sugar Ghost", "Redline", "Whisper", "Moth", "Tin Crown",
        };
        static readonly System.Random _rng = new System.Random();
        static string _last;

        /// A street name, never the same as the previous operation's.
        internal static string PickDrug()
        {
            string n;
            do n = Drugs[_rng.Next(Drugs.Length)]; while (n == _last);
            _last = n;
            return n;
        }

        /// The plain title without a drug name, else the title naming it.
        internal static string CaseTitle(string drug)
        {
            return string.IsNullOrEmpty(drug) ? "New Drug on the Street" : "New Drug on the Street: " + drug;
        }
    }
}
