/*
 * Holds one JSON value as a tagged node: type selects which of the number, string, boolean or
 * child fields hold meaning. Objects keep keys and values as parallel arrays in insertion order,
 * while arrays use values alone. fromString trims the text and hands it to JSONParse, and the
 * factories with _set and _push build values by hand, growing arrays through UnityScript Arrays.
 * toString gives a loose readable dump, while stringify quotes strings and keys through
 * json_encode and writes numbers in invariant culture.
 */
using System.Collections;
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang;

[System.Serializable]
public partial class json  {
	public jsonType type;
	public string[] keys;
	[System.NonSerialized]
	public json[] values;
	public double number_value;
	public string string_value;
	public bool boolean_value;
	
	public json () {
		type = jsonType._undefined;
		// A fresh node is undefined with an empty string, so both toString and stringify of it
		// yield empty text.
		string_value = string.Empty;
	}
	
	private static void error (json json_obj, string msg) {
		if (json_obj != null)
			msg += "\n" + json_obj.toString ();
		// Every failure surfaces as a plain System.Exception whose message includes the node's
		// toString dump.
		throw new global::System.Exception("json error -- " + msg);
	}

	public static json fromString (string s) {
		s = s.Trim ();
		return JSONParse.parse (s);
	}

	public virtual bool hasKey (string k) {
		for (int i = 0; i < UnityScript.Lang.Extensions.get_length(keys); i++)
			if (k==keys[i])
				return true;
		return false;
	}

	public virtual int length () {
		// Taking the larger count covers both objects, with matching key and value counts, and
		// arrays, which have values only.
		return UnityEngine.Mathf.Max(UnityScript.Lang.Extensions.get_length(keys),UnityScript.Lang.Extensions.get_length(values));
	}

	public virtual string _getKey (int no) {
		// Arrays have no keys, so they give empty for every index.
		if (no < 0 || no >= UnityScript.Lang.Extensions.get_length(keys)) return string.Empty;

		return keys[no];
	}

	public virtual bool isNull () {
		return type == jsonType._null;
	}

	public virtual string toString () {
		string result = null;
		// Unlike stringify, strings are not quoted, a null node gives a null reference, and
		// numbers use the current culture, so the output is for reading, not parsing.
		switch (type) {
		case jsonType._null:
			result = null;
			break;
		case jsonType._string:
		case jsonType._undefined:
		case jsonType._boolean:
			result = string_value;
			break;
		case jsonType._array:
			result = "[";
			for (int ii = 0; ii < UnityScript.Lang.Extensions.get_length(values); ii++)
				result += (0 != ii?","+values[ii].toString ():values[ii].toString ());
			result += "]";
			break;
		case jsonType._object:
			result = "{";
			for (int ii = 0; ii< UnityScript.Lang.Extensions.get_length(values); ii++)
				result += (0 != ii?"," + keys[ii] + ": " + values[ii].toString (): keys[ii] + ": " + values[ii].toString ());
			result += "}";
			break;
		case jsonType._number:
			result = string.Empty + number_value;
			break;
		}
		return result;
	}
	
	public virtual int toIntDef (int defVal) {
		if (type != jsonType._number)
			return defVal;
		try {
			// checked makes an out-of-range value throw, which is caught to return defVal: 3e10
			// and NaN give defVal, and 2.9 truncates to 2.
			return checked((int)number_value);
		} catch (global::System.Exception) {
			return defVal;
		}
	}

	public virtual string stringify () {
		string result = string.Empty;
		switch (type) {
		case jsonType._undefined:
		case jsonType._null:
		case jsonType._boolean:
			result = string_value;
			break;
		case jsonType._string:
			result = "\"" + json_encode (string_value) + "\"";
			break;
		case jsonType._array:
			result = "[";
			for (int ii = 0; ii < UnityScript.Lang.Extensions.get_length(values); ii++)
				result += (0 != ii?"," + values[ii].stringify (): values[ii].stringify ());

			result += "]";
			break;
		case jsonType._object:
			result = "{";
			for (int ii = 0; ii< UnityScript.Lang.Extensions.get_length(values); ii++){
				result += ii>0?",":string.Empty;
				result += "\"" + json_encode (keys[ii]) + "\":" + values[ii].stringify ();
			}
			result += "}";
			break;
		case jsonType._number:
			result = number_value.ToString (System.Globalization.CultureInfo.InvariantCulture);
			break;
		}
		// Trim only strips the ends; a null node writes its string_value, which _null sets to
		// "null".
		return result.Trim ();
	}

	public static json _undefined () {
		json ret = new json();
		ret.string_value = "undefined";
		ret.boolean_value = false;

		return ret;
	}

