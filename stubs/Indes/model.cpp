// Stand-in for the INDES BEM solver library libindes.dll: reads its settings, grid, glue-line and results
// texts and writes the results YAML.
#include "indes.h"

#include <charconv>
#include <cmath>
#include <sstream>

namespace indes
{
    double toDouble(const std::string& text)
    {
        const char* b = text.data();
        const char* e = b + text.size();
        if (b != e && *b == '+') b++;
        double v = 0;
        auto res = std::from_chars(b, e, v);
        if (res.ec != std::errc() || res.ptr != e) throw std::runtime_error("not a number: '" + text + "'");
        return v;
    }

    std::string format(double v)
    {
        if (std::isnan(v)) return ".nan";
        if (std::isinf(v)) return v > 0 ? ".inf" : "-.inf";
        char buf[32];
        auto res = std::to_chars(buf, buf + sizeof buf, v);
        return std::string(buf, res.ptr);
    }

    namespace
    {
        [[noreturn]] void bad(const std::string& what) { throw Stop(Failure, what); }

        std::vector<Body> bodies(const Node& list, const char* valueKey, double valueDefault)
        {
            std::vector<Body> out;
            if (list.kind == Node::Null) return out;
            if (list.kind != Node::Seq) bad(std::string("settings: a list is expected for ") + valueKey);
            for (const Node& n : list.items)
            {
                Body b;
                if (const Node* v = n.find("name")) b.name = v->str();
                if (const Node* v = n.find("id")) b.id = v->integer();
                if (const Node* v = n.find("regionIds")) b.regionIds = v->ints();
                b.value = valueDefault;
                if (const Node* v = n.find(valueKey)) b.value = v->num();
                out.push_back(b);
            }
            return out;
        }

        // The non-comment, non-blank lines of a text, CRLF accepted.
        std::string uncommented(const std::string& text)
        {
            std::string out;
            std::istringstream in(text);
            std::string line;
            while (std::getline(in, line))
            {
                size_t a = line.find_first_not_of(" \t\r");
                if (a == std::string::npos || line[a] == '#') continue;
                out += line;
                out += '\n';
            }
            return out;
        }

        struct Tokens
        {
            std::istringstream in;
            std::string what;  // the text's name in messages
            Tokens(const std::string& text, const char* name) : in(text), what(name) {}
            bool more() { return !(in >> std::ws).eof(); }
            std::string next(const char* name)
            {
                std::string t;
                if (!(in >> t)) bad(what + ": unexpected end of text, expected " + name);
                return t;
            }
            int integer(const char* name)
            {
                std::string t = next(name);
                int v = 0;
                auto res = std::from_chars(t.data(), t.data() + t.size(), v);
                if (res.ec != std::errc() || res.ptr != t.data() + t.size()) bad(what + ": not an integer for " + name + ": '" + t + "'");
                return v;
            }
            double number(const char* name)
            {
                std::string t = next(name);
                try { return toDouble(t); }
                catch (const std::runtime_error&) { bad(what + ": not a number for " + name + ": '" + t + "'"); }
            }
        };

        int corners(int etype)
        {
            switch (etype)
            {
                case 4: return 3;  // tri3
                case 5: return 3;  // tri6
                case 7: return 4;  // quad4
                case 9: return 4;  // quad9
                default: return 0;
            }
        }
    }

    Settings readSettings(const std::string& text)
    {
        Node root;
        try { root = parseYaml(text); }
        catch (const Stop&) { throw; }
        catch (const std::exception& ex) { bad(std::string("settings: ") + ex.what()); }
        const Node* es = root.find("esProblem");
        if (!es || es->kind != Node::Map) bad("settings: no esProblem mapping");
        Settings s;
        try
        {
            s.dielectrics = bodies((*es)["dielectrics"], "epsR", 1);
            s.electrodes = bodies((*es)["electrodes"], "voltage", 0);
            s.floatings = bodies((*es)["floatings"], "charge", 0);
        }
        catch (const Stop&) { throw; }
        catch (const std::exception& ex) { bad(std::string("settings: ") + ex.what()); }
        std::string unused;
        for (const auto& m : es->members)
            if (m.first != "dielectrics" && m.first != "electrodes" && m.first != "floatings")
                unused += (unused.empty() ? "" : ", ") + m.first;
        s.log.push_back("settings: " + std::to_string(s.dielectrics.size()) + " dielectrics, " + std::to_string(s.electrodes.size()) +
                        " electrodes, " + std::to_string(s.floatings.size()) + " floatings");
        if (!unused.empty()) s.log.push_back("settings accepted but not used by this solver: " + unused);
        return s;
    }

