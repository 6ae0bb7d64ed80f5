// Stand-in for the INDES BEM solver library libindes.dll: writes a grid and its surface results as a legacy
// ASCII VTK unstructured grid.
#include "indes.h"

#include <fstream>

namespace indes
{
    namespace
    {
        // VTK cell types; the grid's node orders already match VTK's.
        int vtkType(int etype)
        {
            switch (etype)
            {
                case 4: return 5;   // TRIANGLE
                case 5: return 22;  // QUADRATIC_TRIANGLE
                case 7: return 9;   // QUAD
                case 9: return 28;  // BIQUADRATIC_QUAD
                default: throw Stop(Failure, "no VTK cell type for element type " + std::to_string(etype));
            }
        }

        void check(const char* name, const std::vector<double>& v, size_t count)
        {
            if (v.size() != count)
                throw Stop(Failure, std::string("results hold ") + std::to_string(v.size()) + " " + name + " values for " + std::to_string(count) + " elements");
        }

        void scalars(std::ofstream& out, const char* name, const std::vector<double>& v)
        {
            out << "SCALARS " << name << " double 1\nLOOKUP_TABLE default\n";
            for (double x : v) out << format(x) << "\n";
        }
    }

    void writeVtk(const std::string& filename, const Grid& g, const Results* r)
    {
        size_t ne = g.numEntities();
        if (r)
        {
            check("voltage", r->voltage, ne);
            check("chargeIn", r->chargeIn, ne);
            check("chargeOut", r->chargeOut, ne);
        }
        for (int t : g.etypes) vtkType(t);
        std::ofstream out(filename, std::ios::binary);
        if (!out) throw Stop(Failure, "cannot write '" + filename + "'");
        out << "# vtk DataFile Version 3.0\n" << (r ? "ZALVAREN INDES results" : "ZALVAREN INDES mesh") << "\nASCII\nDATASET UNSTRUCTURED_GRID\n";
        out << "POINTS " << g.numNodes() << " double\n";
        for (size_t i = 0; i < g.numNodes(); i++)
            out << format(g.coords[3 * i]) << " " << format(g.coords[3 * i + 1]) << " " << format(g.coords[3 * i + 2]) << "\n";
        out << "CELLS " << ne << " " << (ne + g.entities.size()) << "\n";
        for (size_t k = 0; k < ne; k++)
        {
            out << (g.addresses[k + 1] - g.addresses[k]);
            for (int a = g.addresses[k]; a < g.addresses[k + 1]; a++) out << " " << g.index.at(g.entities[a]);
            out << "\n";
        }
        out << "CELL_TYPES " << ne << "\n";
        for (size_t k = 0; k < ne; k++) out << vtkType(g.etypes[k]) << "\n";
        out << "CELL_DATA " << ne << "\nSCALARS region int 1\nLOOKUP_TABLE default\n";
        for (size_t k = 0; k < ne; k++) out << g.geomEntity[k] << "\n";
        if (r)
        {
            scalars(out, "voltage", r->voltage);
            scalars(out, "chargeIn", r->chargeIn);
            scalars(out, "chargeOut", r->chargeOut);
        }
        out.close();
        if (!out) throw Stop(Failure, "cannot write '" + filename + "'");
    }
}
