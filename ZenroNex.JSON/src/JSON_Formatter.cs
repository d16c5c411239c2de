using System;
using System.IO;
using System.Collections.Generic;

namespace ZenroNex.JSON {
	/// <summary>
	/// A utility for formatting JSON strings properly and with predictable indentation.
	/// </summary>
	public class JSON_Formatter {
		/// <summary>
		/// A newline consists of one U+000A or U+000D (or one of the two, U+000D first)
		/// </summary>
		public static readonly string NEWLINE = "\r\n";

		/// <summary>
		/// Used when no indent size is given; an indent is that many spaces per nesting level.
		/// </summary>
		public const int DEFAULT_INDENT_SIZE = 4;

		private string indent;

		/// <summary>
		/// Gets or sets the size of an indent in this JSON formatter (in spaces).
		/// </summary>
		public int indent_size {
			get { return this.indent.Length; }
			// A negative size makes the string constructor throw.
			set { this.indent = new string(' ', value); }
		}

		/// <summary>
		/// Creates a new formatter with the default indent size (four spaces).
		/// </summary>
		public JSON_Formatter () : this (DEFAULT_INDENT_SIZE) { }

		/// <summary>
		/// Creates a new formatter with the specified indent size.
		/// </summary>
		/// <param name="indent_size">The initial size of an indent.</param>
		public JSON_Formatter (int indent_size)
		{
			this.indent_size = indent_size;
		}

		public string format (string s)
		{
			// Input is parsed first so only valid JSON reaches the formatter; the tree is then
			// serialized and re-lexed.
			return this.format (new JSON_Parser (s).parse ());
		}

		/// <summary>
		/// Formats the given JSON value.
		/// </summary>
		public string format (JSON_Value root)
		{
			// Re-lexing the serialized text normalizes spacing and escapes before lines are built.
			using (TextReader tr = new StringReader (root.ToString ()))
			{
				JSON_Lexer lexer = new JSON_Lexer (tr);
				string[] lines = this.parse (lexer);
				// Rejects trailing content after the top-level value.
				lexer.expect (JSON_Lexer.Token.EOF);

				return String.Join (NEWLINE, lines);
			}
		}

		/// <summary>
		/// Each value yields one or more lines; containers with several children span multiple
		/// lines.
		/// </summary>
		public string[] parse (JSON_Lexer lex)
		{
			switch (lex.get_token ())
			{
				case JSON_Lexer.Token.BRACKET_LEFT:
					return this.parse_array (lex);
				case JSON_Lexer.Token.BRACE_LEFT:
					return this.parse_object (lex);
				case JSON_Lexer.Token.NUMBER:
					{
						string s = lex.get_lexeme();
						lex.advance();
						return new[] { s };
					}
				case JSON_Lexer.Token.STRING:
					{
						// The lexeme holds unescaped text, so it is re-escaped and re-quoted for
						// output.
						string s = JSON_String.ToString (lex.get_lexeme());
						lex.advance();
						return new[] { s };
					}
				case JSON_Lexer.Token.SYMBOL:
					{
						// Symbols such as true, false and null pass through exactly as read.
						string s = lex.get_lexeme();
						lex.advance();
						return new[] { s };
					}
				default:
					throw lex.expected ("'[', '{', 'true', 'false', 'null', number, or string");
			}
		}

		private string[] parse_array (JSON_Lexer lex)
		{
			List<string> lines = new List<string> ();

			string c_open = lex.get_lexeme();
			lex.consume (JSON_Lexer.Token.BRACKET_LEFT);

			// Stops at the closing bracket, so a trailing comma before it is accepted.
			while (lex.get_token() != JSON_Lexer.Token.BRACKET_RIGHT)
			{
				lines.AddRange (this.parse (lex));
				parse_optional_comma (lex, lines);
			}

			string c_close = lex.get_lexeme();
			lex.consume (JSON_Lexer.Token.BRACKET_RIGHT);

			return this.format_collection (c_open, c_close, lines.ToArray ());
		}

		private string[] parse_object (JSON_Lexer lex)
		{
			List<string> lines = new List<string> ();

			string c_open = lex.get_lexeme();
			lex.consume (JSON_Lexer.Token.BRACE_LEFT);

			while (lex.get_token() != JSON_Lexer.Token.BRACE_RIGHT)
			{
				// Keys are re-escaped like string values.
				string key = JSON_String.ToString (lex.get_lexeme());
				lex.consume (JSON_Lexer.Token.STRING);
				string colon = lex.get_lexeme();
				lex.consume (JSON_Lexer.Token.COLON);
				string[] value = this.parse (lex);

				// The key and colon go on the first line of the value so multi-line values start
				// beside their key.
				value [0] = key + ' ' + colon + ' ' + value [0];

				lines.AddRange (value);
				parse_optional_comma (lex, lines);
			}

			string c_close = lex.get_lexeme();
			lex.consume (JSON_Lexer.Token.BRACE_RIGHT);

			return this.format_collection (c_open, c_close, lines.ToArray ());
		}

		private static void parse_optional_comma(JSON_Lexer lex, List<string> lines)
		{
			if (lex.get_token() == JSON_Lexer.Token.COMMA)
			{
				// The comma attaches to the last emitted line, which is the closing line of a
				// multi-line value.
				int idx = lines.Count - 1;
				lines[idx] = lines[idx] + lex.get_lexeme();
				lex.advance();
			}
		}

		/// <summary>
		/// Zero children gives "[]", one gives "[ x ]" on one line, more get one indented line
		/// each.
		/// </summary>
		private string[] format_collection (string c_open, string c_close, string[] input)
		{
			List<string> output = new List<string> ();

			if (input.Length == 0) {
				output.Add (c_open + c_close);
			} else if (input.Length == 1) {
				// A single child that spans several lines is also merged here, its inner lines
				// stay un-indented relative to the braces.
				output.Add (c_open + ' ' + input [0] + ' ' + c_close);
			} else {
				output.Add (c_open);

				foreach (string line in input) {
					// Every nested line gains one indent, so depth accumulates as collections are
					// wrapped outward.
					output.Add (this.indent + line);
				}

				output.Add (c_close);
			}

			return output.ToArray ();
		}
	}
}
