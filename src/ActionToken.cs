/*
 * Pairs an action identifier with its JSON payload and renders both as one JSON object under
 * actionId and data.
 */
using AlreNor.Libs.JSON;

namespace AlreNor.Services.Security
{
	public class ActionToken
	{
		public string ActionId { get; }
		public JSONObject Data { get; }

		public ActionToken(string actionId, JSONObject data)
		{
			ActionId = actionId;
			Data = data;
		}

		public JSONObject ToJSON() => new JSONObject { ["actionId"] = ActionId, ["data"] = Data };
	}
}
