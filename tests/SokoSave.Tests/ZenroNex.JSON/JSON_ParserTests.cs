/*
 * Tests JSON_Parser in strict and lenient modes, its conversion to native .NET values, error
 * reporting and culture-independent number handling. The parse helper also calls assert_done, so
 * trailing input counts as an error.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Threading;
using Xunit;
using ZenroNex.JSON;

namespace SokoSave.Tests.JSON
{
    public class JSON_ParserTests
    {
        static JSON_Value parse(string text, bool strict)
        {
            JSON_Parser p = new JSON_Parser(text, "test", strict);
            JSON_Value v = p.parse();
            // assert_done rejects input left after the value, such as "[1] 2".
            p.assert_done();
            return v;
        }

        [Fact]
        public void strict_parse_gives_typed_values_and_native_tree()
        {
            JSON_Object o = (JSON_Object)parse("{\"name\": \"a\\tb\\u0041\", \"n\": [1, -2, 3.5, 40000, 0.1], \"ok\": true, \"none\": null}", true);
            Hashtable native = (Hashtable)o.to_native();
            Assert.Equal("a\tbA", native["name"]);
            object[] n = (object[])native["n"];
            // Each number is expected to come back in a small type: 1 as byte, -2 as sbyte, 3.5 as
            // float, 40000 as ushort and 0.1 as double.
            Assert.Equal(new object[] { (byte)1, (sbyte)-2, 3.5f, (ushort)40000, 0.1 }, n);
            Assert.Equal(true, native["ok"]);
            Assert.Null(native["none"]);
            // Keys are case-sensitive.
            Assert.False(native.ContainsKey("Name"));
            JSON_Value[] values = ((JSON_Array)o.get_values()["n"]).get_values();
            // get_int truncates 3.5 to 3.
            Assert.Equal(3, ((JSON_Number)values[2]).get_int());
            Assert.Equal(-2L, ((JSON_Number)values[1]).get_long());
        }

        [Fact]
        public void empty_string_leaves_the_next_token_in_place()
        {
            // An empty string just before a comma, closing brace or bracket must not swallow that
            // token.
            Hashtable native = (Hashtable)parse("{\"a\": \"\", \"b\": [\"\"]}", true).to_native();
            Assert.Equal("", native["a"]);
            Assert.Equal(new object[] { "" }, (object[])native["b"]);
        }

        [Fact]
        public void lenient_mode_takes_comments_trailing_commas_bare_keys_joined_strings_and_plus()
        {
            // The lenient input has a leading comment, a bare key, a '+' sign, trailing commas and
            // two adjacent strings that are joined.
            string text = "// skin\n{ tiles: [ +1, 2, ], \"title\": \"Soko\" \"Save\", }";
            Hashtable native = (Hashtable)parse(text, false).to_native();
            Assert.Equal(new object[] { (byte)1, (byte)2 }, (object[])native["tiles"]);
            Assert.Equal("SokoSave", native["title"]);
        }

        [Theory]
        [InlineData("// c\n{}")]
        [InlineData("[1,]")]
        [InlineData("{\"a\":1,}")]
        [InlineData("{a:1}")]
        [InlineData("[+1]")]
        [InlineData("[\"a\" \"b\"]")]
        [InlineData("[tru]")]
        [InlineData("[1 2]")]
        [InlineData("[-]")]
        [InlineData("[\"\\q\"]")]
        [InlineData("[1] 2")]
        public void strict_mode_rejects_what_rfc4627_does_not_allow(string text)
        {
            // Each case is one lenient feature or malformed token: a comment, a trailing comma, a
            // bare key, a '+', adjacent strings, a misspelled literal, a missing comma, a lone
            // '-', an unknown escape, or a value after the end.
            Assert.Throws<JSON_Lexer.LexerException>(() => parse(text, true));
        }

        [Fact]
        public void error_names_source_and_line()
        {
            JSON_Lexer.LexerException e = Assert.Throws<JSON_Lexer.LexerException>(
                () => new JSON_Parser("{\n\"a\": @}", "skin.json").parse());
            Assert.Equal("skin.json", e.source);
            Assert.Equal(1, e.line);
            Assert.Contains("at line 2, column", e.Message);
            Assert.EndsWith("(skin.json)", e.Message);
        }

        [Fact]
        public void duplicate_key_throws_in_both_modes()
        {
            // A duplicate key raises ArgumentException, not LexerException, in either mode.
            Assert.Throws<ArgumentException>(() => parse("{\"a\":1,\"a\":2}", true));
            Assert.Throws<ArgumentException>(() => parse("{a:1,a:2}", false));
        }

        [Fact]
        public void parse_all_reads_values_back_to_back()
        {
            // Values separated only by whitespace are read one after another; whitespace alone
            // gives an empty array.
            JSON_Value[] all = new JSON_Parser("1 \"x\" [] {}").parse_all();
            Assert.Equal(4, all.Length);
            Assert.Empty(new JSON_Parser("  ").parse_all());
        }

        [Theory]
        [InlineData("12.75", 12)]
        [InlineData("3e2", 300)]
        [InlineData("-7", -7)]
        [InlineData("x", 0)]
        public void get_int_applies_the_exponent_and_truncates_the_fraction(string text, int expected)
        {
            // "3e2" applies the exponent to give 300, "12.75" truncates to 12, and text that is
            // not a number gives 0 without throwing.
            Assert.Equal(expected, new JSON_Number(text).get_int());
        }

        [Fact]
        public void numbers_keep_the_decimal_point_under_a_comma_culture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // de-DE uses a comma as its decimal separator. Formatting and parsing must still
                // use a point.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal("1.5", new JSON_Number(1.5).ToString());
                Assert.Equal(1.5, new JSON_Number("1.5").get_double());
                Assert.Equal(1.5m, new JSON_Number("1.5").get_decimal());
                Assert.Equal(new object[] { 1.5f }, (object[])parse("[1.5]", true).to_native());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void native_values_round_trip_through_the_factory_and_formatter()
        {
            Hashtable h = new Hashtable();
            h["list"] = new object[] { 1, "two", null, false };
            h["quote"] = "say \"hi\"\n";
            JSON_Value v = JSON_Value.to_json(h);
            // The argument 2 gives two-space indentation after each JSON_Formatter.NEWLINE.
            string formatted = new JSON_Formatter(2).format(v);
            Assert.Contains(JSON_Formatter.NEWLINE + "  ", formatted);
            Hashtable back = (Hashtable)new JSON_Parser(formatted).parse().to_native();
            Assert.Equal("say \"hi\"\n", back["quote"]);
            // The int 1 goes out and comes back as byte, following the same narrowing seen in the
            // strict parse test.
            Assert.Equal(new object[] { (byte)1, "two", null, false }, (object[])back["list"]);
            // format also takes raw text, which it parses first, so incomplete JSON throws.
            Assert.Throws<JSON_Lexer.LexerException>(() => new JSON_Formatter().format("[1,"));
        }
    }
}