    const double* Grid::point(int nodeId) const
    {
        auto it = index.find(nodeId);
        if (it == index.end()) throw Stop(Failure, "grid: unknown node id " + std::to_string(nodeId));
        return &coords[3 * it->second];
    }

    Grid readGrid(const std::string& text)
    {
        Grid g;
        std::string body = uncommented(text);
        size_t first = body.find_first_not_of(" \t\r\n");
        if (first == std::string::npos) return g;
        size_t eol = body.find('\n', first);
        std::string firstLine = body.substr(first, eol - first);
        if (firstLine.find(':') != std::string::npos || firstLine[0] == '{')
        {
            // The grid as a YAML mapping of its lists.
            try
            {
                Node root = parseYaml(text);
                g.nodes = root["nodes"].ints();
                g.coords = root["coords"].nums();
                g.entities = root["entities"].ints();
                g.addresses = root["addresses"].ints();
                g.etypes = root["etypes"].ints();
                g.geomEntity = root["geomEntity"].ints();
            }
            catch (const Stop&) { throw; }
            catch (const std::exception& ex) { bad(std::string("grid: ") + ex.what()); }
            if (g.addresses.empty()) g.addresses.push_back(0);
        }
        else
        {
            // dimWorld numNodes numEntities; numNodes lines "id x y z"; numEntities lines "etype geomEntity nNodes ids...".
            Tokens t(body, "grid");
            int dim = t.integer("dimWorld");
            int numNodes = t.integer("numNodes");
            int numEntities = t.integer("numEntities");
            if (dim != 3 && numNodes > 0) bad("grid: dimWorld " + std::to_string(dim) + " is not 3");
            if (numNodes < 0 || numEntities < 0) bad("grid: negative counts");
            for (int i = 0; i < numNodes; i++)
            {
                g.nodes.push_back(t.integer("node id"));
                for (int c = 0; c < 3; c++) g.coords.push_back(t.number("node coordinate"));
            }
            for (int k = 0; k < numEntities; k++)
            {
                g.etypes.push_back(t.integer("element type"));
                g.geomEntity.push_back(t.integer("element region"));
                int n = t.integer("element node count");
                if (n < 0) bad("grid: negative node count");
                for (int j = 0; j < n; j++) g.entities.push_back(t.integer("element node id"));
                g.addresses.push_back((int)g.entities.size());
            }
            if (t.more()) bad("grid: text after the last element");
        }

        if (g.coords.size() != 3 * g.nodes.size()) bad("grid: coords hold " + std::to_string(g.coords.size()) + " values for " + std::to_string(g.nodes.size()) + " nodes");
        if (g.addresses.size() != g.etypes.size() + 1 || g.addresses.front() != 0 || g.addresses.back() != (int)g.entities.size())
            bad("grid: addresses do not match etypes and entities");
        if (g.geomEntity.size() != g.etypes.size()) bad("grid: geomEntity does not match etypes");
        for (size_t i = 0; i < g.nodes.size(); i++)
            if (!g.index.emplace(g.nodes[i], (int)i).second) bad("grid: node id " + std::to_string(g.nodes[i]) + " appears twice");
        for (size_t k = 0; k < g.etypes.size(); k++)
        {
            int c = corners(g.etypes[k]);
            if (c == 0) bad("grid: element " + std::to_string(k) + " has unknown type " + std::to_string(g.etypes[k]));
            if (g.addresses[k + 1] - g.addresses[k] < c) bad("grid: element " + std::to_string(k) + " has too few nodes");
            for (int a = g.addresses[k]; a < g.addresses[k + 1]; a++)
                if (!g.index.count(g.entities[a])) bad("grid: element " + std::to_string(k) + " names unknown node id " + std::to_string(g.entities[a]));
        }
        return g;
    }

