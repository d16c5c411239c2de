using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Collections.Generic;

namespace ZenroNex.JSON {
	/// <summary>
	/// Lexes a provided string into JSON tokens using a TextReader input procedure.
	/// </summary>
	public class JSON_Lexer {
		/// <summary>
		/// Exception containing error information in the event that a lexing error occurs.
		/// </summary>
		public class LexerException : ApplicationException {
			private int _line;
			private int _column;
			private string _source;

			public int line { get { return _line; } }
			public int column { get { return _column; } }
			public string source { get { return _source; } }

			public LexerException (string msg, int line, int col, string source)
				: base (msg + compose (line, col, source))
			{
				_line = line;
				_column = col;
				_source = source;
			}

			public LexerException (string msg, int line, int col)
				: this (msg, line, col, null)
			{
			}

			/// <summary>
			/// Positions are stored zero-based and shown one-based.
			/// </summary>
			private static string compose (int line, int col, string source)
			{
				return " at line " + (line + 1)
					   + ", column " + (col + 1)
					   + (source != null ? " (" + source + ")" : string.Empty);
			}
		}

		/// <summary>
		/// An enumerated type containing all possible tokens which JSON_Lexer can return upon
		/// calls to JSON_Lexer.get_token and JSON_Lexer.advance.
		/// </summary>
		public enum Token { BRACKET_LEFT, BRACKET_RIGHT, BRACE_LEFT, BRACE_RIGHT, COMMA, COLON,
							/// <summary>
							/// Order must match TOKEN_NAME, which describe indexes by the enum
							/// value.
							/// </summary>
							NUMBER, STRING, SYMBOL, EOF };

		private static readonly string[] TOKEN_NAME = {
			"'['", "']'", "'{'", "'}'", "','", "':'", "number", "string", "symbol", "end-of-input"
		};

		private TextReader input;
		private string input_source;
		
		private bool strict;

		private int pushback;
		private Token token;
		private StringBuilder lexeme;
		private int line_number;
		private int column;
		private char terminator;


		/// <summary>
		/// Initializes a lexer with an input stream, source description, and strictness information.
		/// </summary>
		/// <param name="input">A <see cref="TextReader" /></param>
		/// <param name="input_source">A string containing a description of the source of the input (used for debugging).</param>
		/// <param name="strict">Whether or not the lexer should make assumptions for the sake of being lenient</param>
		public JSON_Lexer (TextReader input, string input_source, bool strict)
		{
			this.input = input;
			this.input_source = input_source;

			this.strict = strict;

			// Int32.MinValue marks an empty pushback slot, since -1 already means end of input.
			this.pushback = Int32.MinValue;
			this.lexeme = new StringBuilder ();
			this.line_number = 0;
			this.column = 0;
			this.terminator = '\0';

			// Reads the first token at once, so get_token is valid right after construction.
			this.advance ();
		}


		/// <summary>
		/// Initializes a lexer with an input stream and source descripton, but not strictness constraints.
		/// </summary>
		/// <param name="input">A <see cref="TextReader" /></param>
		/// <param name="input_source">A string containing a description of the source of the input (used for debugging).</param>
		/// <see cref="JSON_Lexer(TextReader, string, bool)"/>
		public JSON_Lexer (TextReader input, string input_source)
			: this (input, input_source, false)
		{
		}


		/// <summary>
		/// Initializes a lexer with an input stream but not source description or strictness constraints.
		/// </summary>
		/// <param name="input">A <see cref="TextReader" /></param>
		/// <see cref="JSON_Lexer(TextReader, string, bool)"/>
		public JSON_Lexer (TextReader input)
			: this (input, null)
		{
		}


		/// <summary>
		/// Returns whether or not this lexer should follow strict parsing rules.
		/// </summary>
		public bool is_rfc4627_strict () 
		{
			return this.strict;
		}


		/// <summary>
		/// Sets this lexer's strictness according to the value provided.
		/// </summary>
		/// <param name="x">Whether this reader should be strict.</param>
		public void set_rfc4627_strict (bool x)
		{
			this.strict = x;
		}


		/// <summary>
		/// Returns the current token of this lexer.
		/// </summary>
		/// <returns>The current token.</returns>
		public Token get_token ()
		{
			return this.token;
		}


