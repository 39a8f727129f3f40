/*
 * Checks Parser against a licence-shaped document, covering escapes, nested objects and arrays,
 * numbers, booleans and null, and checks that malformed input throws FormatException.
 */
using System;
using System.Linq;
using LANVELIN.Json;
using Xunit;

namespace ValviNo.Tests {
  public class ParserTests {
    [Fact]
    public void ParsesALicenceShapedDocument() {
      Node root = Parser.Parse(@" {
        ""company-info"": { ""name"": ""Acme \""East\""\tLtd \u00e9\/"", ""address"": [""1 Road"", ""Floor 2""],
          ""phones"": [ { ""type"": ""Phone"", ""number"": ""555"" } ] },
        ""serials"": [], ""count"": -12.5e2, ""trial"": true, ""expired"": false, ""version"": null } ");

      Node info = root["company-info"];
      Assert.Equal(NodeType.ObjectNode, info.Type);
      Assert.Equal("Acme \"East\"\tLtd \u00e9/", (string)info["name"]);
      Assert.Equal(new[] { "1 Road", "Floor 2" }, info["address"].TranslateArray(n => n.StringValue));
      Assert.Equal("555", (string)info["phones"].Single()["number"]);
      Assert.Empty(root["serials"]);
      Assert.Equal(NodeType.NumberNode, root["count"].Type);
      Assert.Equal("-12.5e2", root["count"].StringValue);
      Assert.Equal(NodeType.BooleanNode, root["trial"].Type);
      Assert.Equal("true", root["trial"].StringValue);
      Assert.Equal("false", root["expired"].StringValue);
      Assert.Equal(NodeType.NullNode, root["version"].Type);
      // A null literal gives a node whose cast to string is null, while a missing member gives no
      // node at all.
      Assert.Null((string)root["version"]);
      Assert.Null(root["missing"]);
    }

    [Theory]
    [InlineData("")]
    [InlineData("{\"name\" \"Acme\"}")]
    [InlineData("[1, 2")]
    [InlineData("\"open")]
    [InlineData("\"bad \\q escape\"")]
    [InlineData("tru")]
    [InlineData("01")]
    public void MalformedInputFails(string json) {
      // Each case stops at a different check: end of input, missing colon, unclosed array or
      // string, unknown escape, partial keyword, and a leading zero leaving text after the root.
      Assert.Throws<FormatException>(() => Parser.Parse(json));
    }
  }
}