	public static json _array () {
		json j = new json ();

		j.type = jsonType._array;
		j.values = new json[0];

		return j;
	}

	public virtual json _push (json val) {
		// Each push copies the whole array into a UnityScript Array and back, so n pushes cost
		// O(n²) copying; returning this allows chaining, as in test.
		Array temp = new Array((IEnumerable)values);

		temp.push(val);
		values = (json[])temp.ToBuiltin(typeof(json));

		return this;
	}

	public virtual json _push (double d) {
		return this._push (json._number (d));
	}

	public virtual json _push (string s) {
		return this._push(json._string (s));
	}

	public static json _object () {
		json j = new json ();

		j.type = jsonType._object;
		j.keys = new string[0];
		j.values = new json[0];

		return j;
	}

	public virtual json _set (string key, json value) {
		if (type == jsonType._object) {
			for (int i = 0; i< UnityScript.Lang.Extensions.get_length(keys); i++) {
				// An existing key is replaced in place and keeps its position; a new key is
				// appended to both arrays so they stay the same length.
				if (keys[i] == key) {
					values[i] = value;
					return this;
				}
			}
			Array tempK = new Array((IEnumerable)keys);
			Array tempV = new Array((IEnumerable)values);
			
			tempK.push(key);
			tempV.push(value);
			
			keys = (string[])tempK.ToBuiltin(typeof(string));
			values = (json[])tempV.ToBuiltin(typeof(json));
		} else {
			error(this, "_set called on non-object");
		}
		return this;
	}

	public virtual json _set (string key, double d) {
		return this._set (key, json._number (d));
	}

    public virtual json _set (string key, string s) {
		return this._set (key, json._string(s));
	}
	
	public virtual json _get (string key) {
		if (type == jsonType._object) {
			for (int i = 0; i< UnityScript.Lang.Extensions.get_length(keys); i++) {
				if (keys[i] == key) {
					return values[i];
				}
			}
		}
		// Missing keys and non-object nodes return a new undefined node rather than null, so
		// chained string lookups such as _get("a")._get("b") do not throw.
		return json._undefined ();
	}

	public virtual json _get (int index) {
		if (type == jsonType._array) {
			// An index at or past the end, or a node that is not an array, throws through error.
			if (index < UnityScript.Lang.Extensions.get_length(values))
				return values[index];
			error (this, "index out of bounds: " + index);
		} else {
			error (this, "not an array");
		}
		return json._undefined ();
	}
	
	public static json _null () {
		json ret = new json();
		ret.string_value = "null";
		ret.boolean_value = false;
		ret.type = jsonType._null;

		return ret;
	}

	public static json _boolean (bool b) {
		json ret = new json();
		ret.type = jsonType._boolean;
		ret.boolean_value = b;
		ret.string_value = (!b) ? "false" : "true";
		// Booleans also carry 1 or 0 in number_value, but toIntDef still returns its default for
		// them because it checks type.
		ret.number_value = (!b) ? 0 : 1;
		return ret;
	}

	public static json _true () {
		return json._boolean (true);
	}

	public static json _false () {
		return json._boolean (false);
	}

	public static json _string (string s) {
		json ret = new json();
		ret.type = jsonType._string;
		ret.string_value = s;

		return ret;
	}

	public static json _number (double d) {
		json ret = new json();
		ret.type = jsonType._number;
		ret.number_value = d;
		return ret;
	}

	public static json _NaN () {
		json ret = new json();
		ret.type = jsonType._number;
		ret.number_value = 0;
		// Holds 0, so it stringifies as 0.
		return ret;
	}

	public static void test () {
		// Exercises parsing, both printers and chained lookups, then builds an object and a
		// chained array by hand, logging each result.
		string jsonString = "{\"null\":null, \"foo\": \"bar\", \"baz\" : [ 17, 18, 19, { \"fish\" : \"soup\" } ]}";

		Debug.Log ("JSONParse Unit Tests");

		json j = json.fromString(jsonString);
		Debug.Log("tostring: " + j.toString());
		Debug.Log("stringified: " + j.stringify());
		Debug.Log("obj.foo: " + j._get("foo").toString());
		Debug.Log("obj.baz[2]: " + j._get("baz")._get(2).toString());
		Debug.Log("obj.baz[3].fish: " + j._get("baz")._get(3)._get("fish").toString());
		json j2 = json._object();
		j2._set("key",json._string("value"));
		Debug.Log(j2.stringify());

		json j3 = json._array();
		j3._push(1)._push("two")._push(json._object()._set("foo","bar"));
		Debug.Log(j3.stringify());
	}

}
