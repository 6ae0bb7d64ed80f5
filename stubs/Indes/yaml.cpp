// Stand-in for the INDES BEM solver library libindes.dll: the YAML subset its settings and results use.
// Block mappings and sequences (indentless ones too), flow [..] and {..} (also across lines), plain,
// single- and double-quoted scalars, comments, "---", CRLF.
#include "indes.h"

#include <cmath>
#include <cstdlib>

namespace indes
{
    namespace
    {
        struct Line
        {
            int indent;
            std::string text;
        };

        std::string trim(const std::string& s)
        {
            size_t a = s.find_first_not_of(" \t");
            if (a == std::string::npos) return "";
            size_t b = s.find_last_not_of(" \t");
            return s.substr(a, b - a + 1);
        }

        // Cuts a comment: a '#' outside quotes at the start or after a blank.
        std::string stripComment(const std::string& s)
        {
            char quote = 0;
            for (size_t i = 0; i < s.size(); i++)
            {
                char c = s[i];
                if (quote)
                {
                    if (quote == '"' && c == '\\') i++;
                    else if (c == quote) quote = 0;
                }
                else if (c == '"' || c == '\'')
                {
                    if (i == 0 || s[i - 1] == ' ' || s[i - 1] == '\t' || s[i - 1] == '[' || s[i - 1] == '{' || s[i - 1] == ',' || s[i - 1] == ':' || s[i - 1] == '-') quote = c;
                }
                else if (c == '#' && (i == 0 || s[i - 1] == ' ' || s[i - 1] == '\t'))
                {
                    return s.substr(0, i);
                }
            }
            return s;
        }

        bool isItem(const std::string& t) { return t == "-" || (t.size() > 1 && t[0] == '-' && (t[1] == ' ' || t[1] == '\t')); }

        // Position of the ':' that ends a mapping key, or npos.
        size_t keyColon(const std::string& t)
        {
            if (t.empty() || t[0] == '[' || t[0] == '{') return std::string::npos;
            char quote = 0;
            for (size_t i = 0; i < t.size(); i++)
            {
                char c = t[i];
                if (quote)
                {
                    if (quote == '"' && c == '\\') i++;
                    else if (c == quote) quote = 0;
                }
                else if (i == 0 && (c == '"' || c == '\'')) quote = c;
                else if (c == ':' && (i + 1 == t.size() || t[i + 1] == ' ' || t[i + 1] == '\t')) return i;
            }
            return std::string::npos;
        }

        void appendUtf8(std::string& out, unsigned long cp)
        {
            if (cp < 0x80) out += (char)cp;
            else if (cp < 0x800) { out += (char)(0xC0 | (cp >> 6)); out += (char)(0x80 | (cp & 0x3F)); }
            else if (cp < 0x10000) { out += (char)(0xE0 | (cp >> 12)); out += (char)(0x80 | ((cp >> 6) & 0x3F)); out += (char)(0x80 | (cp & 0x3F)); }
            else { out += (char)(0xF0 | (cp >> 18)); out += (char)(0x80 | ((cp >> 12) & 0x3F)); out += (char)(0x80 | ((cp >> 6) & 0x3F)); out += (char)(0x80 | (cp & 0x3F)); }
        }

        Node scalar(const std::string& text, bool quoted)
        {
            Node n;
            n.text = text;
            n.kind = (!quoted && (text.empty() || text == "~" || text == "null" || text == "Null" || text == "NULL")) ? Node::Null : Node::Scalar;
            return n;
        }

        // Parses one flow value (or a quoted/plain scalar) of a single logical line.
        struct Flow
        {
            const std::string& s;
            size_t i = 0;

            explicit Flow(const std::string& text) : s(text) {}

            void blanks() { while (i < s.size() && (s[i] == ' ' || s[i] == '\t')) i++; }
            [[noreturn]] void fail(const char* what) { throw std::runtime_error(std::string("YAML: ") + what + " in '" + s + "'"); }

