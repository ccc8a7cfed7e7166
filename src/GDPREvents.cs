/*
 * Defines the three consent states and turns custom or provider popup displays and consent changes
 * into analytics events for every provider.
 */
namespace AlreNor.Services.ExternalServices.Analytics
{
	public static class GDPREvents
	{
		public enum CONSENT_TYPE
		{
			UNKNOWN,
			ACCEPTED,
			DENIED
		}

		public static void SendGDPRPopupShowEvent(bool isCustom) =>
			AnalyticsCenter.SendEvent("gdpr popup shown " + (isCustom ? "custom" : "provider"));

		public static void SendGDPRStatusChangedEvent(CONSENT_TYPE type) =>
			AnalyticsCenter.SendEvent("gdpr status changed " + type);
	}
}
