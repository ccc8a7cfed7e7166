/*
 * Decides when to show interstitial, rewarded and banner ads through a single provider, and runs
 * the GDPR consent popup. Init creates the one shared instance. Its constructor restores a cached
 * count of games played since the last interstitial, starts the provider and asks for the consent
 * popup. Every display call first waits on WaitUntilIntialized, which polls the provider's SDK in
 * a coroutine until it reports ready. A shown interstitial or a granted reward resets both the
 * game counter and the time of the last interstitial through MarkInterstitialShown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.Security;
using AlreNor.Tools.Extensions;
using AlreNor.Tools.Unity;
using RSG;
using UnityEngine;

namespace AlreNor.Services.ExternalServices.Ads
{
	public class AdsCenter
	{
		public static AdsCenter Instance { get; private set; }
		public static bool IsInitialized => Instance != null;

		private float _minDelayBetweenInterstitial;
		private float _maxDelayBetweenInterstitial;
		private int _nbGamesBetweenInterstitial = 0;

		private const string NbGamesCountKey = "MJNbGamesSinceLastInterstitial";
		private int _nbGamesCount = 0;
		private float _lastTimeInterstitial = 0;

		private static GDPRPopup GDPRPopup;
		private static Transform GDPRCanvas;
		public static void Init(float minDelayBetweenInterstitial = 0f,
			float maxDelayBetweenInterstitial = 30f, int nbGamesBetweenInterstitial = 3,
			bool enableFirstAds = false, string appleId = null, string androidId = null)
		{
			// Only the first call has any effect, so the arguments of later calls are ignored; use
			// the setters to change the delays or the game count afterwards.
			if (Instance != null) return;
			Instance = new AdsCenter(minDelayBetweenInterstitial, maxDelayBetweenInterstitial, 
				nbGamesBetweenInterstitial, enableFirstAds, appleId, androidId);
		}

		private AdsCenter(float minDelayBetweenInterstitial, float maxDelayBetweenInterstitial, 
			int nbGamesBetweenInterstitial, bool enableFirstAds = false, string appleId = null, string androidId = null)
		{
			_minDelayBetweenInterstitial = minDelayBetweenInterstitial;
			_maxDelayBetweenInterstitial = maxDelayBetweenInterstitial;
			// With enableFirstAds and a max delay of 30, the last time is set to -30, so at
			// unscaledTime 0.5 the elapsed time is 30.5 and the max-delay rule already passes.
			// With 0, elapsed time is counted from startup.
			_lastTimeInterstitial = enableFirstAds ? -maxDelayBetweenInterstitial : 0;
			_nbGamesBetweenInterstitial = nbGamesBetweenInterstitial;
			// Reading the cache here keeps the game count across app restarts.
			_nbGamesCount = DataCache.GetValue(NbGamesCountKey, 0);

			_provider = MoPubProvider.Instance;
			if (_provider != null)
			{
				_provider.Init(appleId, androidId);
				// The popup is not shown straight away: ShowGDPRPopUp waits for the SDK to
				// initialize first.
				ShowGDPRPopUp();
			}
			else
			{
				Debug.LogError("DON'T FORGET TO DEFINE A GAME OBJECT WITH THE MoPubProvider COMPONENT");
			}
		}

		public static string Notif_Rewarded_Started = "Notif_Rewarded_Started"; 
		public static string Notif_Rewarded_Loaded = "Notif_Rewarded_Loaded"; 
		public static string Notif_Rewarded_LoadFailed = "Notif_Rewarded_LoadFailed"; 
		public static string Notif_Rewarded_Clicked = "Notif_Rewarded_Clicked"; 
		public static string Notif_Rewarded_Error = "Notif_Rewarded_Error"; 
		public static string Notif_Rewarded_Reward = "Notif_Rewarded_Reward"; 
		public static string Notif_Rewarded_Closed = "Notif_Rewarded_Closed"; 
		public static string Notif_Rewarded_LeavingApp = "Notif_Rewarded_LeavingApp";

		public static string Notif_Interstitial_Started = "Notif_Interstitial_Started"; 
		public static string Notif_Interstitial_LoadFailed = "Notif_Interstitial_LoadFailed"; 
		public static string Notif_Interstitial_Loaded = "Notif_Interstitial_Loaded";
		public static string Notif_Interstitial_Clicked = "Notif_Interstitial_Clicked";
		public static string Notif_Interstitial_Closed = "Notif_Interstitial_Closed";

		#region AdsControl
		private IAdsProvider _provider; 
		private bool _isProviderInitialized = false;

		public void MarkInterstitialShown()
		{
			SetNbGamesCount(0);
			_lastTimeInterstitial = Time.unscaledTime;
		}

		/// <summary>
		/// Rules are checked in order: the interstitial must be ready, the min delay must have
		/// passed, then either the max delay is exceeded or the next game reaches the threshold.
		/// Example with min 0, max 30, three games and 10 s elapsed: a count of 2 gives 2+1&gt;=3,
		/// so true; a count of 1 gives false.
		/// </summary>
		public bool ShouldPlayInterstitial()
		{
			// Look If the Interstitial is Ready
			if (_provider == null || !_provider.IsInterstitialReady) return false;

			// Look If The Interstitial is already called 
			if (Time.unscaledTime - _lastTimeInterstitial < _minDelayBetweenInterstitial) return false;

			// Look if it is time to call the interstitial
			if (Time.unscaledTime - _lastTimeInterstitial > _maxDelayBetweenInterstitial || 
				_nbGamesCount + 1 >= _nbGamesBetweenInterstitial)
				return true;

			// Look if we are not supposed to do an interstitial
			if (_provider == null || !_provider.IsInterstitialReady)
				AnalyticsCenter.SendEvent("skipped interstitial", providers:new[] { AnalyticsCenter.PROVIDERS.GAME_ANALYTICS });
			return false;
		}

		/// <summary>
		/// Once the flag is set this resolves at once; before that, each call starts its own
		/// polling coroutine.
		/// </summary>
		private IPromise WaitUntilIntialized()
		{
			if (_isProviderInitialized)
				return Promise.Resolved();
			var prm = new Promise();
			MainThreadExecutor.ExecuteCoroutine(WaitUntilInitializedCoroutine(prm));
			return prm;
		}

		public IPromise DisplayBanner()
		{
			return WaitUntilIntialized().Then(() => { _provider.DisplayBanner(); });
		}

		public IPromise<bool> DisplayEndGameInterstitial()
		{
			// The check runs before the increment, which is why ShouldPlayInterstitial adds 1. The
			// counter is increased and saved whether or not the ad is shown.
			bool canDisplay = ShouldPlayInterstitial();
			SetNbGamesCount(_nbGamesCount + 1);
			if (!canDisplay) return Promise<bool>.Resolved(false);

			// This does not wait for initialization; it relies on ShouldPlayInterstitial having
			// already returned false when the provider is missing or not ready.
			return _provider.DisplayInterstitial().Then(shown =>
			{
				if (shown) MarkInterstitialShown();
				return shown;
			});
		}

		public IPromise<bool> DisplayInterstitial()
		{
			return WaitUntilIntialized().Then(() =>
			{
				// Only the min delay and readiness apply here, not the max delay or the game
				// count. The comparison is <=, so an elapsed time equal to the min delay blocks
				// the ad, unlike the strict < in ShouldPlayInterstitial.
				if (Time.unscaledTime - _lastTimeInterstitial <= _minDelayBetweenInterstitial ||
					!_provider.IsInterstitialReady)
					return Promise<bool>.Resolved(false);
				return _provider.DisplayInterstitial();
			}).Then(shown =>
			{
				if (shown) MarkInterstitialShown();
				return shown;
			});
		}

		public bool IsRewardedReady => _provider != null && _provider.IsRewardedReady;
		public bool IsInterstitialReady => _provider != null && _provider.IsInterstitialReady;

		/// <summary>
		/// Send the video AD to the user to watch and wait until he completes watching it to give him the reward
		/// </summary>
		/// <returns>
		/// A promise resolved with null when no reward was granted,
		/// otherwise with the ActionToken sent to the server.
		/// </returns>
		public IPromise<ActionToken> DisplayRewarded()
		{
			return WaitUntilIntialized().Then(() =>
			{
				if (!_provider.IsRewardedReady)
					return Promise<ActionToken>.Resolved(null);
				return _provider.DisplayRewarded().Then(token =>
				{
					// A null or empty token means no reward was earned, so the promise resolves
					// with null.
					if (string.IsNullOrEmpty(token))
						return null;

					// A rewarded view also restarts the interstitial timer and game counter.
					MarkInterstitialShown();
					ActionToken actionToken = new ActionToken(ACTION_ID.DISPLAY_REWARDED.ToString(), null);
					// The server request is not awaited; the caller gets the locally built token.
					DataLoader.GetOne<ActionToken>("/signed/ads/reward/video/create", "action_token",
						actionToken.ToJSON());
					return actionToken;
				});
			});
		}

		public void HideBanner()
		{
			if (_provider == null) return;
			_provider.HideBanner();
		}
		#endregion

		#region Setters
		public void SetMinDelayBetweenInterstitial(float newDelay)
		{
			_minDelayBetweenInterstitial = newDelay;
		}

		public void SetMaxDelayBetweenInterstitial( float newDelay)
		{
			_maxDelayBetweenInterstitial = newDelay;
		}

		public void SetNbOfGamesBetweenInterstitial(int count)
		{
			_nbGamesBetweenInterstitial = count;
		}

		#endregion

		#region GDPRManagement
		private void SetNbGamesCount(int nb)
		{
			_nbGamesCount = nb;
			// Saved on every change so the constructor can restore the latest value.
			DataCache.CacheValue(NbGamesCountKey, _nbGamesCount, -1);
		}
		
		private Promise<bool> _gdprPromise;
		public IPromise<bool> ShowGDPRPopUp(bool force = false)
		{
			// While a popup flow is pending, repeated calls share one promise, so force is ignored
			// until it settles.
			if (_gdprPromise != null && _gdprPromise.CurState == PromiseState.Pending)
				return _gdprPromise;

			_gdprPromise = WaitUntilIntialized().ThenInMainThread(() =>
			{
				// When no popup is needed, rewarded and interstitial ads are preloaded and the
				// promise is rejected; callers should treat that rejection as "no popup".
				if (_provider.CanShowPopUp() || force)
				{
					// Without a custom popup registered through SetCustomGDPR, the provider's own
					// popup is used; the event flag records which kind was shown.
					if (GDPRPopup == null || GDPRCanvas == null)
					{
						GDPREvents.SendGDPRPopupShowEvent(false);
						return _provider.ShowGDPRPopUp(force);
					}
					
					GDPREvents.SendGDPRPopupShowEvent(true);
					GDPRPopup gdprPopUp = UnityEngine.Object.Instantiate(GDPRPopup, GDPRCanvas);
					return gdprPopUp.GetCallBack();
				}
				_provider.LoadRewarded();
				_provider.LoadInterstitial();
				return Promise<bool>.Rejected(new Exception("No PopUp needed."));
			});
			
			return _gdprPromise;
		}

		internal void SetGDPRConsent(GDPREvents.CONSENT_TYPE type) => 
			WaitUntilIntialized().Then(() =>
			{
				// If the consent has not changed, neither the provider nor the analytics event is
				// updated.
				if (GetGDPRConsent() == type) return;
				_provider.SetGDPRConsent(type);
				GDPREvents.SendGDPRStatusChangedEvent(type);
			});
		public GDPREvents.CONSENT_TYPE GetGDPRConsent() =>_provider.GetGDPRConsent();

		public static void SetCustomGDPR(GDPRPopup popUp, Transform canvasPopUp)
		{
			GDPRPopup = popUp;
			GDPRCanvas = canvasPopUp;
		}
		#endregion
		
		#region Enumerator
		private IEnumerator WaitUntilInitializedCoroutine(Promise prm)
		{
			WaitForSeconds waiting = new WaitForSeconds(.1f);
			// Polls every 0.1 s, then waits one more interval after the SDK reports ready. With no
			// provider the loop ends at once and the promise is rejected.
			while (_provider != null && !_provider.IsSDKInitialized())
				yield return waiting;
			yield return waiting;
			_isProviderInitialized = _provider != null;
			if (_isProviderInitialized)
				prm.Resolve();
			else
				prm.Reject(new Exception("No Provider Defined."));
		}
	
		#endregion
    }
}