            std::string quoted()
            {
                char q = s[i++];
                std::string out;
                while (true)
                {
                    if (i >= s.size()) fail("unterminated string");
                    char c = s[i++];
                    if (q == '\'' && c == '\'')
                    {
                        if (i < s.size() && s[i] == '\'') { out += '\''; i++; continue; }
                        return out;
                    }
                    if (q == '"' && c == '"') return out;
                    if (q == '"' && c == '\\')
                    {
                        if (i >= s.size()) fail("bad escape");
                        char e = s[i++];
                        int hex = e == 'x' ? 2 : e == 'u' ? 4 : e == 'U' ? 8 : 0;
                        if (hex)
                        {
                            if (i + hex > s.size()) fail("bad escape");
                            appendUtf8(out, std::strtoul(s.substr(i, hex).c_str(), nullptr, 16));
                            i += hex;
                            continue;
                        }
                        switch (e)
                        {
                            case 'n': out += '\n'; break;
                            case 't': out += '\t'; break;
                            case 'r': out += '\r'; break;
                            case '0': out += '\0'; break;
                            case 'b': out += '\b'; break;
                            case 'e': out += '\x1b'; break;
                            case 'a': out += '\a'; break;
                            default: out += e; break;
                        }
                        continue;
                    }
                    out += c;
                }
            }

            Node value(bool inFlow)
            {
                blanks();
                if (i >= s.size()) return Node();
                if (s[i] == '[')
                {
                    Node n;
                    n.kind = Node::Seq;
                    i++;
                    while (true)
                    {
                        blanks();
                        if (i < s.size() && s[i] == ']') { i++; return n; }
                        n.items.push_back(value(true));
                        blanks();
                        if (i < s.size() && s[i] == ',') { i++; continue; }
                        if (i < s.size() && s[i] == ']') { i++; return n; }
                        fail("expected , or ]");
                    }
                }
                if (s[i] == '{')
                {
                    Node n;
                    n.kind = Node::Map;
                    i++;
                    while (true)
                    {
                        blanks();
                        if (i < s.size() && s[i] == '}') { i++; return n; }
                        Node key = value(true);
                        blanks();
                        Node val;
                        if (i < s.size() && s[i] == ':') { i++; val = value(true); }
                        n.members.emplace_back(key.text, val);
                        blanks();
                        if (i < s.size() && s[i] == ',') { i++; continue; }
                        if (i < s.size() && s[i] == '}') { i++; return n; }
                        fail("expected , or }");
                    }
                }
                if (s[i] == '"' || s[i] == '\'') return scalar(quoted(), true);
                size_t start = i;
                while (i < s.size())
                {
                    char c = s[i];
                    if (inFlow && (c == ',' || c == ']' || c == '}')) break;
                    if (inFlow && c == ':' && (i + 1 == s.size() || s[i + 1] == ' ' || s[i + 1] == ',' || s[i + 1] == ']' || s[i + 1] == '}')) break;
                    i++;
                }
                return scalar(trim(s.substr(start, i - start)), false);
            }
        };

        // Depth of open flow brackets at the end of a text, outside quotes.
        int openBrackets(const std::string& t)
        {
            int depth = 0;
            char quote = 0;
            for (size_t i = 0; i < t.size(); i++)
            {
                char c = t[i];
                if (quote)
                {
                    if (quote == '"' && c == '\\') i++;
                    else if (c == quote) quote = 0;
                }
                else if (c == '"' || c == '\'') quote = c;
                else if (c == '[' || c == '{') depth++;
                else if (c == ']' || c == '}') depth--;
            }
            return depth;
        }

        struct Block
        {
            std::vector<Line> lines;
            size_t pos = 0;

            [[noreturn]] void fail(const std::string& what)
            {
                throw std::runtime_error("YAML: " + what + (pos < lines.size() ? " at '" + lines[pos].text + "'" : std::string()));
            }

            // A scalar or flow value. A flow collection may continue on the following lines, and a
            // scalar on the lines indented deeper than its parent (folded with a blank).
            Node inlineValue(std::string text, int parent)
            {
                if (!text.empty() && (text[0] == '[' || text[0] == '{'))
                {
                    while (openBrackets(text) > 0 && pos < lines.size()) text += " " + lines[pos++].text;
                }
                else
                {
                    while (pos < lines.size() && lines[pos].indent > parent) text += " " + lines[pos++].text;
                }
                Flow f(text);
                Node n = f.value(false);
                f.blanks();
                if (f.i < text.size()) fail("trailing text '" + text.substr(f.i) + "'");
                return n;
            }

            Node node()
            {
                if (pos >= lines.size()) return Node();
                const Line& l = lines[pos];
                if (isItem(l.text)) return sequence(l.indent);
                if (keyColon(l.text) != std::string::npos) return mapping(l.indent);
                pos++;
                return inlineValue(l.text, l.indent - 1);
            }

