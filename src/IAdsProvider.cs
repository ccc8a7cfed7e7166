/*
 * Contract an ad network wrapper meets: SDK start-up, the GDPR popup and consent state, loading
 * and showing interstitial and rewarded ads, and a banner, with ad and popup outcomes returned as
 * promises.
 */
using AlreNor.Services.ExternalServices.Analytics;
using RSG;

namespace AlreNor.Services.ExternalServices.Ads
{
	public interface IAdsProvider
	{
		bool IsInterstitialReady { get; }
		bool IsRewardedReady { get; }

		void Init(string appleId, string androidId);
		bool IsSDKInitialized();

		bool CanShowPopUp();
		IPromise<bool> ShowGDPRPopUp(bool force);
		void SetGDPRConsent(GDPREvents.CONSENT_TYPE type);
		GDPREvents.CONSENT_TYPE GetGDPRConsent();

		void LoadInterstitial();
		void LoadRewarded();
		IPromise<bool> DisplayInterstitial();
		IPromise<string> DisplayRewarded();
		void DisplayBanner();
		void HideBanner();
	}
}
