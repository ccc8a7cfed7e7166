/*
 * Plays one session against the stub ad provider and a local reward server, advancing simulated
 * frames of 0.1 s between steps. The consent popup is answered by clicking privacy and then
 * accept, then a banner, an interstitial, a rewarded ad and five end-game interstitials are shown,
 * each result or error message printed.
 */
using System;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.ExternalServices.Ads;
using RSG;
using UnityEngine;
using UnityEngine.UI;

// The assignment sets DataLoader's address and hands the same URL to the server, so requests reach
// it.
var server = new RewardServer(DataLoader.ServerUrl = "http://localhost:5080");
new GameObject().AddComponent<MoPubProvider>();
var prefab = new GDPRPopup { AcceptButton = new Button(), PrivacyButton = new Button(), Animator = new Animator(), PrivacyURL = "studio.example" };
AdsCenter.SetCustomGDPR(prefab, new GameObject().transform);
Console.WriteLine("Games since last interstitial: " + DataCache.GetValue("MJNbGamesSinceLastInterstitial", 0));
AdsCenter.Init(1f);
AdsCenter ads = AdsCenter.Instance;
Print("GDPR popup answer", ads.ShowGDPRPopUp());
Frames(5);
prefab.PrivacyButton.onClick.Invoke();
prefab.AcceptButton.onClick.Invoke();
Frames(15);
ads.DisplayBanner();
Print("On-demand interstitial", ads.DisplayInterstitial());
Print("Reward", ads.DisplayRewarded().Then(token => token.ToJSON()));
server.Received.TryTake(out _, 5000);
for (int game = 1; game <= 5; game++)
{
	Frames(6);
	Print("Game " + game + " interstitial", ads.DisplayEndGameInterstitial());
}
ads.HideBanner();

void Frames(int count)
{
	for (int i = 0; i < count; i++)
		Engine.RunFrame(0.1f);
}

void Print<T>(string what, IPromise<T> promise) =>
	promise.Done(value => Console.WriteLine(what + ": " + value), error => Console.WriteLine(what + ": " + error.Message));
