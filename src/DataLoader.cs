/*
 * Posts a JSON body to ServerUrl plus a path and returns one named property of the JSON reply as a
 * promise, settled from the task's continuation, which may run off the main thread.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using AlreNor.Libs.JSON;
using RSG;

namespace AlreNor.Services.DevTools
{
	public static class DataLoader
	{
		public static string ServerUrl = "http://localhost:5080";
		private static readonly HttpClient _client = new HttpClient();

		public static IPromise<T> GetOne<T>(string path, string key, JSONObject body)
		{
			var promise = new Promise<T>();
			Post<T>(path, key, body).ContinueWith(task =>
			{
				// A fault rejects with its first inner exception; a cancelled task has none, so a
				// TaskCanceledException stands in.
				if (!task.IsCompletedSuccessfully) promise.Reject(task.Exception?.InnerException ?? new TaskCanceledException(task));
				else promise.Resolve(task.Result);
			});
			return promise;
		}

		private static async Task<T> Post<T>(string path, string key, JSONObject body)
		{
			var content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
			HttpResponseMessage response = await _client.PostAsync(ServerUrl + path, content);
			string answer = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
			// A reply without the key throws KeyNotFoundException here, which faults the task and
			// so rejects the promise.
			return JsonDocument.Parse(answer).RootElement.GetProperty(key).Deserialize<T>(JsonSerializerOptions.Web);
		}
	}
}
