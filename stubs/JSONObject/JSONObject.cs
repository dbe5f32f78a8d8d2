// Stands in for JSONObject and JSONTemplates (the JSON tree scripts): a tree of objects, arrays,
// strings, numbers and booleans; reading and writing the text is handed on to System.Text.Json.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using UnityEngine;

public class JSONObject {
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	public Type type;
	public List<JSONObject> list = new List<JSONObject>();
	public List<string> keys = new List<string>();
	public string str;
	public float n;
	public bool b;

	public JSONObject() { }

	public JSONObject(Type t) {
		type = t;
	}

	/// <summary>Parses JSON text; the depth and strictness arguments of the library are not needed.</summary>
	public JSONObject(string text, int maxDepth, bool storeExcessLevels, bool strict) {
		using (JsonDocument document = JsonDocument.Parse(text)) {
			Read(document.RootElement);
		}
	}

	JSONObject(JsonElement e) {
		Read(e);
	}

	void Read(JsonElement e) {
		switch (e.ValueKind) {
			case JsonValueKind.Object:
				type = Type.OBJECT;
				foreach (JsonProperty p in e.EnumerateObject()) {
					keys.Add(p.Name);
					list.Add(new JSONObject(p.Value));
				}
				break;
			case JsonValueKind.Array:
				type = Type.ARRAY;
				foreach (JsonElement item in e.EnumerateArray()) {
					list.Add(new JSONObject(item));
				}
				break;
			case JsonValueKind.String: type = Type.STRING; str = e.GetString(); break;
			case JsonValueKind.Number: type = Type.NUMBER; n = e.GetSingle(); break;
			case JsonValueKind.True:
			case JsonValueKind.False: type = Type.BOOL; b = e.GetBoolean(); break;
		}
	}

	public int Count {
		get { return list.Count; }
	}

	public JSONObject this[int index] {
		get { return list[index]; }
	}

	/// <summary>The field's value, or null when there is no such field.</summary>
	public JSONObject this[string key] {
		get {
			int i = keys.IndexOf(key);
			return i >= 0 ? list[i] : null;
		}
	}

	public void Add(JSONObject item) {
		list.Add(item);
	}

	public void AddField(string name, JSONObject value) {
		type = Type.OBJECT;
		keys.Add(name);
		list.Add(value);
	}

	public void AddField(string name, string value) {
		AddField(name, new JSONObject(Type.STRING) { str = value });
	}

	public void AddField(string name, float value) {
		AddField(name, new JSONObject(Type.NUMBER) { n = value });
	}

	public void AddField(string name, bool value) {
		AddField(name, new JSONObject(Type.BOOL) { b = value });
	}

	public string Print(bool pretty = false) {
		using (var stream = new MemoryStream()) {
			using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = pretty })) {
				Write(writer);
			}
			return Encoding.UTF8.GetString(stream.ToArray());
		}
	}

	public override string ToString() {
		return Print();
	}

	void Write(Utf8JsonWriter w) {
		switch (type) {
			case Type.OBJECT:
				w.WriteStartObject();
				for (int i = 0; i < list.Count; i++) {
					w.WritePropertyName(keys[i]);
					list[i].Write(w);
				}
				w.WriteEndObject();
				break;
			case Type.ARRAY:
				w.WriteStartArray();
				foreach (JSONObject item in list) {
					item.Write(w);
				}
				w.WriteEndArray();
				break;
			case Type.STRING: w.WriteStringValue(str); break;
			// A NaN or infinite n makes Utf8JsonWriter throw an ArgumentException, whereas the
			// library writes such values as quoted names.
			case Type.NUMBER: w.WriteNumberValue(n); break;
			case Type.BOOL: w.WriteBooleanValue(b); break;
			default: w.WriteNullValue(); break;
		}
	}
}

public static class JSONTemplates {
	public static JSONObject FromVector3(Vector3 v) {
		var o = new JSONObject(JSONObject.Type.OBJECT);
		o.AddField("x", v.x);
		o.AddField("y", v.y);
		o.AddField("z", v.z);
		return o;
	}

	public static Vector3 ToVector3(JSONObject o) {
		// A missing x, y or z field gives null from the indexer and then a NullReferenceException,
		// where the library's template reads a missing field as 0.
		return new Vector3(o["x"].n, o["y"].n, o["z"].n);
	}

	public static JSONObject FromQuaternion(Quaternion q) {
		var o = new JSONObject(JSONObject.Type.OBJECT);
		o.AddField("x", q.x);
		o.AddField("y", q.y);
		o.AddField("z", q.z);
		o.AddField("w", q.w);
		return o;
	}

	public static Quaternion ToQuaternion(JSONObject o) {
		return new Quaternion(o["x"].n, o["y"].n, o["z"].n, o["w"].n);
	}
}
