/*
 * Names six JSON node kinds and a bit-flag set of options whose values combine by bitwise OR.
 */
namespace LANVELIN.Json {
  public enum NodeType {
    NullNode,
    BooleanNode,
    NumberNode,
    StringNode,
    ArrayNode,
    ObjectNode
  }

  [System.Flags]
  public enum JsonOptions {
    None = 0,
    Pretty = 1,
    DropNulls = 2,
    SortMembers = 4,
    EscapeSolidus = 8
  }
}