		/// <summary>
		/// Gets the bytes consumed corresponding to the latest token returned from this lexer.
		/// </summary>
		/// <returns>String containing bytes consumed that came from the input stream.</returns>
		public string get_lexeme ()
		{
			return this.lexeme.ToString ();
		}


		/// <summary>
		/// Gets the current line number of this lexer.
		/// </summary>
		/// <returns>The current line number.</returns>
		public int get_line_number ()
		{
			return this.line_number;
		}


		/// <summary>
		/// Gets the current column number of this lexer.
		/// </summary>
		/// <returns>The current column number.</returns>
		public int get_column () {
			return this.column;
		}

		/// <summary>
		/// Gets a string containing the name of the specified token
		/// as it appears in JSON code.
		/// </summary>
		/// <returns>The name of the given token (e.g., if the token is <see cref="ZenroNex.JSON.JSON_Lexer.Token.BRACE_LEFT"/>, 
		/// the return value would be the string <c>'{'</c>).</returns>
		/// <param name="x">The token type to get the name for.</param>
		public static string describe (Token x)
		{
			return TOKEN_NAME [(int) x];
		}

		// direct character access
		// ----------

		private int peek_char ()
		{
			// Only one character can be pushed back; a second push replaces the first.
			if (this.pushback != Int32.MinValue) {
				return this.pushback;
			} else {
				return this.input.Peek ();
			}
		}

		private int read_char ()
		{
			int c;

			if (this.pushback != Int32.MinValue) {
				c = this.pushback;
				this.pushback = Int32.MinValue;
			} else {
				c = input.Read ();
				// A pushed-back character does not move the column again, since it was already
				// counted.
				if (c != -1) this.column++;
			}

			return c;
		}

		private void push_back_char (int c) 
		{
			this.pushback = c;
		}

		private void skip_white ()
		{
			while (true)
			{
				int c = this.peek_char ();
				if (c != -1 && char.IsWhiteSpace ((char) c))
				{
					this.check_terminator ((char) this.read_char ());
					continue;
				}

				// Only "//" line comments are skipped, and only when not strict.
				if (this.strict || c == -1 || c != '/')
				{
					break;
				}

				char cc = (char) this.read_char ();
				// A lone slash is pushed back so advance reports it as an unrecognized character.
				if ((c = this.peek_char ()) == -1 || c != '/')
				{
					this.push_back_char (cc);
					break;
				}

				// Reads until a line terminator resets column to zero or input ends.
				do {
					this.check_terminator ((char) this.read_char ());
				} while (this.peek_char () != -1 && this.column > 0);
			}
		}

		private void check_terminator (char c)
		{
			if (c == '\r')
			{
				// CR counts a line; an LF right after it does not, so CRLF counts once.
				this.line_number++;
				this.column = 0;
				this.terminator = c;
			} else if (c == '\n') {
				if (this.terminator != '\r') {
					this.line_number++;
				}
				this.column = 0;
				this.terminator = c;
			} else {
				this.terminator = '\0';
			}
		}

		// scanning
		// ----------

		private static bool is_symbol_start_char (char c)
		{
			return c == '_' || char.IsLetter (c);
		}

		private static bool is_symbol_char (char c)
		{
			return c == '_' || char.IsLetterOrDigit (c);
		}

		private Token scan_symbol ()
		{
			while (this.peek_char () != -1 && is_symbol_char ((char) this.peek_char ()))
			{
				this.lexeme.Append ((char) this.read_char ());
			}

			return Token.SYMBOL;
		}

		private Token scan_string ()
		{
			int next;
			do
			{
				// In lenient mode this loop also joins adjacent literals, e.g. "ab" "cd" lexes as
				// "abcd".
				this.read_char (); // skip opening quote

				while ((next = this.peek_char ()) != -1)
				{
					char c = (char) this.read_char ();
					if (c == '\"')
					{
						break;
					} else if (c == '\\') {
						this.scan_escape ();
					} else {
						this.lexeme.Append (c);
					}
				}
				if (next == -1)
				{
					throw this.error ("Unexpected end-of-input in string literal");
				}

				// Strict mode reads exactly one literal and never joins.
				if (this.strict)
					break;

				// Skipping whitespace and comments here lets joined literals span lines.
				this.skip_white ();
				next = this.peek_char ();
			} while (next != -1 && ((char) next) == '"');

			return Token.STRING;
		}

