using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LANVELIN.Json {
  // One value of a parsed JSON document: a scalar, an array of items or an object of named members
  public class Node : IEnumerable<Node> {
    private readonly string _value;
    private readonly List<Node> _items = new List<Node>();
    private readonly Dictionary<string, Node> _members = new Dictionary<string, Node>();

    internal Node(NodeType type, string value = null) {
      Type = type;
      _value = value;
    }

    public NodeType Type { get; private set; }

    // The text of a string, number or boolean; null for null, arrays and objects
    public string StringValue {
      get { return _value; }
    }

    // An object's member, or null where there is none
    public Node this[string name] {
      get {
        Node member;
        return _members.TryGetValue(name, out member) ? member : null;
      }
    }

    public IEnumerable<T> TranslateArray<T>(Func<Node, T> translate) {
      return _items.Select(translate);
    }

    public static explicit operator string(Node node) {
      return node == null ? null : node.StringValue;
    }

    internal void Add(Node item) {
      _items.Add(item);
    }

    internal void Add(string name, Node member) {
      _members[name] = member;
    }

    public IEnumerator<Node> GetEnumerator() {
      return _items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return GetEnumerator();
    }
  }
}
