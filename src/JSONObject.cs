/*
 * A string-keyed dictionary whose ToString gives its System.Text.Json serialization.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace AlreNor.Libs.JSON
{
	public class JSONObject : Dictionary<string, object>
	{
		public override string ToString() => JsonSerializer.Serialize(this);
	}
}
