/*
 * Tests the json class and the clipboard helper. It checks parsing, reading values back, building
 * documents, and stringifying with escapes and culture-independent numbers. It also checks that
 * each malformed input throws.
 */
using System;
using UnityEngine;
using Xunit;

public class LibraryTests
{
	[Fact]
	public void ParsesReadsBackAndStringifies()
	{
		json j = json.fromString("{\"null\":null, \"foo\": \"bar\", \"baz\" : [ 17, 18, 19, { \"fish\" : \"soup\" } ]}");
		Assert.True(j._get("null").isNull());
		Assert.Equal("bar", j._get("foo").toString());
		Assert.Equal(19, j._get("baz")._get(2).toIntDef(-1));
		Assert.Equal("soup", j._get("baz")._get(3)._get("fish").toString());
		Assert.Equal("{\"null\":null,\"foo\":\"bar\",\"baz\":[17,18,19,{\"fish\":\"soup\"}]}", j.stringify());

		Assert.Equal("[1,\"two\",{\"foo\":\"bar\"}]", json._array()._push(1)._push("two")._push(json._object()._set("foo", "bar")).stringify());
		string tricky = "say \"hi\"\\ \n\tnext \u0001";
		string s = json._object()._set("k", tricky)._set("ok", json._true()).stringify();
		Assert.Equal("{\"k\":\"say \\\"hi\\\"\\\\ \\n\\tnext \\u0001\",\"ok\":true}", s);
		Assert.Equal(tricky, json.fromString(s)._get("k").toString());
		// Exponent notation parses, so "-2.5e3" gives -2500.
		Assert.Equal(-2.5e3, json.fromString("[-2.5e3]")._get(0).number_value);

		// With a comma as the current decimal separator, stringify must still write "-2.5". The
		// finally block restores the culture so that later tests are not affected.
		var culture = System.Globalization.CultureInfo.CurrentCulture;
		var comma = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
		comma.NumberFormat.NumberDecimalSeparator = ",";
		System.Globalization.CultureInfo.CurrentCulture = comma;
		try { Assert.Equal("{\"px\":-2.5}", json._object()._set("px", -2.5).stringify()); }
		finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
	}

	[Theory]
	[InlineData("{\"a\":1")]
	[InlineData("{\"a\" 1}")]
	[InlineData("[1,]")]
	[InlineData("\"open")]
	[InlineData("{\"a\":1} x")]
	[InlineData("nul")]
	public void MalformedDocumentThrows(string text)
	{
		// The cases are an unclosed object, a missing colon, a trailing comma, an unclosed string,
		// trailing text and a cut-off literal.
		Assert.ThrowsAny<Exception>(() => json.fromString(text));
	}

	[Fact]
	public void ReadsTheClipboard()
	{
		// The helper must read what the host put in GUIUtility.clipboard.
		GUIUtility.clipboard = "copied text";
		Assert.Equal("copied text", ClipboardHelper.GetClipBoardString());
	}
}
