// Stand-in for Facebook.MiniJSON: Json.Deserialize handed on to Newtonsoft.Json, giving MiniJSON's plain shapes.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.MiniJSON
{
	public static class Json
	{
		// Objects become Dictionary<string, object>, arrays List<object>, whole numbers long, others double; bad text gives null.
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			JToken token;
			try
			{
				token = JToken.Parse(json);
			}
			catch (JsonReaderException)
			{
				return null;
			}
			return ToPlain(token);
		}

		private static object ToPlain(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JProperty property in ((JObject)token).Properties())
					{
						dict[property.Name] = ToPlain(property.Value);
					}
					return dict;
				case JTokenType.Array:
					List<object> list = new List<object>();
					foreach (JToken item in (JArray)token)
					{
						list.Add(ToPlain(item));
					}
					return list;
				case JTokenType.Integer:
					return token.Value<long>();
				case JTokenType.Float:
					return token.Value<double>();
				case JTokenType.Boolean:
					return token.Value<bool>();
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				default:
					return token.ToString();
			}
		}
	}
}
