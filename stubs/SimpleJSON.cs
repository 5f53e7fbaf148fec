// Stand-in for the SimpleJSON library: JSON.Parse and a read-only JSONNode over System.Text.Json.
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string text) { return new JSONNode(JsonDocument.Parse(text).RootElement); }
	}

	public class JSONNode
	{
		readonly JsonElement mElement;
		internal JSONNode(JsonElement element) { mElement = element; }

		public JSONNode this[string key]
		{
			// A missing key gives null; SimpleJSON returns a placeholder node, so chained lookups
			// there don't throw.
			get { JsonElement e; return mElement.ValueKind == JsonValueKind.Object && mElement.TryGetProperty(key, out e) ? new JSONNode(e) : null; }
		}
		public JSONNode this[int index]
		{
			get { return mElement.ValueKind == JsonValueKind.Array && index >= 0 && index < Count ? new JSONNode(mElement[index]) : null; }
		}
		public int Count
		{
			get { return mElement.ValueKind == JsonValueKind.Array ? mElement.GetArrayLength() : Keys.Count; }
		}
		public List<string> Keys
		{
			get
			{
				List<string> keys = new List<string>();
				if (mElement.ValueKind == JsonValueKind.Object) foreach (JsonProperty p in mElement.EnumerateObject()) keys.Add(p.Name);
				return keys;
			}
		}
		string Value { get { return mElement.ValueKind == JsonValueKind.String ? mElement.GetString() : mElement.GetRawText(); } }
		public float AsFloat { get { return (float)AsDouble; } }
		public int AsInt { get { return (int)AsDouble; } }
		double AsDouble { get { double v; double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v); return v; } }

		public static implicit operator string(JSONNode node) { return node == null ? null : node.Value; }
	}
}
