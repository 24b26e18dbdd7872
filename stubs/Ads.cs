// Stand-in for the ads SDK: a rewarded ad is always ready and counts as watched at once, so its reward callback runs;
// banner show/hide and the consent given at start-up are recorded; the GDPR region comes from the machine's region; no purchases.
using System;
using System.Globalization;
using System.Linq;

namespace AdsSdk
{
	public static class Ads
	{
		static readonly string[] eea = { "AT", "BE", "BG", "HR", "CY", "CZ", "DK", "EE", "FI", "FR", "DE", "GR", "HU", "IE", "IT", "LV", "LT", "LU", "MT", "NL", "PL", "PT", "RO", "SK", "SI", "ES", "SE", "IS", "LI", "NO", "GB", "CH" };
		public static bool initialized, nonPersonalized, bannerShown;
		public static int rewardedShown;

		public static bool InGdprRegion()
		{
			string culture = CultureInfo.CurrentCulture.Name;
			return culture.Contains("-") && eea.Contains(culture.Substring(culture.LastIndexOf('-') + 1).ToUpperInvariant());
		}
		public static void Initialize(bool nonPersonalizedAds) { initialized = true; nonPersonalized = nonPersonalizedAds; }
		public static bool RewardedReady() => true;
		public static void ShowRewarded(Action onRewarded) { rewardedShown++; onRewarded(); }
		public static void ShowBanner() => bannerShown = true;
		public static void HideBanner() => bannerShown = false;
	}
}