    int readGlue(const std::string& text, const Grid& grid, std::vector<std::string>& log)
    {
        std::string body = uncommented(text);
        if (body.find_first_not_of(" \t\r\n") == std::string::npos) return 0;
        Tokens t(body, "glue lines");
        int lines = t.integer("glue-line count");
        int relations = 0, unknown = 0;
        for (int i = 0; i < lines; i++)
        {
            t.integer("PatchFrom");
            t.integer("PatchTo");
            int n = t.integer("relation count");
            for (int j = 0; j < n; j++)
            {
                for (int c = 0; c < 3; c++)
                    if (!grid.index.count(t.integer("glue node id"))) unknown++;
                t.number("edge coordinate");
                relations++;
            }
        }
        if (t.more()) bad("glue lines: text after the last glue line");
        // Constant panels need no glue lines, so ids outside the grid are only reported.
        if (unknown) log.push_back("warning: glue lines name " + std::to_string(unknown) + " node ids that are not in the grid");
        return relations;
    }

    Results readResults(const std::string& text)
    {
        Results r;
        try
        {
            Node root = parseYaml(text);
            if (const Node* inner = root.find("results")) root = *inner;
            if (const Node* s = root.find("surface"))
            {
                if (const Node* v = s->find("voltage")) r.voltage = v->nums();
                if (const Node* v = s->find("chargeIn")) r.chargeIn = v->nums();
                if (const Node* v = s->find("chargeOut")) r.chargeOut = v->nums();
            }
        }
        catch (const Stop&) { throw; }
        catch (const std::exception& ex) { bad(std::string("results: ") + ex.what()); }
        return r;
    }

    namespace
    {
        std::string quote(const std::string& s)
        {
            std::string out = "\"";
            for (unsigned char c : s)
            {
                if (c == '"' || c == '\\') { out += '\\'; out += (char)c; }
                else if (c == '\n') out += "\\n";
                else if (c == '\t') out += "\\t";
                else if (c < 0x20)
                {
                    char buf[8];
                    std::snprintf(buf, sizeof buf, "\\x%02x", c);
                    out += buf;
                }
                else out += (char)c;
            }
            return out + "\"";
        }

        std::string list(const std::vector<double>& v)
        {
            std::string out = "[";
            for (size_t i = 0; i < v.size(); i++) out += (i ? ", " : "") + format(v[i]);
            return out + "]";
        }

        std::string list(const std::vector<int>& v)
        {
            std::string out = "[";
            for (size_t i = 0; i < v.size(); i++) out += (i ? ", " : "") + std::to_string(v[i]);
            return out + "]";
        }

        std::string list(const std::vector<std::string>& v)
        {
            std::string out = "[";
            for (size_t i = 0; i < v.size(); i++) out += (i ? ", " : "") + quote(v[i]);
            return out + "]";
        }

        void field(std::string& out, const char* key, const FieldResult& f)
        {
            out += std::string("  ") + key + ":\n";
            out += "    names: " + list(f.names) + "\n";
            out += "    ids: " + list(f.ids) + "\n";
            out += "    energy: " + list(f.energy) + "\n";
            out += "    charge: " + list(f.charge) + "\n";
            out += "    voltage: " + list(f.voltage) + "\n";
        }
    }

    std::string writeResults(const Results& r)
    {
        std::string out;
        out += "info:\n";
        out += std::string("  version: ") + quote(Version) + "\n";
        out += "  log: " + list(r.log) + "\n";
        out += "  status: " + std::to_string(r.status) + "\n";
        out += "surface:\n";
        out += "  phi: " + list(r.phi) + "\n";
        out += "  voltage: " + list(r.voltage) + "\n";
        out += "  chargeIn: " + list(r.chargeIn) + "\n";
        out += "  chargeOut: " + list(r.chargeOut) + "\n";
        out += "volume:\n";
        out += "  voltage: " + list(r.volumeVoltage) + "\n";
        out += "  electricField: " + list(r.electricField) + "\n";
        out += "field:\n";
        field(out, "electrodes", r.electrodes);
        field(out, "floatings", r.floatings);
        field(out, "dielectrics", r.dielectrics);
        out += "debug: []\n";
        return out;
    }
}
