// Stand-in for the SimpleJSON library: JSON nodes (JSONNode, JSONClass, JSONArray, JSONData),
// a parser (JSON.Parse) and a compact writer (ToString). Own small implementation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    public class JSONNode : IEnumerable
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public virtual JSONNode this[string key]
        {
            get { return new JSONLazy(this, key); }
            set { }
        }

        public virtual JSONNode this[int index]
        {
            get { return new JSONLazy(null, null); }
            set { }
        }

        public virtual string Value
        {
            get { return ""; }
            set { }
        }

        public virtual int Count
        {
            get { return 0; }
        }

        internal virtual IEnumerable<JSONNode> Childs
        {
            get { yield break; }
        }

        public virtual void Add(JSONNode item)
        {
        }

        // Sets a number or bool: written unquoted.
        internal virtual void SetData(string text, bool quoted)
        {
        }

        internal virtual bool IsNull
        {
            get { return false; }
        }

        public int AsInt
        {
            get
            {
                int i;
                if (int.TryParse(Value, NumberStyles.Integer, Inv, out i))
                    return i;
                return (int)Number;
            }
            set { SetData(value.ToString(Inv), false); }
        }

        public float AsFloat
        {
            get { return (float)Number; }
            set { SetData(value.ToString(Inv), false); }
        }

        double Number
        {
            get
            {
                double d;
                return double.TryParse(Value, NumberStyles.Float, Inv, out d) ? d : 0;
            }
        }

        public bool AsBool
        {
            get
            {
                bool b;
                if (bool.TryParse(Value, out b))
                    return b;
                return Number != 0;
            }
            set { SetData(value ? "true" : "false", false); }
        }

        public virtual JSONArray AsArray
        {
            get { return this as JSONArray; }
        }

        public IEnumerator GetEnumerator()
        {
            return Childs.GetEnumerator();
        }

        internal virtual void Write(StringBuilder sb)
        {
            sb.Append("null");
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        internal static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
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
                        if (c < ' ')
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        public static implicit operator JSONNode(string s)
        {
            return new JSONData(s);
        }

        public static implicit operator string(JSONNode d)
        {
            return d == null ? null : d.Value;
        }

        // A missing key, a JSON null and a C# null all compare equal to null; a string compares
        // with the node's Value; other nodes compare by reference.
        public static bool operator ==(JSONNode a, object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.IsNull;
            if (b == null || (b is JSONNode && ((JSONNode)b).IsNull))
                return aNull;
            if (aNull)
                return false;
            if (b is string)
                return a.Value == (string)b;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    // A value: string, number, bool or JSON null.
    public class JSONData : JSONNode
    {
        string data;
        bool quoted;

        public JSONData(string s)
        {
            data = s;
            quoted = true;
        }

        internal JSONData(string s, bool quoted)
        {
            data = s;
            this.quoted = quoted;
        }

        internal override bool IsNull
        {
            get { return data == null; }
        }

        public override string Value
        {
            get { return data ?? ""; }
            set
            {
                data = value;
                quoted = true;
            }
        }

        internal override void SetData(string text, bool quoted)
        {
            data = text;
            this.quoted = quoted;
        }

        internal override void Write(StringBuilder sb)
        {
            if (data == null)
                sb.Append("null");
            else if (quoted)
                WriteString(sb, data);
            else
                sb.Append(data);
        }
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> list = new List<JSONNode>();

        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < list.Count ? list[index] : new JSONLazy(null, null); }
            set
            {
                if (index >= 0 && index < list.Count)
                    list[index] = value;
                else
                    list.Add(value);
            }
        }

        public override int Count
        {
            get { return list.Count; }
        }

        internal override IEnumerable<JSONNode> Childs
        {
            get { return list; }
        }

        public override void Add(JSONNode item)
        {
            list.Add(item);
        }

        public JSONNode Remove(int index)
        {
            if (index < 0 || index >= list.Count)
                return null;
            JSONNode n = list[index];
            list.RemoveAt(index);
            return n;
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0)
                    sb.Append(',');
                WriteNode(sb, list[i]);
            }
            sb.Append(']');
        }

        internal static void WriteNode(StringBuilder sb, JSONNode n)
        {
            if (ReferenceEquals(n, null))
                sb.Append("null");
            else
                n.Write(sb);
        }
    }

    public class JSONClass : JSONNode
    {
        readonly OrderedDictionary<string, JSONNode> dict = new OrderedDictionary<string, JSONNode>();

        public override JSONNode this[string key]
        {
            get
            {
                JSONNode n;
                return dict.TryGetValue(key, out n) ? n : new JSONLazy(this, key);
            }
            set { dict[key] = value; }
        }

        public override int Count
        {
            get { return dict.Count; }
        }

        internal override IEnumerable<JSONNode> Childs
        {
            get { return dict.Values; }
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            bool first = true;
            foreach (KeyValuePair<string, JSONNode> kv in dict)
            {
                if (!first)
                    sb.Append(',');
                first = false;
                WriteString(sb, kv.Key);
                sb.Append(':');
                JSONArray.WriteNode(sb, kv.Value);
            }
            sb.Append('}');
        }
    }

    // What reading a missing key gives: reads as null, "" and 0; assigning into it (a key, an
    // index, Add, a value) creates the object, array or value in its parent.
    class JSONLazy : JSONNode
    {
        readonly JSONNode parent;
        readonly string key;
        JSONNode made;

        public JSONLazy(JSONNode parent, string key)
        {
            this.parent = parent;
            this.key = key;
        }

        T Make<T>(T fresh) where T : JSONNode
        {
            if (made is null)
            {
                made = fresh;
                JSONLazy lazyParent = parent as JSONLazy;
                if (!(lazyParent is null))
                {
                    JSONClass p = lazyParent.Make(new JSONClass());
                    if (!(p is null))
                        p[key] = made;
                }
                else if (!(parent is null))
                    parent[key] = made;
            }
            return made as T;
        }

        internal override bool IsNull
        {
            get { return made is null || made.IsNull; }
        }

        public override JSONNode this[string k]
        {
            get { return !(made is null) ? made[k] : new JSONLazy(this, k); }
            set
            {
                JSONNode target = Make(new JSONClass());
                if (!(target is null))
                    target[k] = value;
            }
        }

        public override JSONNode this[int index]
        {
            get { return !(made is null) ? made[index] : new JSONLazy(null, null); }
            set
            {
                JSONNode target = Make(new JSONArray());
                if (!(target is null))
                    target[index] = value;
            }
        }

        public override string Value
        {
            get { return !(made is null) ? made.Value : ""; }
            set
            {
                if (made is null)
                    Make(new JSONData(value));
                else
                    made.Value = value;
            }
        }

        internal override void SetData(string text, bool quoted)
        {
            if (made is null)
                Make(new JSONData(text, quoted));
            else
                made.SetData(text, quoted);
        }

        public override int Count
        {
            get { return !(made is null) ? made.Count : 0; }
        }

        internal override IEnumerable<JSONNode> Childs
        {
            get { return !(made is null) ? made.Childs : base.Childs; }
        }

        public override void Add(JSONNode item)
        {
            JSONNode target = Make(new JSONArray());
            if (!(target is null))
                target.Add(item);
        }

        public override JSONArray AsArray
        {
            get { return !(made is null) ? made.AsArray : Make(new JSONArray()); }
        }

        internal override void Write(StringBuilder sb)
        {
            JSONArray.WriteNode(sb, made);
        }
    }

    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            if (text == null)
                return null;
            Reader r = new Reader(text);
            r.Skip();
            if (r.pos >= text.Length)
                return null;
            JSONNode n = r.ReadValue();
            r.Skip();
            if (r.pos < text.Length)
                throw r.Error();
            return n;
        }

        class Reader
        {
            readonly string s;
            public int pos;

            public Reader(string s)
            {
                this.s = s;
            }

            public Exception Error()
            {
                return new FormatException("JSON parse error at " + pos);
            }

            public void Skip()
            {
                while (pos < s.Length && char.IsWhiteSpace(s[pos]))
                    pos++;
            }

            char Next()
            {
                Skip();
                if (pos >= s.Length)
                    throw Error();
                return s[pos];
            }

            void Expect(char c)
            {
                if (Next() != c)
                    throw Error();
                pos++;
            }

            public JSONNode ReadValue()
            {
                char c = Next();
                if (c == '{')
                {
                    pos++;
                    JSONClass o = new JSONClass();
                    if (Next() == '}')
                    {
                        pos++;
                        return o;
                    }
                    while (true)
                    {
                        if (Next() != '"')
                            throw Error();
                        string k = ReadString();
                        Expect(':');
                        o[k] = ReadValue();
                        c = Next();
                        pos++;
                        if (c == '}')
                            return o;
                        if (c != ',')
                            throw Error();
                    }
                }
                if (c == '[')
                {
                    pos++;
                    JSONArray a = new JSONArray();
                    if (Next() == ']')
                    {
                        pos++;
                        return a;
                    }
                    while (true)
                    {
                        a.Add(ReadValue());
                        c = Next();
                        pos++;
                        if (c == ']')
                            return a;
                        if (c != ',')
                            throw Error();
                    }
                }
                if (c == '"')
                    return new JSONData(ReadString());
                int start = pos;
                while (pos < s.Length && "{}[],:\" \t\r\n".IndexOf(s[pos]) < 0)
                    pos++;
                string word = s.Substring(start, pos - start);
                double d;
                if (word == "null")
                    return new JSONData(null, false);
                if (word == "true" || word == "false"
                    || double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    return new JSONData(word, false);
                throw Error();
            }

            string ReadString()
            {
                pos++;
                StringBuilder sb = new StringBuilder();
                while (true)
                {
                    if (pos >= s.Length)
                        throw Error();
                    char c = s[pos++];
                    if (c == '"')
                        return sb.ToString();
                    if (c != '\\')
                    {
                        sb.Append(c);
                        continue;
                    }
                    if (pos >= s.Length)
                        throw Error();
                    c = s[pos++];
                    switch (c)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u':
                            if (pos + 4 > s.Length)
                                throw Error();
                            sb.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber));
                            pos += 4;
                            break;
                        default: sb.Append(c); break;
                    }
                }
            }
        }
    }
}
