namespace Quanonor.PocketPC.Wireless.Ndis80211 {
    public enum PrivacyFilter {
        /// <summary>
        /// Zero is the default value, so an unset filter accepts all.
        /// </summary>
        AcceptAll = 0,       // WEP is not needed
        Filter8021xWep = 1   // WEP is needed
    }
}
