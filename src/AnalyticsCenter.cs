/*
 * Logs each analytics event once per provider as "[PROVIDER] name"; a null provider array means
 * every defined provider.
 */
using System;
using UnityEngine;

namespace AlreNor.Services.ExternalServices.Analytics
{
	public static class AnalyticsCenter
	{
		public enum PROVIDERS
		{
			GAME_ANALYTICS
		}

		public static void SendEvent(string eventName, PROVIDERS[] providers = null)
		{
			foreach (PROVIDERS provider in providers ?? Enum.GetValues<PROVIDERS>())
				Debug.Log("[" + provider + "] " + eventName);
		}
	}
}
