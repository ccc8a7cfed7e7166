/*
 * A custom GDPR consent popup that AdsCenter instantiates, reading its result through GetCallBack.
 * Accept resolves the promise with true and Reject with false; Close rejects it. Each of the three
 * also passes the matching consent to AdsCenter and closes the popup after 0.2 s.
 */
using AlreNor.Services.DevTools;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Tools.Unity;
using RSG;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Services.ExternalServices.Ads
{
	public class GDPRPopup : MonoBehaviour
	{
		[Header("Buttons")]
		public Button AcceptButton;
		public Button RejectButton;
		public Button CloseButton;
		public Button PrivacyButton;

		[Header("Animator")]
		public Animator Animator;
		
		[Header("URL")]
		public string PrivacyURL = "https://studio.example/#/privacy";
		
		public string AnimatorCloseTrigger = "Close";

		private IAdsProvider _provider;

		private void Awake()
		{
			if (string.IsNullOrEmpty(PrivacyURL)) PrivacyURL = "https://studio.example/#/privacy";
			else if (!PrivacyURL.StartsWith("http://") && !PrivacyURL.StartsWith("https://"))
				PrivacyURL = "http://" + PrivacyURL;
			
			SetupButtons();
		}

		private Promise<bool> _closePromise;

		internal IPromise<bool> GetCallBack()
		{
			// A new promise is made only when none exists or the last one has settled, so repeated
			// calls while pending return the same one.
			if (_closePromise == null || _closePromise.CurState != PromiseState.Pending)
				_closePromise = new Promise<bool>();
			return _closePromise;
		}

		private void SetupButtons()
		{
			if (AcceptButton != null)
			{
				// Clearing listeners first stops handlers set in the inspector, or by an earlier
				// setup, from running as well.
				AcceptButton.onClick.RemoveAllListeners();
				AcceptButton.onClick.AddListener(() =>
				{
					_closePromise.Resolve(true);
					AdsCenter.Instance.SetGDPRConsent(GDPREvents.CONSENT_TYPE.ACCEPTED);
					Sequence.Run(Close, .2f);
				});
			}

			if (RejectButton != null)
			{
				RejectButton.onClick.RemoveAllListeners();
				RejectButton.onClick.AddListener(() =>
				{
					_closePromise.Resolve(false);
					AdsCenter.Instance.SetGDPRConsent(GDPREvents.CONSENT_TYPE.DENIED);
					Sequence.Run(Close, .2f);
				});
			}
			
			if (CloseButton != null)
			{
				CloseButton.onClick.RemoveAllListeners();
				CloseButton.onClick.AddListener(() =>
				{
					// Closing picks neither option: the promise is rejected and the consent
					// recorded as UNKNOWN.
					_closePromise.Reject(new System.Exception("No status defined."));
					AdsCenter.Instance.SetGDPRConsent(GDPREvents.CONSENT_TYPE.UNKNOWN);
					Sequence.Run(Close, .2f);
				});
			}
			
			if (PrivacyButton != null)
			{
				PrivacyButton.onClick.RemoveAllListeners();
				PrivacyButton.onClick.AddListener(() =>
				{
					Application.OpenURL(PrivacyURL);
				});
			}
		}

		private void Close()
		{
			if (Animator == null)
			{
				Destroy(gameObject);
				return;
			}
			Animator.SetTrigger(AnimatorCloseTrigger);
			// The 1 s delay lets the close animation play before the object is destroyed.
			Sequence.Run(() => { Destroy(gameObject); }, 1f);
		}
	}
}