            Node sequence(int indent)
            {
                Node n;
                n.kind = Node::Seq;
                while (pos < lines.size() && lines[pos].indent == indent && isItem(lines[pos].text))
                {
                    std::string rest = lines[pos].text.substr(1);
                    size_t skip = rest.find_first_not_of(" \t");
                    if (skip == std::string::npos)
                    {
                        pos++;
                        n.items.push_back(pos < lines.size() && lines[pos].indent > indent ? node() : Node());
                    }
                    else if (isItem(rest.substr(skip)) || keyColon(rest.substr(skip)) != std::string::npos)
                    {
                        // The item's content starts a nested block at its own column.
                        lines[pos] = Line{indent + 1 + (int)skip, rest.substr(skip)};
                        n.items.push_back(node());
                    }
                    else
                    {
                        pos++;
                        n.items.push_back(inlineValue(rest.substr(skip), indent));
                    }
                }
                return n;
            }

            Node mapping(int indent)
            {
                Node n;
                n.kind = Node::Map;
                while (pos < lines.size() && lines[pos].indent == indent && !isItem(lines[pos].text))
                {
                    const std::string text = lines[pos].text;
                    size_t colon = keyColon(text);
                    if (colon == std::string::npos) fail("expected a key");
                    std::string keyText = trim(text.substr(0, colon));
                    Flow kf(keyText);
                    std::string key = (!keyText.empty() && (keyText[0] == '"' || keyText[0] == '\'')) ? kf.quoted() : keyText;
                    std::string rest = trim(text.substr(colon + 1));
                    pos++;
                    Node value;
                    if (!rest.empty()) value = inlineValue(rest, indent);
                    else if (pos < lines.size() && lines[pos].indent > indent) value = node();
                    else if (pos < lines.size() && lines[pos].indent == indent && isItem(lines[pos].text)) value = sequence(indent);
                    n.members.emplace_back(key, value);
                }
                return n;
            }
        };

        [[noreturn]] void missing(const std::string& what) { throw std::runtime_error("YAML: " + what); }
    }

    Node parseYaml(const std::string& text)
    {
        Block b;
        size_t start = 0;
        while (start <= text.size())
        {
            size_t end = text.find('\n', start);
            if (end == std::string::npos) end = text.size();
            std::string raw = text.substr(start, end - start);
            start = end + 1;
            if (!raw.empty() && raw.back() == '\r') raw.pop_back();
            std::string line = stripComment(raw);
            std::string t = trim(line);
            if (t.empty() || t == "---" || t == "..." || t[0] == '%') continue;
            int indent = (int)line.find_first_not_of(" \t");
            b.lines.push_back(Line{indent, t});
        }
        Node root = b.node();
        if (b.pos < b.lines.size()) b.fail("unexpected line");
        return root;
    }

    const Node* Node::find(const std::string& key) const
    {
        if (kind != Map) return nullptr;
        for (const auto& m : members)
            if (m.first == key) return &m.second;
        return nullptr;
    }

    const Node& Node::operator[](const std::string& key) const
    {
        const Node* n = find(key);
        if (!n) missing("missing key '" + key + "'");
        return *n;
    }

    double Node::num() const
    {
        if (kind != Scalar) missing("expected a number");
        const std::string& t = text;
        if (t == ".nan" || t == ".NaN" || t == ".NAN" || t == "nan" || t == "NaN") return NAN;
        if (t == ".inf" || t == "+.inf" || t == ".Inf" || t == "+.Inf") return INFINITY;
        if (t == "-.inf" || t == "-.Inf") return -INFINITY;
        return toDouble(t);
    }

    int Node::integer() const
    {
        if (kind != Scalar) missing("expected an integer");
        char* end = nullptr;
        long v = std::strtol(text.c_str(), &end, 10);
        if (end == text.c_str() || *end) missing("not an integer: '" + text + "'");
        return (int)v;
    }

    std::string Node::str() const { return kind == Scalar ? text : std::string(); }

    std::vector<double> Node::nums() const
    {
        std::vector<double> v;
        if (kind == Null) return v;
        if (kind != Seq) missing("expected a list of numbers");
        for (const Node& n : items) v.push_back(n.num());
        return v;
    }

    std::vector<int> Node::ints() const
    {
        std::vector<int> v;
        if (kind == Null) return v;
        if (kind != Seq) missing("expected a list of integers");
        for (const Node& n : items) v.push_back(n.integer());
        return v;
    }
}