		private void scan_escape ()
		{
			int c = this.read_char ();
			if (c == -1)
			{
				throw this.error ("Unexpected end-of-string after escape `\\'");
			}

			char escchar;
			switch ((char) c)
			{
				case '"': escchar = '"'; break;
				case '\\': escchar = '\\'; break;
				case '/': escchar = '/'; break;
				case 'b': escchar = '\b'; break;
				case 'f': escchar = '\f'; break;
				case 'n': escchar = '\n'; break;
				case 'r': escchar = '\r'; break;
				case 't': escchar = '\t'; break;
				case 'u': escchar = this.scan_escape_unicode (); break;
				default:
					throw this.error ("Unrecognized string escape sequence `\\" + (char) c + "'");
			}
			this.lexeme.Append (escchar);
		}

		private char scan_escape_unicode ()
		{
			char[] seq = new char[4];
			for (int i = 0; i < seq.Length; i++)
			{
				int c = this.read_char ();
				if (c == -1)
				{
					throw this.error ("Unexpected end-of-string in `\\uXXXX' escape");
				}
				seq [i] = (char) c;
			}
			try
			{
				// The four characters are parsed as hex; the resulting code unit is stored as is.
				return (char) Int32.Parse (new string (seq), NumberStyles.HexNumber);
			} catch (Exception) {
				throw this.error ("Malformed Unicode \\uXXXX character escape");
			}
		}

		private bool is_number_start_char (char c)
		{
			return c == '-'
				   || (!strict && c == '+')
				   || char.IsDigit (c);
		}

		/// <summary>
		/// Scans sign, integer part, fraction and exponent, then checks the text parses as a
		/// number.
		/// </summary>
		private Token scan_number ()
		{
			int next = this.peek_char ();
			if (next == '-')
			{
				this.lexeme.Append ((char)this.read_char ());
			} else if (!this.strict && next == '+') {
				// A lenient leading plus is dropped from the lexeme, so "+5" becomes "5".
				this.read_char ();
			}

			if ((next = this.peek_char ()) != -1)
			{
				// A leading zero stops the integer part, so "012" lexes as "0" followed by another
				// number.
				if (next == '0')
				{
					this.lexeme.Append ((char)this.read_char ());
				} else {
					while ((next = this.peek_char ()) != -1 && char.IsDigit ((char)next))
					{
						this.lexeme.Append ((char)this.read_char ());
					}
				}

				if ((next = this.peek_char ()) != -1 && next == '.')
				{
					this.lexeme.Append ((char)this.read_char ());
					while ((next = this.peek_char ()) != -1 && char.IsDigit ((char)next))
					{
						this.lexeme.Append ((char)this.read_char ());
					}
				}

				// The && binds tighter than ||, so this is true whenever next is 'E', including
				// after the -1 check.
				if ((next = this.peek_char ()) != -1
					 && next == 'e' || next == 'E')
				{
					this.lexeme.Append ((char)this.read_char ());
					if ((next = this.peek_char ()) != -1 && (next == '+' || next == '-')) {
						this.lexeme.Append ((char)this.read_char ());
					}
					while ((next = this.peek_char ()) != -1 && char.IsDigit ((char)next))
					{
						this.lexeme.Append ((char)this.read_char ());
					}
				}
			}

			double d;
			decimal de;
			string l = this.lexeme.ToString ();
			// A lone "-" or "1e" fails both parses and raises an error here.
			if (!JSON_Util.parse (l, out d) && !JSON_Util.parse (l, out de)) {
				throw this.error ("Malformed number `" + l + "'");
			}

			return Token.NUMBER;
		}


