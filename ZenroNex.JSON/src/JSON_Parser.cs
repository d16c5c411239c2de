/*
 * Recursive-descent JSON reader driven by a JSON_Lexer that holds the current token. Each parse_
 * method starts on the first token of its construct and leaves the lexer on the token after it.
 * parse_value dispatches on that token, and arrays and objects call back into it for nested
 * values. The strict flag, stored in the lexer, decides whether trailing commas and SYMBOL object
 * keys are accepted. Callers build a parser, then call parse for one value or parse_all for a run
 * of values up to EOF, and can use assert_done to reject leftovers.
 */
using System.IO;
using System.Collections.Generic;

namespace ZenroNex.JSON {
public class JSON_Parser {

//------------------------------------------ Static methods and fields ---------

private static JSON_Value parse_value(JSON_Lexer lex)
{
  switch (lex.get_token()) {
  case JSON_Lexer.Token.BRACKET_LEFT:
    return parse_array(lex);
  case JSON_Lexer.Token.BRACE_LEFT:
    return parse_object(lex);
  case JSON_Lexer.Token.NUMBER:
    return parse_number(lex);
  case JSON_Lexer.Token.STRING:
    return parse_string(lex);
  case JSON_Lexer.Token.SYMBOL:
    return parse_symbol(lex);
  default:
    throw lex.expected("'[', '{', 'true', 'false', 'null', number, or string");
  }
}

private static JSON_Value parse_number(JSON_Lexer lex)
{
  string x = lex.get_lexeme();
  lex.advance();
  return new JSON_Number(x);
}

private static JSON_Value parse_string(JSON_Lexer lex)
{
  string x = lex.get_lexeme();
  lex.advance();
  return new JSON_String(x);
}

private static JSON_Value parse_array(JSON_Lexer lex)
{
  List<JSON_Value> elements = new List<JSON_Value>();

  lex.consume(JSON_Lexer.Token.BRACKET_LEFT);
  while (lex.get_token() != JSON_Lexer.Token.BRACKET_RIGHT) {
    // A comma is required before every element except the first, so "[1 2]" fails on the missing
    // comma.
    if (elements.Count > 0)
      lex.consume(JSON_Lexer.Token.COMMA);
    // In lenient mode a ']' right after a comma ends the array, so "[1,]" yields one element; in
    // strict mode parse_value throws on that ']'.
    if (lex.is_rfc4627_strict() || lex.get_token() != JSON_Lexer.Token.BRACKET_RIGHT)
      elements.Add(parse_value(lex));
  }
  lex.consume(JSON_Lexer.Token.BRACKET_RIGHT);

  return new JSON_Array(elements);
}

private static JSON_Value parse_object(JSON_Lexer lex)
{
  Dictionary<string, JSON_Value> dict = new Dictionary<string, JSON_Value>();

  lex.consume(JSON_Lexer.Token.BRACE_LEFT);
  while (lex.get_token() != JSON_Lexer.Token.BRACE_RIGHT) {
    if (dict.Count > 0)
      lex.consume(JSON_Lexer.Token.COMMA);
    if (lex.is_rfc4627_strict() || lex.get_token() != JSON_Lexer.Token.BRACE_RIGHT) {
      KeyValuePair<string, JSON_Value> kv = parse_object_tuple(lex);
      // Dictionary.Add throws on a repeated key, so input such as {"a":1,"a":2} fails instead of
      // keeping the last value.
      dict.Add(kv.Key, kv.Value);
    }
  }
  lex.consume(JSON_Lexer.Token.BRACE_RIGHT);

  return new JSON_Object(dict);
}

private static KeyValuePair<string, JSON_Value> parse_object_tuple(JSON_Lexer lex)
{
  string key;
  JSON_Value value;

  // Strict mode requires a string key; lenient mode also accepts a SYMBOL token, whose lexeme text
  // becomes the key.
  if (lex.is_rfc4627_strict())
    lex.expect(JSON_Lexer.Token.STRING);
  else
    lex.expect_any(JSON_Lexer.Token.STRING, JSON_Lexer.Token.SYMBOL);
  key = lex.get_lexeme();
  lex.advance();
  lex.consume(JSON_Lexer.Token.COLON);
  value = parse_value(lex);

  return new KeyValuePair<string, JSON_Value>(key, value);
}

private static JSON_Value parse_symbol(JSON_Lexer lex)
{
  JSON_Value result;

  // The lexer advances only after a match, so the error reports the unrecognized token itself.
  switch (lex.get_lexeme()) {
  case "true":
    result = new JSON_Boolean(true);
    break;
  case "false":
    result = new JSON_Boolean(false);
    break;
  case "null":
    result = new JSON_Null();
    break;
  default:
    throw lex.error("Unrecognized literal `" + lex.get_lexeme() + "'");
  }

  lex.advance();
  return result;
}

//------------------------------------------ Member variables -------------------

private JSON_Lexer lex;

//------------------------------------------ Constructors -----------------------

public JSON_Parser(TextReader input, string input_source, bool strict)
{
  lex = new JSON_Lexer(input, input_source, strict);
}

/// <summary>
/// The two-argument constructors default to strict mode, and the one-argument ones also pass a null
/// source name.
/// </summary>
public JSON_Parser(TextReader input, string input_source)
  : this(input, input_source, true)
{
}

public JSON_Parser(TextReader input)
  : this(input, null)
{
}

public JSON_Parser(string input, string input_source, bool strict)
  : this(new StringReader(input), input_source, strict)
{
}

public JSON_Parser(string input, string input_source)
  : this(input, input_source, true)
{
}

public JSON_Parser(string input)
  : this(input, null)
{
}

//------------------------------------------ Public instance methods ------------

public bool done()
{
  return lex.get_token() == JSON_Lexer.Token.EOF;
}

public void assert_done()
{
  lex.expect(JSON_Lexer.Token.EOF);
}

public bool is_rfc4627_strict()
{
  return lex.is_rfc4627_strict();
}

public void set_rfc4627_strict(bool x)
{
  lex.set_rfc4627_strict(x);
}

public JSON_Value[] parse_all() {
  List<JSON_Value> results = new List<JSON_Value>();
  // An empty input returns an empty array, and any incomplete value makes parse_value throw.
  while (!done())
    results.Add(parse_value(lex));
  return results.ToArray();
}

public JSON_Value parse()
{
  // Only one value is read, so call assert_done afterwards to reject trailing content.
  return parse_value(lex);
}

}

}
