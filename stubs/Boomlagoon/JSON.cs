// Stand-in for Boomlagoon.JSON: a flat JSON object (strings, numbers, booleans) with Parse and ToString.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Boomlagoon.JSON
{
    internal enum JSONValueType { String, Number, Boolean, Null }

    public class JSONValue
    {
        internal JSONValueType Type;
        internal string Str;
        internal double Number;
        internal bool Boolean;

        public static implicit operator JSONValue(string str) { return str == null ? new JSONValue { Type = JSONValueType.Null } : new JSONValue { Type = JSONValueType.String, Str = str }; }
        public static implicit operator JSONValue(double number) { return new JSONValue { Type = JSONValueType.Number, Number = number }; }
        public static implicit operator JSONValue(bool boolean) { return new JSONValue { Type = JSONValueType.Boolean, Boolean = boolean }; }

        public override string ToString()
        {
            switch (Type)
            {
                case JSONValueType.String: return JSONObject.Quote(Str);
                case JSONValueType.Number: return Number.ToString("R", CultureInfo.InvariantCulture);
                case JSONValueType.Boolean: return Boolean ? "true" : "false";
                default: return "null";
            }
        }
    }

    public class JSONObject
    {
        private readonly List<string> keys = new List<string>();
        private readonly Dictionary<string, JSONValue> values = new Dictionary<string, JSONValue>();

        // Overwrites an existing key, keeping its place.
        public void Add(string key, JSONValue value)
        {
            if (!values.ContainsKey(key))
                keys.Add(key);
            values[key] = value ?? new JSONValue { Type = JSONValueType.Null };
        }

        public double GetNumber(string key)
        {
            JSONValue v = Get(key);
            return v != null && v.Type == JSONValueType.Number ? v.Number : double.NaN;
        }

        public string GetString(string key)
        {
            JSONValue v = Get(key);
            return v != null && v.Type == JSONValueType.String ? v.Str : string.Empty;
        }

        public bool GetBoolean(string key)
        {
            JSONValue v = Get(key);
            return v != null && v.Type == JSONValueType.Boolean && v.Boolean;
        }

        private JSONValue Get(string key)
        {
            JSONValue v;
            if (values.TryGetValue(key, out v))
                return v;
            UnityEngine.Debug.LogError("JSONObject: no value for key " + key);
            return null;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("{");
            for (int i = 0; i < keys.Count; i++)
            {
                if (i > 0) sb.Append(',');
                sb.Append(Quote(keys[i])).Append(':').Append(values[keys[i]].ToString());
            }
            return sb.Append('}').ToString();
        }

        internal static string Quote(string s)
        {
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            return sb.Append('"').ToString();
        }

        // Returns null on empty or bad input.
        public static JSONObject Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            try
            {
                int i = 0;
                JSONObject obj = new JSONObject();
                Skip(text, ref i);
                Expect(text, ref i, '{');
                Skip(text, ref i);
                if (Peek(text, i) == '}')
                    i++;
                else
                {
                    while (true)
                    {
                        Skip(text, ref i);
                        string key = ReadString(text, ref i);
                        Skip(text, ref i);
                        Expect(text, ref i, ':');
                        Skip(text, ref i);
                        obj.Add(key, ReadValue(text, ref i));
                        Skip(text, ref i);
                        char c = Peek(text, i++);
                        if (c == '}') break;
                        if (c != ',') return null;
                    }
                }
                Skip(text, ref i);
                return i == text.Length ? obj : null;
            }
            catch (System.FormatException)
            {
                return null;
            }
        }

        private static char Peek(string s, int i) { if (i >= s.Length) throw new System.FormatException(); return s[i]; }
        private static void Skip(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }
        private static void Expect(string s, ref int i, char c) { if (Peek(s, i) != c) throw new System.FormatException(); i++; }

        private static string ReadString(string s, ref int i)
        {
            Expect(s, ref i, '"');
            StringBuilder sb = new StringBuilder();
            while (true)
            {
                char c = Peek(s, i++);
                if (c == '"') return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                c = Peek(s, i++);
                switch (c)
                {
                    case '"': case '\\': case '/': sb.Append(c); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        if (i + 4 > s.Length) throw new System.FormatException();
                        sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                        i += 4;
                        break;
                    default: throw new System.FormatException();
                }
            }
        }

        /// <summary>
        /// Only strings, true, false, null and numbers are read here, so text holding an array or a
        /// nested object makes Parse return null, whereas Boomlagoon.JSON parses both.
        /// </summary>
        private static JSONValue ReadValue(string s, ref int i)
        {
            char c = Peek(s, i);
            if (c == '"') return ReadString(s, ref i);
            if (Word(s, ref i, "true")) return true;
            if (Word(s, ref i, "false")) return false;
            if (Word(s, ref i, "null")) return new JSONValue { Type = JSONValueType.Null };
            int start = i;
            while (i < s.Length && "+-.eE0123456789".IndexOf(s[i]) >= 0) i++;
            double d;
            if (i == start || !double.TryParse(s.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                throw new System.FormatException();
            return d;
        }

        private static bool Word(string s, ref int i, string word)
        {
            if (string.CompareOrdinal(s, i, word, 0, word.Length) != 0) return false;
            i += word.Length;
            return true;
        }
    }
}
