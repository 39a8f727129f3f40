/*
 * Parses JSON text by recursive descent over a single cursor, _pos, which every method shares and
 * only moves forward. Parse starts at 0 and calls ParseValue, which picks a branch from the next
 * character. ParseObject and ParseArray call ParseValue again for each member or item, so nesting
 * follows the call stack. Each method returns with _pos just past what it read, which is why
 * callers skip whitespace again before looking for a comma or a closing bracket. Skip moves only
 * on a match, Expect turns a miss into an error, and Error reports the position reached.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace LANVELIN.Json {
  // Reads a JSON document into a tree of Nodes. Malformed input throws a FormatException.
  public class Parser {
    /// <summary>
    /// \G anchors the match at the offset passed to Match, so a number must begin exactly at _pos.
    /// Leading zeros stop after the 0: for "01" it matches "0", and Parse then finds "1" left over
    /// and throws.
    /// </summary>
    private static readonly Regex _number = new Regex(@"\G-?(0|[1-9][0-9]*)(\.[0-9]+)?([eE][+-]?[0-9]+)?");
    private readonly string _json;
    private int _pos;

    private Parser(string json) {
      _json = json;
    }

    public static Node Parse(string json) {
      Parser parser = new Parser(json);
      Node root = parser.ParseValue();
      parser.SkipWhitespace();
      // Anything but whitespace after the root value is rejected, such as a second value in a row.
      if(parser._pos < json.Length)
        throw parser.Error();
      return root;
    }

    private Node ParseValue() {
      SkipWhitespace();
      if(_pos >= _json.Length)
        throw Error();
      switch(_json[_pos]) {
        case '{':
          return ParseObject();
        case '[':
          return ParseArray();
        case '"':
          return new Node(NodeType.StringNode, ParseString());
      }
      if(Skip("true"))
        return new Node(NodeType.BooleanNode, "true");
      if(Skip("false"))
        return new Node(NodeType.BooleanNode, "false");
      if(Skip("null"))
        return new Node(NodeType.NullNode);
      // Numbers keep their source text, so "-12.5e2" is stored as written and not converted.
      Match number = _number.Match(_json, _pos);
      if(!number.Success)
        throw Error();
      _pos += number.Length;
      return new Node(NodeType.NumberNode, number.Value);
    }

    private Node ParseObject() {
      Node node = new Node(NodeType.ObjectNode);
      _pos++;
      SkipWhitespace();
      if(Skip("}"))
        return node;
      do {
        SkipWhitespace();
        string name = ParseString();
        SkipWhitespace();
        Expect(":");
        // A repeated name replaces the earlier member, because Node.Add stores members by key.
        node.Add(name, ParseValue());
        SkipWhitespace();
      } while(Skip(","));
      Expect("}");
      return node;
    }

    private Node ParseArray() {
      Node node = new Node(NodeType.ArrayNode);
      _pos++;
      SkipWhitespace();
      if(Skip("]"))
        return node;
      do {
        node.Add(ParseValue());
        SkipWhitespace();
      } while(Skip(","));
      Expect("]");
      return node;
    }

    private string ParseString() {
      Expect("\"");
      StringBuilder text = new StringBuilder();
      while(_pos < _json.Length) {
        char c = _json[_pos++];
        if(c == '"')
          return text.ToString();
        if(c == '\\' && _pos < _json.Length) {
          c = _json[_pos++];
          switch(c) {
            case 'b': c = '\b'; break;
            case 'f': c = '\f'; break;
            case 'n': c = '\n'; break;
            case 'r': c = '\r'; break;
            case 't': c = '\t'; break;
            case 'u':
              if(_pos + 4 > _json.Length)
                throw Error();
              c = (char)Int32.Parse(_json.Substring(_pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
              _pos += 4;
              break;
            case '"': case '\\': case '/': break;
            default: throw Error();
          }
        }
        text.Append(c);
      }
      throw Error();
    }

    private void SkipWhitespace() {
      while(_pos < _json.Length && Char.IsWhiteSpace(_json[_pos]))
        _pos++;
    }

    private bool Skip(string word) {
      if(String.CompareOrdinal(_json, _pos, word, 0, word.Length) != 0)
        return false;
      _pos += word.Length;
      return true;
    }

    private void Expect(string word) {
      if(!Skip(word))
        throw Error();
    }

    private FormatException Error() {
      return new FormatException("Malformed JSON at position " + _pos);
    }
  }
}
