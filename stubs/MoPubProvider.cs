// Stand-in for the MoPub ad SDK's provider (not rebuilt): loaded ads play to the end; its popup can't show.
using System;
using static AlreNor.Services.ExternalServices.Analytics.GDPREvents;
using RSG;
using UnityEngine;

namespace AlreNor.Services.ExternalServices.Ads
{
	public class MoPubProvider : MonoBehaviour, IAdsProvider
	{
		public static MoPubProvider Instance { get; private set; }

		private bool _isInitialized;
		private CONSENT_TYPE _consent = CONSENT_TYPE.UNKNOWN;

		public bool IsInterstitialReady { get; private set; }
		public bool IsRewardedReady { get; private set; }

		private void Awake() => Instance = this;

		public void Init(string appleId, string androidId) => _isInitialized = true;
		public bool IsSDKInitialized() => _isInitialized;

		public bool CanShowPopUp() => _consent == CONSENT_TYPE.UNKNOWN;
		public IPromise<bool> ShowGDPRPopUp(bool force) => Promise<bool>.Resolved(_consent == CONSENT_TYPE.ACCEPTED);
		public CONSENT_TYPE GetGDPRConsent() => _consent;

		public void SetGDPRConsent(CONSENT_TYPE type)
		{
			_consent = type;
			LoadInterstitial();
			LoadRewarded();
		}

		public void LoadInterstitial() => IsInterstitialReady = true;
		public void LoadRewarded() => IsRewardedReady = true;

		public IPromise<bool> DisplayInterstitial() => Promise<bool>.Resolved(IsInterstitialReady);

		public IPromise<string> DisplayRewarded() => Promise<string>.Resolved(IsRewardedReady ? Guid.NewGuid().ToString() : null);

		public void DisplayBanner() => Debug.Log("MoPub: banner shown");
		public void HideBanner() => Debug.Log("MoPub: banner hidden");
	}
}
