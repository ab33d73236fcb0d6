// Replacement for LitJson's JsonMapper and JsonData, handing the parsing on to System.Text.Json.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace LitJson
{
	public class JsonData
	{
		readonly JsonElement m_element;

		internal JsonData(JsonElement element) { m_element = element; }

		public JsonData this[string prop] { get { return new JsonData(m_element.GetProperty(prop)); } }

		public ICollection<string> Keys { get { return m_element.EnumerateObject().Select(p => p.Name).ToList(); } }

		public static explicit operator int(JsonData data) { return data.m_element.GetInt32(); }
		public static explicit operator string(JsonData data) { return data.m_element.GetString(); }
		public static explicit operator bool(JsonData data) { return data.m_element.GetBoolean(); }
	}

	public static class JsonMapper
	{
		public static JsonData ToObject(string json)
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				return new JsonData(doc.RootElement.Clone());
			}
		}
	}
}
