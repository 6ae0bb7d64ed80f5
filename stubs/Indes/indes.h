// Stand-in for the INDES BEM solver library libindes.dll: shared declarations of its parts.
#pragma once

#include <map>
#include <stdexcept>
#include <string>
#include <utility>
#include <vector>

namespace indes
{
    constexpr const char* Version = "INDES stand-in 0.1 (P0 collocation BEM, one homogeneous medium)";

    // ---- YAML subset (yaml.cpp) ----

    struct Node
    {
        enum Kind { Null, Scalar, Seq, Map } kind = Null;
        std::string text;
        std::vector<Node> items;
        std::vector<std::pair<std::string, Node>> members;

        const Node* find(const std::string& key) const;
        const Node& operator[](const std::string& key) const;
        double num() const;
        int integer() const;
        std::string str() const;
        std::vector<double> nums() const;
        std::vector<int> ints() const;
    };

    Node parseYaml(const std::string& text);

    // ---- inputs (model.cpp) ----

    struct Body
    {
        std::string name;
        int id = 0;
        std::vector<int> regionIds;
        double value = 0;   // epsR, voltage or charge
    };

    struct Settings
    {
        std::vector<Body> dielectrics, electrodes, floatings;
        std::vector<std::string> log;
    };

    struct Grid
    {
        std::vector<int> nodes;
        std::vector<double> coords;
        std::vector<int> addresses{0};
        std::vector<int> entities;
        std::vector<int> etypes;
        std::vector<int> geomEntity;
        std::map<int, int> index;  // node id -> position

        size_t numNodes() const { return nodes.size(); }
        size_t numEntities() const { return etypes.size(); }
        const double* point(int nodeId) const;
    };

    struct FieldResult
    {
        std::vector<std::string> names;
        std::vector<int> ids;
        std::vector<double> energy, charge, voltage;
    };

    struct Results
    {
        std::vector<std::string> log;
        int status = 0;
        std::vector<double> phi, voltage, chargeIn, chargeOut;
        std::vector<double> volumeVoltage, electricField;
        FieldResult electrodes, floatings, dielectrics;
    };

    // Status codes as the plug-in's Result.Status names them.
    enum Status { Success = 0, Failure = 1, ErrorUnknown = 2, ErrorMemory = 10 };

    // A failure that ends a run with the given status and message.
    struct Stop : std::runtime_error
    {
        int status;
        Stop(int s, const std::string& what) : std::runtime_error(what), status(s) {}
    };

    double toDouble(const std::string& text);
    std::string format(double v);

    Settings readSettings(const std::string& text);
    Grid readGrid(const std::string& text);
    // Reads the glue lines and returns their number of vertex-edge relations.
    int readGlue(const std::string& text, const Grid& grid, std::vector<std::string>& log);
    // The surface lists of a results text (voltage, chargeIn, chargeOut).
    Results readResults(const std::string& text);
    std::string writeResults(const Results& r);

    // ---- solver (bem.cpp) ----

    // The caller's progress callback; a nonzero return asks the run to stop.
    typedef int (*Progress)(int step, const char* message);

    // Progress of one run: a stage covers the overall percentages from..to.
    struct Run
    {
        Progress progress = nullptr;
        std::vector<std::string>* log = nullptr;
        int from = 0, to = 100;
        // Reports a fraction (0..1) of the current stage; throws Stop when the caller cancels.
        void report(double fraction, const std::string& message) const;
    };

    // Solves for the conductors' surface charge density (one value per element, C/m²).
    std::vector<double> solve(const Settings& s, const Grid& g, const Run& run);
    // Fills the surface, field and volume results from a charge density.
    void post(const Settings& s, const Grid& g, const Grid& eval, const std::vector<double>& sigma, const Run& run, Results& r);

    // ---- VTK (vtk.cpp) ----

    void writeVtk(const std::string& filename, const Grid& g, const Results* r);
}
