/*
 * Holds the text of one puzzle entry, split into a Header of lines placed ahead of the entry and
 * the entry's own lines, and derives from that text the board lines, metadata, properties, name
 * and geometry. Macros written as <#name#/> are expanded from the header's macro assignments and
 * properties when cooked lines are requested, while the board is cut from the raw entry lines.
 * Properties, the board range and the name sit in CacheVar fields built from extractor methods;
 * the other views are rebuilt on each read. Lookups try the entry's properties before the
 * header's, and geometry falls back to the header's. The static classify and token_char methods
 * map between board or move characters and CellMask or Direction values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using ZenroNex.Core;

namespace SokoSave.Core
{
    public class PuzzleSource
    {
        /// <summary>
        /// A board is the first run of at least three consecutive board lines, or the whole entry
        /// when every line is a board line. A board line needs at least one character after
        /// trimming.
        /// </summary>
        public const int MIN_PUZZLE_LINES = 3;
        public const int MIN_PUZZLE_COLS  = 1;

        // {{{ location

        private VirtualPath _path;

        public VirtualPath path { get { return  _path; } }

        // }}}
        // {{{ source lines ('cooked', 'raw', etc.)

        private Header header;

        // source lines from the puzzle body--excludes header material such as #/> sequences
        private string[] _lines;

        // this could include stuff besides the puzzle body--pre-processed (e.g. #/> macro expansion has been applied)
        public string[] lines { get { return get_cooked_lines(true); } }

        /// <summary>
        /// Only the entry's lines, with macros expanded.
        /// </summary>
        public string[] lines_sans_header { get { return get_cooked_lines(false); } }

        // the untouched source lines (i.e. #/> stuff is really just '#', macros are unevaluated, etc.) {{{
        public string[] lines_raw { get {
            // Header lines here include the hidden comment and macro-assignment lines that lines
            // leaves out.
            return ListUtil.concat(header.lines_raw, _lines);
        } }

        // }}}
        // }}}
        // {{{ meta_data

        public string[] meta_data                { get { return extract_meta_data(lines, true); } }
        public string[] meta_data_sans_properties { get { return extract_meta_data(lines, false); } }

        // }}}
        // {{{ puzzle

        private CacheVar<Range> puzzle_range;

        /// <summary>
        /// Null when no board is found; otherwise each read returns a new copy of the raw,
        /// unexpanded board lines.
        /// </summary>
        public string[] puzzle { get { return extract_puzzle(); } }

        // }}}
        // {{{ name

        private CacheVar<string> _name;

        public string name { get { return _name.value; } }

        // }}}
        // {{{ author/website/description conveniences

        public string author { get { return find(AUTHOR_KEYS); } }
        public string contact { get { return find(CONTACT_KEYS); } }
        public string website { get { return find(WEBSITE_KEYS); } }
        public string description { get { return find(DESC_KEYS); } }

        // }}}
        // {{{ geometry

        public PuzzleStyle geometry { get { return compute_geometry(); } }

        // }}}
        // {{{ properties

        private CacheVar<Dictionary<string, string>> _properties;

        /// <summary>
        /// Builds a new case-insensitive dictionary on every read, merging the header properties
        /// and then the entry's own.
        /// </summary>
        public Dictionary<string, string> properties {
            get {
                var props = Util.create_property_dict();
                DictUtil.merge(props, header.properties);
                DictUtil.merge(props, _properties.value);

                return props;
            }
        }

        // }}}

        public static readonly string PUZZLE_CHARS = "# \u00A0.$*@+_-obBpP"; // NB: 0xA0 -- NBSP, == 160
        public static readonly string MOVE_CHARS   = "uUrRdDlLnNeEsSwW{}[]()";

        public static readonly string[] AUTHOR_KEYS = { "author", "creator", "authormail", "authorpage" };
        public static readonly string[] CONTACT_KEYS = { "email", "e-mail", "contact", "url", "uri", "homepage", "web", "website", "authormail", "authorpage" };
        public static readonly string[] WEBSITE_KEYS = { "url", "uri", "homepage", "web", "website", "authorpage" };
        public static readonly string[] DESC_KEYS = { "description", "desc", "comment" };
        public static readonly string[] NAME_KEYS = { "name", "title" };

        public PuzzleSource(VirtualPath srcpath, Header header, string[] srclines)
        {
            this._path    = srcpath;
            this.header   = header;
            this._lines   = srclines;

            // Nothing is parsed here; each CacheVar is handed the method that extracts its value.
            this._properties = new CacheVar<Dictionary<string, string>>(extract_properties);
            this.puzzle_range = new CacheVar<Range>(extract_puzzle_range);
            this._name = new CacheVar<string>(extract_name);
        }

        /// <summary>
        /// Tries the entry properties first, then the header's. Keys compare without case because
        /// both dictionaries come from create_property_dict. Returns null when neither has the key.
        /// </summary>
        public string find(string key)
        {
            string val = Util.find(key, _properties.value);
            if (val == null)
                val = Util.find(key, header.properties);

            return val;
        }

        /// <summary>
        /// Every key is tried in the entry before any key in the header, so an entry "title" wins
        /// over a header "name" for NAME_KEYS. Within one dictionary, the first listed key present
        /// wins.
        /// </summary>
        public string find(IEnumerable<string> keys)
        {
            string val = Util.find(keys, _properties.value);
            if (val == null)
                val = Util.find(keys, header.properties);

            return val;
        }

        public class Header
        {
            /// <summary>
            /// A header line that starts with this after strip_line is hidden from lines.
            /// </summary>
            public static readonly string COMMENT_INTRODUCER = "::";

            private string[] _lines_raw;

            public string[] lines { get { return extract_visible_lines(); } }
            public string[] lines_raw { get { return _lines_raw; } }

            public Dictionary<string, string> properties { get { return _properties.value; } }

            public PuzzleStyle geometry { get { return compute_geometry(); } }

            private CacheVar<Dictionary<string, string>> _properties;
            private Dictionary<string, string> macros;
            private System.Collections.BitArray hidden_lines;

            public Header(string[] lines)
            {
                this._lines_raw = lines;

                // Header properties are parsed from all the raw lines, hidden ones included.
                this._properties   = new CacheVar<Dictionary<string, string>>(() => Util.extract_properties(_lines_raw));
                this.macros = Util.create_property_dict();

                // compute_hidden fills macros as it scans, so macros are complete once the
                // constructor returns.
                this.hidden_lines = compute_hidden(_lines_raw, macros);
            }

            /// <summary>
            /// strip_line removes leading whitespace, ';', '&gt;' and '//' first, so "  ; ::note"
            /// counts as a comment. When nothing is hidden the method returns null instead of an
            /// all-clear array, and extract_visible_lines checks for that.
            /// </summary>
            private static System.Collections.BitArray compute_hidden(string[] src, Dictionary<string, string> macros)
            {
                bool any_hidden = false;

                int count = src.Length;
                var hidden = new System.Collections.BitArray(count);
                
                for (int i = 0; i < count; i++) {
                    string s = Util.strip_line(src[i]);
                    bool is_hidden = s.StartsWith(COMMENT_INTRODUCER) || parse_macro_assignment(s, macros);

                    hidden[i] = is_hidden;
                    any_hidden |= is_hidden;
                }

                return any_hidden ? hidden : null;
            }

            /// <summary>
            /// Example: "size = 10" defines size as 10. "a=b=c" is not an assignment unless a
            /// literal backslash-n follows the first '=', and a line opening with a quote is never
            /// one. A later assignment to the same name replaces the earlier one, and since the
            /// dictionary ignores case, SIZE and size are one macro.
            /// </summary>
            private static bool parse_macro_assignment(string s, Dictionary<string, string> macros)
            {
                bool ret = false;

                // not quoted and not empty?
                if (s.Length > 0 && s[0] != '\'' && s[0] != '`' && s[0] != '"') {
                    // '=' first?
                    int eq = s.IndexOf('=');
                    // eq >= 1 keeps the name non-empty, and because s is already stripped, the
                    // name begins with a non-space character.
                    if (eq >= 1) {
                        // no other '=' in line, or escape sequences present?
                        if (s.IndexOf('=', eq + 1) < 0 || s.IndexOf("\\n", eq + 1) >= 0) {
                            // => macro assignment!
                            string macname = s.Substring(0, eq).Trim();
                            string macval  = s.Substring(eq + 1).Trim();

                            macros[macname] = macval;

                            ret = true;
                        }
                    }
                }

                return ret;
            }

            /// <summary>
            /// Returns the raw array itself, not a copy, when nothing is hidden.
            /// </summary>
            private string[] extract_visible_lines()
            {
                if (hidden_lines == null)
                    return _lines_raw;

                var visible = new List<string>();

                for (int i = 0; i < _lines_raw.Length; i++) {
                    if (hidden_lines[i] == false)
                        visible.Add(_lines_raw[i]);
                }

                return visible.ToArray();
            }

            /// <summary>
            /// A literal backslash-n in an expanded line splits it into separate lines. The macro
            /// pattern is lazy, so "&lt;#a#/&gt;&lt;#b#/&gt;" yields two matches.
            /// </summary>
            private static readonly Regex split_regex = new Regex(@"\\n");

            // matches macro sequences such as: <#foo#/>
            private static readonly Regex macro_regex = new Regex(@"<#(?'macroname'.+?)#/>");

            /// <summary>
            /// Returns src untouched when there are no macros and no header properties, so a
            /// backslash-n is then not split either. Example: with macro greet set to Hi,
            /// backslash-n, there, the line "&lt;#greet#/&gt;" becomes the two lines "Hi" and
            /// "there".
            /// </summary>
            public string[] expand_macros(string[] src)
            {
                if (macros.Count == 0 && properties.Count == 0)
                    return src;

                var ret = new List<string>(src.Length);
                foreach (string line in src)
                    ret.AddRange(split_regex.Split(macro_regex.Replace(line, macro_expander)));

                return ret.ToArray();
            }

            /// <summary>
            /// An unknown name comes back bare, e.g. "&lt;#foo#/&gt;" becomes "foo"; both lookups
            /// ignore case.
            /// </summary>
            private string macro_expander(Match m)
            {
                string name = m.Groups["macroname"].Value;
                string repl = null;

                // First look in macros, then in properties, then give up, returning macro name unchanged.
                return macros.TryGetValue(name, out repl)
                    ? repl
                    : properties.TryGetValue(name, out repl)
                      ? repl
                      : name;
            }

            /// <summary>
            /// A geometry property wins. Failing that, a macro under a geometry key, such as game =
            /// hexoban, is used, with SOKOBAN as the default.
            /// </summary>
            private PuzzleStyle compute_geometry()
            {
                var style = Util.find_puzzle_geometry(properties, PuzzleStyle.UNKNOWN);

                return  (style == PuzzleStyle.UNKNOWN)
                    ? Util.find_puzzle_geometry(macros, PuzzleStyle.SOKOBAN)
                    : style;
            }
        }

        /// <summary>
        /// Off-goal box and pusher tokens carry EMPTY and on-goal ones carry GOAL. Any other
        /// whitespace, NBSP included, is floor, and any other character is UNKNOWN.
        /// </summary>
        public static CellMask classify_puzzle_token(char x)
        {
            switch (x) {
            case '#':                       return CellMask.WALL;
            case '_':  case '-':            return CellMask.EMPTY;
            case 'o':  case '.':            return CellMask.GOAL;
            case 'b':  case '$':            return CellMask.BOX_OFF_GOAL;
            case 'B':  case '*':            return CellMask.BOX_ON_GOAL;
            case 'p':  case '@':            return CellMask.PUSHER_OFF_GOAL;
            case 'P':  case '+':            return CellMask.PUSHER_ON_GOAL;

            default: 
              return Char.IsWhiteSpace(x) ? CellMask.EMPTY : CellMask.UNKNOWN;
            }
        }

        /// <summary>
        /// is_push is taken from the case before the letter is checked, so 'D' gives down with a
        /// push, and a non-letter gives illegal with is_push false.
        /// </summary>
        public static Direction classify_movement_token(char x, out bool is_push)
        {
            is_push = Char.IsUpper(x);
            switch (Char.ToLower(x, CultureInfo.InvariantCulture)) {
            case 'u':  return Direction.up;
            case 'n':  return Direction.north;
            case 'r':  return Direction.right;
            case 'e':  return Direction.east;
            case 'd':  return Direction.down;
            case 's':  return Direction.south;
            case 'l':  return Direction.left;
            case 'w':  return Direction.west;

            default:
              return Direction.illegal;
            }
        }

        public static Direction classify_movement_token(char x)
        {
            bool ignore;
            return classify_movement_token(x, out ignore);
        }

        /// <summary>
        /// Walls are tested first, so direction bits on a wall are ignored, and each composite test
        /// needs both of its bits; e.g. BOX|GOAL|SELECTED gives '*'. UNKNOWN and plain floor both
        /// give a space.
        /// </summary>
        public static char puzzle_token_char(CellMask x)
        {
            if ((x & CellMask.WALL) == CellMask.WALL)                return '#';
            else if ((x & CellMask.BOX_ON_GOAL) == CellMask.BOX_ON_GOAL)    return '*';
            else if ((x & CellMask.BOX_OFF_GOAL) == CellMask.BOX_OFF_GOAL)   return '$';
            else if ((x & CellMask.PUSHER_ON_GOAL) == CellMask.PUSHER_ON_GOAL)   return '+';
            else if ((x & CellMask.PUSHER_OFF_GOAL) == CellMask.PUSHER_OFF_GOAL)  return '@';
            else if ((x & CellMask.GOAL) == CellMask.GOAL)                return '.';
            else if ((x & CellMask.EMPTY) == CellMask.EMPTY)               return ' ';
            else                                            return ' ';
        }

        /// <summary>
        /// A direction outside the eight named ones gives char 0, which ToUpper leaves unchanged; a
        /// push down gives 'D'.
        /// </summary>
        public static char movement_token_char(Direction x, bool is_push)
        {
            char c;

            switch (x.dir) {
            case Direction.D.UP:     c = 'u';  break;
            case Direction.D.NORTH:  c = 'n';  break;
            case Direction.D.RIGHT:  c = 'r';  break;
            case Direction.D.EAST:   c = 'e';  break;
            case Direction.D.DOWN:   c = 'd';  break;
            case Direction.D.SOUTH:  c = 's';  break;
            case Direction.D.LEFT:   c = 'l';  break;
            case Direction.D.WEST:   c = 'w';  break;

            default:
              c = (char) 0;  break;
            }

            if (is_push)
                c = Char.ToUpper(c);

            return c;
        }

        public static char movement_token_char(Direction x) {
            return movement_token_char(x, false);
        }

        /// <summary>
        /// The header's visible lines come first, then the entry's, and macros are expanded over
        /// the joined list.
        /// </summary>
        private string[] get_cooked_lines(bool include_header)
        {
            return header.expand_macros(include_header ? ListUtil.concat(header.lines, _lines) : _lines);
        }

        /// <summary>
        /// Parsed from expanded entry lines, so property values may come from macros.
        /// </summary>
        private Dictionary<string, string> extract_properties()
        {
            return Util.extract_properties(lines_sans_header);
        }

        /// <summary>
        /// Works on the raw entry lines. Example: "Title", "#####", "#@$.#", "#####", "" gives
        /// Range(1, 3). A blank line ends a run because it has no characters after trimming, and
        /// runs shorter than MIN_PUZZLE_LINES are skipped.
        /// </summary>
        private Range extract_puzzle_range()
        {
            int pos   = 0;
            int count = _lines.Length;

            // first run of at least MIN_PUZZLE_LINES puzzle lines
            while (pos < count) {
                while (pos < count && !Util.is_puzzle_line(_lines[pos]))
                    pos++;

                if (pos < count) {
                    int start = pos;

                    while (pos < count && Util.is_puzzle_line(_lines[pos]))
                        pos++;

                    if (pos - start >= MIN_PUZZLE_LINES)
                        return new Range(start, pos - start);
                }
            }

            // otherwise, the whole source counts only if every line is a puzzle line
            for (pos = 0; pos < count; pos++) {
                // Reached only when no run was long enough; e.g. an entry of just two board lines
                // becomes Range(0, 2).
                if (!Util.is_puzzle_line(_lines[pos]))
                    return Range.empty;
            }

            return new Range(0, count);
        }

        private string[] extract_puzzle()
        {
            Range range = puzzle_range.value;
            if (range.is_empty())
                return null;

            var ret = new string[range.length];
            Array.Copy(_lines, range.start, ret, 0, range.length);

            return ret;
        }

        /// <summary>
        /// Every line made only of board characters is dropped, not just those in the board range.
        /// The rest are stripped, and blank lines stay as empty strings. Returns null for null
        /// input or when nothing is left.
        /// </summary>
        private static string[] extract_meta_data(IEnumerable<string> input, bool include_properties)
        {
            List<string> ret = null;

            if (input != null) {
                ret = new List<string>();

                foreach (string line in input) {
                    if (Util.is_puzzle_line(line))
                        continue;

                    if (include_properties || !Util.is_property_line(line))
                        ret.Add(Util.strip_line(line));
                }
            }

            return (ret == null || ret.Count <= 0) ? null : ret.ToArray();
        }

        /// <summary>
        /// Sources are tried in this order: a name or title property; the nearest non-blank line
        /// above the board, if quoted; the first non-blank line below the board, unless it is a
        /// property; the first plain line from the top; the first plain line below the board; the
        /// file name; and finally a resource string. E.g. file level07.sok with title Easy gives
        /// level07 "Easy". A found name equal to the file name, ignoring case, leaves the file name
        /// alone.
        /// </summary>
        private string extract_name()
        {
            Range range = puzzle_range.value;
            string file_name = (_path != null) ? Path.GetFileNameWithoutExtension(_path.full_name) : null;

            // explicit name/title property?
            string ret = normalize_name(find(NAME_KEYS));

            // quoted line just above the puzzle?
            if (string.IsNullOrEmpty(ret)) {
                string s = search(range.start - 1, -range.start, is_non_blank);
                if (is_quoted_string(s))
                    ret = normalize_name(s);
            }

            // first non-blank line below the puzzle, unless it's a property?
            if (string.IsNullOrEmpty(ret)) {
                string s = search(range.limit, _lines.Length - range.limit, is_non_blank);
                if (!Util.is_property_line(s))
                    ret = normalize_name(s);
            }

            // first plain line from the top?
            if (string.IsNullOrEmpty(ret)) {
                // search returns lines already stripped, and normalize_name passes null through,
                // so a step with no match leaves ret null.
                string s = search(0, range.start, is_non_property);
                ret = normalize_name(s);
            }

            // first plain line below the puzzle?
            if (string.IsNullOrEmpty(ret)) {
                string s = search(range.limit, _lines.Length - range.limit, is_non_property);
                ret = normalize_name(s);
            }

            if (string.IsNullOrEmpty(ret))
                ret = file_name;

            if (string.IsNullOrEmpty(ret))
                ret = new ResourceManagerJSON(typeof(PuzzleSource))["unknown"];

            if (!string.IsNullOrEmpty(file_name) && string.Compare(file_name, ret, true) != 0)
                ret = file_name + " \"" + ret + '"';

            return ret;
        }

        /// <summary>
        /// Example: "; 'My Level' " strips to the quoted text and unquotes to My Level. The outer
        /// strip_line also trims whatever was inside the quotes.
        /// </summary>
        private static string normalize_name(string s)
        {
            return Util.strip_line(parse_quoted_string(Util.strip_line(s)));
        }

        /// <summary>
        /// A backtick opens a string that either a backtick or a single quote closes, and a
        /// backslash keeps the next character. Text after the closing quote is dropped, an unclosed
        /// string runs to the end, and unquoted input comes back trimmed.
        /// </summary>
        private static string parse_quoted_string(string s)
        {
            if (s != null && (s = s.Trim()).Length > 0) {
                char open = s[0];

                if (open == '"' || open == '`' || open == '\'') {
                    char close = (open == '`') ? '\'' : open;

                    var sb = new StringBuilder();
                    bool escaped = false;

                    for (int i = 1, n = s.Length; i < n; i++) {
                        char c = s[i];

                        if (escaped) {
                            sb.Append(c);
                            escaped = false;
                        } else if (c == '\\') {
                            escaped = true;
                        } else if (c == open || c == close) {
                            break;
                        } else {
                            sb.Append(c);
                        }
                    }

                    s = sb.ToString();
                }
            }

            return s;
        }

        private static bool is_quoted_string(string s)
        {
            if (string.IsNullOrEmpty(s = Util.strip_line(s)))
                return false;

            return s[0] == '"' || s[0] == '`' || s[0] == '\'';
        }

        private static bool is_non_blank(string s)
        {
            return !Util.is_blank_line(s);
        }

        private static bool is_non_property(string s)
        {
            return !Util.is_blank_line(s) && !Util.is_property_line(s);
        }

        // scans 'length' lines from 'start' (backwards if 'length' is negative)
        private string search(int start, int length, Predicate<string> pred)
        {
            int step = Math.Sign(length);
            int pos  = start;

            for (int remaining = Math.Abs(length); remaining > 0; remaining--, pos += step) {
                if (pred(_lines[pos]))
                    return Util.strip_line(_lines[pos]);
            }

            return null;
        }

        /// <summary>
        /// The entry's properties come first; otherwise the header's rule applies, ending at
        /// SOKOBAN.
        /// </summary>
        private PuzzleStyle compute_geometry()
        {
            var style = Util.find_puzzle_geometry(_properties.value, PuzzleStyle.UNKNOWN);

            return (style == PuzzleStyle.UNKNOWN) ? header.geometry : style;
        }

        internal static class Util
        {
            public static readonly string[] GEOMETRY_KEYS = { "game", "geometry", "style" };

            public static string find(string key, Dictionary<string, string> dict) {
                return find(new string[] { key }, dict);
            }

            /// <summary>
            /// Keys are tried in list order, and the first one present wins, even with an empty
            /// value.
            /// </summary>
            public static string find(IEnumerable<string> keys, Dictionary<string, string> dict)
            {
                string val;

                foreach (var k in keys) {
                  if (dict.TryGetValue(k, out val))
                    return val;
                }

                return null;
            }

            public static bool is_puzzle_line(string s)
            {
                // Trim removes surrounding whitespace, NBSP included, so a blank line never
                // counts.
                s = s.Trim();
                if (s.Length >= PuzzleSource.MIN_PUZZLE_COLS) {
                    foreach (char c in s) {
                        if (PUZZLE_CHARS.IndexOf(c) < 0)
                            return false;
                    }

                    return true;
                }

                return false;
            }

            public static bool is_property_line(string s)
            {
                string key;
                string value;

                return s != null && parse_property(s, out key, out value);
            }

            public static bool is_property_char(char c)
            {
                switch (c) {
                case '-':
                case '_':
                    return true;
                }

                return Char.IsLetterOrDigit(c);
            }

            public static bool is_blank_line(string s)
            {
                // Comment marks are stripped first, so a line of only ';' or '//' is blank.
                return string.IsNullOrEmpty(strip_line(s));
            }

            /// <summary>
            /// Strips leading whitespace, ';', '&gt;' and '//' pairs, but only whitespace and '//'
            /// pairs at the end; e.g. "&gt; ; // Title //" becomes "Title". The same instance comes
            /// back when nothing changes, and null or empty input is returned as it is.
            /// </summary>
            public static string strip_line(string s)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    int start = 0;
                    int limit = s.Length - 1;

                    while (start <= limit) {
                        char c = s[start];
                        if (Char.IsWhiteSpace(c) || c == ';' || c == '>')
                            start++;
                        else if (c == '/' && start < limit && s[start+1] == '/')
                            start += 2;
                        else
                            break;
                    }

                    while (limit >= start) {
                        char c = s[limit];
                        if (Char.IsWhiteSpace(c))
                            limit--;
                        else if (c == '/' && start < limit && s[limit-1] == '/')
                            limit -= 2;
                        else
                            break;
                    }

                    s = (start > limit) ? string.Empty
                        : (start == 0 && limit == s.Length - 1) ? s
                          : s.Substring(start, limit - start + 1);
                }

                return s;
            }

            /// <summary>
            /// Asks DictUtil for case-insensitive keys, so every property and macro lookup ignores
            /// case.
            /// </summary>
            public static Dictionary<string, string> create_property_dict() {
                return DictUtil.create<string>(ignoreCase:true, isHash:true);
            }

            /// <summary>
            /// A key is a run of letters, digits, '-' and '_' followed, after optional spaces, by
            /// ':'. Example: "Title : Box World" gives key Title and value Box World. "Title:"
            /// gives a null value, which extract_properties treats as a possible multi-line block.
            /// </summary>
            private static bool parse_property(string s, out string key, out string value)
            {
                key   = null;
                value = null;

                // 'key:value' with optional whitespace/comments on either side
                s = strip_line(s);

                int     limit = s.Length;
                int     pos   = 0;

                while (pos < limit && is_property_char(s[pos]))
                    pos++;

                if (pos > 0) { // found something that looks like a key?
                    string property_name = s.Substring(0, pos);

                    while (pos < limit && Char.IsWhiteSpace(s[pos]))
                        pos++;
                    if (pos < limit && s[pos] == ':') {
                        key = property_name;

                        if (++pos < limit)
                            value = s.Substring(pos).Trim();
                    }
                }

                return key != null;
            }

            // if lines[pos] contains an appropriate '<foo>-start' marker, seek and concatenate the remaining puzzle lines until a matching
            // '<foo>-end' marker is found. 'key' is updated according to the name of the x_latched property.
            private static string latch_multi_line_value(ref string key, ref int pos, string[] lines)
            {
                // check for <foo>-start/begin -> <foo>-end
                string[] start_markers = { "-start", "-begin" };
                // Example: at "notes-begin:", followed by lines "a" and "b" and then "NOTES-END:",
                // the value is a and b joined by CRLF, key becomes notes and pos moves to the end
                // marker. A key without -start or -begin still looks for its own -end marker.
                string end_marker = "-end";
                string name = key;

                foreach (var marker in start_markers) {
                    if (name.EndsWith(marker, StringComparison.InvariantCultureIgnoreCase)) {
                        name = name.Substring(0, name.Length - marker.Length);
                        break;
                    }
                }

                var end_name = name + end_marker;
                int end_pos = -1;

                for (int i = pos + 1, count = lines.Length; i < count; i++) {
                    string k, v;

                    if (parse_property(lines[i], out k, out v) && k.Equals(end_name, StringComparison.InvariantCultureIgnoreCase)) {
                        end_pos = i;
                        break;
                    }
                }

                string ret = null;
                // With no end marker the result is null, and key and pos are left unchanged.
                if (end_pos > pos) {
                    ret = string.Join("\r\n", lines, pos + 1, end_pos - pos - 1);

                    key = name;
                    pos = end_pos;
                }

                return ret;
            }

            /// <summary>
            /// Keys are lower-cased, and a later duplicate replaces an earlier one. A key with no
            /// value and no block maps to an empty string. Latching moves i to the end marker, so
            /// the block's lines are not parsed as properties themselves.
            /// </summary>
            public static Dictionary<string, string> extract_properties(string[] lines)
            {
                var props = create_property_dict();

                string key;
                string val;

                for (int i = 0, ii = lines.Length; i < ii; i++) {
                    if (parse_property(lines[i], out key, out val)) {
                      if (string.IsNullOrEmpty(val))
                        val = latch_multi_line_value(ref key, ref i, lines);

                      key = key.ToLower(CultureInfo.InvariantCulture);
                      props[key] = val ?? "";
                    }
                }

                return props;
            }

            public static PuzzleStyle find_puzzle_geometry(Dictionary<string, string> dict) {
                return find_puzzle_geometry(dict, PuzzleStyle.SOKOBAN);
            }
            /// <summary>
            /// The value is matched without case, and an unrecognised value also gives the
            /// fallback.
            /// </summary>
            public static PuzzleStyle find_puzzle_geometry(Dictionary<string, string> dict, PuzzleStyle fallback)
            {
                PuzzleStyle geo = fallback;

                string geom = find(GEOMETRY_KEYS, dict);
                if (geom != null) {
                    geom = geom.ToLower(CultureInfo.InvariantCulture);

                    switch (geom) {
                    case "sokoban":  geo = PuzzleStyle.SOKOBAN;  break;
                    case "trioban":  geo = PuzzleStyle.TRIOBAN;  break;
                    case "hexoban":  geo = PuzzleStyle.HEXOBAN;  break;
                    case "octoban":  geo = PuzzleStyle.OCTOBAN;  break;
                    }
                }

                return geo;
            }
        }
    }
}
