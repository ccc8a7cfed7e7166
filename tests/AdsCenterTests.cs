/*
 * Exercises the ads center against the stub provider, a local reward server and a fresh temporary
 * cache folder. The static constructor does the shared setup once, in order: cache folder first,
 * then provider, custom popup, Init, and the answer to the first unforced popup. Answer shows the
 * popup, lets five frames (0.5 s) pass, clicks the given buttons, waits fifteen more frames and
 * reports the promise result with the stored consent. Shown sets the interstitial limits and reads
 * the result right away, so it sees only promises that have already settled.
 */
using System;
using System.IO;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.ExternalServices.Ads;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AdsCenterTests
{
	private static readonly GDPRPopup Prefab = new GDPRPopup
		{ AcceptButton = new Button(), RejectButton = new Button(), CloseButton = new Button(), PrivacyButton = new Button(), PrivacyURL = "studio.example" };
	/// <summary>
	/// Assigning the address here also points DataLoader at this server before any reward request
	/// is sent.
	/// </summary>
	private static readonly RewardServer Server = new RewardServer(DataLoader.ServerUrl = "http://localhost:5081");
	private static readonly string FirstAnswer;
	private readonly StringWriter _log = new StringWriter();
	private static AdsCenter Ads => AdsCenter.Instance;

	static AdsCenterTests()
	{
		Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
		new GameObject().AddComponent<MoPubProvider>();
		AdsCenter.SetCustomGDPR(Prefab, new GameObject().transform);
		AdsCenter.Init();
		FirstAnswer = Answer(false, Prefab.AcceptButton);
	}

	/// <summary>
	/// xUnit builds a new instance per test, so console output goes to a fresh writer and log
	/// checks read only this test's lines.
	/// </summary>
	public AdsCenterTests() => Console.SetOut(_log);

	private static string Answer(bool force, params Button[] buttons)
	{
		string answer = "pending";
		Ads.ShowGDPRPopUp(force).Done(accepted => answer = accepted.ToString(), error => answer = error.Message);
		Frames(5);
		foreach (Button button in buttons)
			button.onClick.Invoke();
		Frames(15);
		return answer + " " + Ads.GetGDPRConsent();
	}

	private static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
			Engine.RunFrame(0.1f);
	}

	private static bool Shown(float minDelay, float maxDelay, int games, bool onDemand = false)
	{
		Ads.SetMinDelayBetweenInterstitial(minDelay);
		Ads.SetMaxDelayBetweenInterstitial(maxDelay);
		Ads.SetNbOfGamesBetweenInterstitial(games);
		bool shown = false;
		(onDemand ? Ads.DisplayInterstitial() : Ads.DisplayEndGameInterstitial()).Then(value => shown = value);
		return shown;
	}

	[Fact]
	public void StartAsksForConsentOnce()
	{
		AdsCenter first = Ads;
		AdsCenter.Init();
		Assert.Same(first, Ads);
		Assert.True(MoPubProvider.Instance.IsSDKInitialized());
		// The answer was recorded once in the static constructor, and calling Init again is
		// expected to keep the same instance.
		Assert.Equal("True ACCEPTED", FirstAnswer);
	}

	[Fact]
	public void AcceptGivesConsentAndClosesThePopup()
	{
		// Closing a forced popup first leaves consent UNKNOWN, as ConsentRules expects, so the
		// unforced popup that follows is shown again.
		Answer(true, Prefab.CloseButton);
		Assert.Equal("True ACCEPTED", Answer(false, Prefab.PrivacyButton, Prefab.AcceptButton));
		Assert.Contains("gdpr status changed ACCEPTED", _log.ToString());
		Assert.Contains("OpenURL http://studio.example", _log.ToString());
		Assert.Null(UnityEngine.Object.FindObjectOfType<GDPRPopup>());
	}

	[Fact]
	public void ConsentRules()
	{
		Assert.Equal("False DENIED", Answer(true, Prefab.RejectButton));
		// Closing without a choice is expected to reject with "No status defined." and reset
		// consent to UNKNOWN.
		Assert.Equal("No status defined. UNKNOWN", Answer(true, Prefab.CloseButton));
		Answer(true, Prefab.AcceptButton);
		// With consent already given and no force, the popup is expected to be skipped with a
		// rejection.
		Assert.Equal("No PopUp needed. ACCEPTED", Answer(false));
		AdsCenter.SetCustomGDPR(null, null);
		// Without a custom popup the provider answers; the stub resolves true because consent is
		// ACCEPTED. The custom popup is restored afterwards so later tests still use it.
		Assert.Equal("True ACCEPTED", Answer(true));
		AdsCenter.SetCustomGDPR(Prefab, new GameObject().transform);
	}

	[Fact]
	public void EndGameInterstitialWaitsForTheGamesCountKeptInTheCache()
	{
		// Requiring one game shows at once; requiring two, the next call is refused and leaves the
		// counter at 1, so the call after it counts as the second game and shows.
		Assert.True(Shown(0, 1000, 1));
		Assert.False(Shown(0, 1000, 2));
		Assert.Equal(1, DataCache.GetValue("MJNbGamesSinceLastInterstitial", 0));
		Assert.True(Shown(0, 1000, 2));
		DataCache.CacheValue("key", 5, 0.5f);
		Assert.Equal(5, DataCache.GetValue("key", 0));
		// Sleeping 0.6 s outlives the 0.5 s lifetime, so the read falls back to the default 0.
		System.Threading.Thread.Sleep(600);
		Assert.Equal(0, DataCache.GetValue("key", 0));
	}

	[Fact]
	public void DelaysDecideTheInterstitial()
	{
		Assert.True(Shown(0, 1000, 1, onDemand: true));
		// A 1000 s minimum delay blocks the end-game call right after the on-demand show.
		Assert.False(Shown(1000, 1000, 1));
		// With a 0.5 s maximum and 100 games needed, the call is refused until ten frames (1 s)
		// pass, after which it is expected to show.
		Assert.False(Shown(0, 0.5f, 100));
		Frames(10);
		Assert.True(Shown(0, 0.5f, 100));
	}

	[Fact]
	public void RewardedTokenReachesTheServer()
	{
		string actionId = null;
		Ads.DisplayRewarded().Then(token => actionId = token.ActionId);
		Assert.Equal("DISPLAY_REWARDED", actionId);
		// Blocks up to five seconds for the server to record the request, which is the path
		// followed by the raw posted body.
		Assert.True(Server.Received.TryTake(out string request, 5000));
		Assert.StartsWith("POST /signed/ads/reward/video/create {\"actionId\":\"DISPLAY_REWARDED\"", request);
	}

	[Fact]
	public void BannerShowsAndHides()
	{
		Ads.DisplayBanner();
		Ads.HideBanner();
		// The two lines must be adjacent, so no other output may come between the calls.
		Assert.Contains("banner shown" + Environment.NewLine + "MoPub: banner hidden", _log.ToString());
	}
}