		/// <summary>
		/// Advances through the lexer's input stream and returns the next token.
		/// </summary>
		/// <returns>The new current token, which is also available via <see cref="ZenroNex.JSON.JSON_Lexer.get_token"/>.</returns>
		public Token advance ()
		{
			this.skip_white ();
			// Cleared after skipping whitespace so each token starts an empty lexeme.
			this.lexeme.Length = 0;
			int next;
			if ((next = this.peek_char ()) == -1)
			{
				this.token = Token.EOF;
			} else {
				char c = (char)next;
				switch (c)
				{
					case ',': token = Token.COMMA; break;
					case '"': token = this.scan_string (); break;
					case '[': token = Token.BRACKET_LEFT; break;
					case ']': token = Token.BRACKET_RIGHT; break;
					case '{': token = Token.BRACE_LEFT; break;
					case '}': token = Token.BRACE_RIGHT; break;
					case ':': token = Token.COLON; break;
					default:
						if (is_symbol_start_char (c)) {
							token = this.scan_symbol ();
						} else if (this.is_number_start_char (c)) {
							token = this.scan_number ();
						} else {
							throw this.error ("Unrecognized character `" + c + "'");
						}
						break;
				}

				// Single-character tokens put nothing in the lexeme, so the character is consumed
				// here; scanned tokens have already consumed theirs, an empty string literal too.
				if (this.lexeme.Length == 0 && token != Token.STRING) {
					this.lexeme.Append ((char)this.read_char ());
				}
			}

			return this.token;
		}


		/// <summary>
		/// Consumes the specified token, resulting in an assertion error if
		/// it is not allowed by the current state.
		/// </summary>
		/// <param name="token">The token (per <see cref="ZenroNex.JSON.JSON_Lexer.Token"/>).</param>
		/// <exception cref="ZenroNex.JSON.JSON_Lexer.LexerException">If the token being consumed does not appear in the input stream.</exception>
		public void consume (Token token)
		{
			this.expect (token);
			// Validate before advancing so the error reports the unexpected token's position.
			this.advance ();
		}


		/// <summary>
		/// Expects the given token type and throws an exception if the token is not of that type.
		/// </summary>
		/// <param name="token">A token type.</param>
		/// <exception cref="ZenroNex.JSON.JSON_Lexer.LexerException">If the given token is not the current token type.</exception>
		public void expect (Token token) {
			if (token != this.get_token ())
				throw this.expected (token);
		}


		/// <summary>
		/// Expects that one in the given collection of token types matches the current token type.
		/// </summary>
		/// <param name="tokens">List of possible token types.</param>
		/// <exception cref="ZenroNex.JSON.JSON_Lexer.LexerException">If none of the given tokens match the current token type.</exception>
		public void expect_any (IEnumerable<Token> tokens)
		{
			foreach (Token token in tokens) 
			{
				if (this.token == token)
					return;
			}
			throw this.expected_any (tokens);
		}


		/// <summary>
		/// Expects that one in the given list of token types matches the current token type.
		/// </summary>
		/// <param name="tokens">List of possible token types.</param>
		/// <exception cref="ZenroNex.JSON.JSON_Lexer.LexerException">If none of the given tokens match the current token type.</exception>
		public void expect_any (params Token[] tokens)
		{
			this.expect_any ((IEnumerable<Token>)tokens);
		}

		/// <summary>
		/// Generates a <see cref="ZenroNex.JSON.JSON_Lexer.LexerException"/> containing
		/// a message about which token was expected.
		/// </summary>
		public LexerException expected_any (IEnumerable<Token> tokens)
		{
			string delim = ", ";
			StringBuilder s = new StringBuilder ();
			s.Append ("one of ");
			foreach (Token token in tokens) 
			{
				s.Append (describe (token)).Append (delim);
			}
			// Removes the trailing separator; an empty token list would make this length negative
			// and throw.
			s.Length -= delim.Length;
			return this.expected (s.ToString ());
		}

		/// <summary>
		/// Generates a <see cref="ZenroNex.JSON.JSON_Lexer.LexerException"/> containing
		/// a message about which token was expected.
		/// </summary>
		/// <returns>Exception containing message about problem being generated</returns>
		public LexerException expected (Token t)
		{
			return this.expected (describe (t));
		}

		/// <summary>
		/// Generates a <see cref="ZenroNex.JSON.JSON_Lexer.LexerException"/> containing
		/// a message about which token was expected.
		/// </summary>
		/// <returns>Exception containing message about problem being generated</returns>
		public LexerException expected (string msg)
		{
			return this.error ("Expected " + msg + " but found " + describe (this.get_token ()));
		}

		/// <summary>
		/// Generates a <see cref="ZenroNex.JSON.JSON_Lexer.LexerException"/> containing
		/// a message about the error, including the line number and the column number.
		/// </summary>
		/// <returns>Exception containing message about problem being generated</returns>
		public LexerException error (string msg)
		{
			return new LexerException (msg, this.line_number, this.column, this.input_source);
		}
	}
}
