// Stand-in for the INDES BEM solver library libindes.dll: constant-panel collocation for the conductors'
// surface charge in one homogeneous medium, and the potential and field it gives.
#include "indes.h"

#include <algorithm>
#include <array>
#include <cmath>

namespace indes
{
    namespace
    {
        constexpr double Eps0 = 8.8541878128e-12;
        constexpr double Pi = 3.14159265358979323846;
        // Beyond this many triangle diameters a triangle is integrated with its 3-point rule.
        constexpr double FarDistance = 6;
        // Larger systems exceed what a dense matrix should hold.
        constexpr size_t MaxUnknowns = 6000;

        struct Vec
        {
            double x = 0, y = 0, z = 0;
        };

        Vec operator-(const Vec& a, const Vec& b) { return {a.x - b.x, a.y - b.y, a.z - b.z}; }
        Vec operator+(const Vec& a, const Vec& b) { return {a.x + b.x, a.y + b.y, a.z + b.z}; }
        Vec operator*(double s, const Vec& a) { return {s * a.x, s * a.y, s * a.z}; }
        double dot(const Vec& a, const Vec& b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
        Vec cross(const Vec& a, const Vec& b) { return {a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x}; }
        double norm(const Vec& a) { return std::sqrt(dot(a, a)); }

        struct Tri
        {
            Vec p[3];
            Vec n, c;       // unit normal, centroid
            double area = 0, size = 0;
            int element = 0;
        };

        struct Panel
        {
            Vec c, n;       // collocation point (area centroid) and unit normal
            double area = 0;
            int firstTri = 0, numTris = 0;
        };

        struct Mesh
        {
            std::vector<Tri> tris;
            std::vector<Panel> panels;
        };

        Vec at(const Grid& g, int nodeId)
        {
            const double* p = g.point(nodeId);
            return {p[0], p[1], p[2]};
        }

        // Flat triangles of each element: a triangle stays one, a quad becomes ABC + ACD; higher-order
        // elements use their corners.
        Mesh panels(const Grid& g)
        {
            Mesh m;
            for (size_t k = 0; k < g.numEntities(); k++)
            {
                const int* ids = &g.entities[g.addresses[k]];
                int t = g.etypes[k];
                Vec a = at(g, ids[0]), b = at(g, ids[1]), c = at(g, ids[2]);
                Panel pan;
                pan.firstTri = (int)m.tris.size();
                std::vector<std::array<Vec, 3>> parts;
                parts.push_back({a, b, c});
                if (t == 7 || t == 9) parts.push_back({a, c, at(g, ids[3])});
                Vec nsum, csum;
                for (auto& q : parts)
                {
                    Tri tr;
                    for (int i = 0; i < 3; i++) tr.p[i] = q[i];
                    Vec n2 = cross(q[1] - q[0], q[2] - q[0]);
                    double len = norm(n2);
                    tr.area = len / 2;
                    if (tr.area <= 0) continue;
                    tr.n = (1 / len) * n2;
                    tr.c = (1.0 / 3) * (q[0] + q[1] + q[2]);
                    tr.size = std::max(norm(q[1] - q[0]), std::max(norm(q[2] - q[1]), norm(q[0] - q[2])));
                    tr.element = (int)k;
                    m.tris.push_back(tr);
                    nsum = nsum + n2;
                    csum = csum + tr.area * tr.c;
                    pan.area += tr.area;
                }
                pan.numTris = (int)m.tris.size() - pan.firstTri;
                if (pan.area > 0)
                {
                    pan.c = (1 / pan.area) * csum;
                    pan.n = (1 / norm(nsum)) * nsum;
                }
                else
                {
                    pan.c = (1.0 / 3) * (a + b + c);
                }
                m.panels.push_back(pan);
            }
            return m;
        }

        // ∫ 1/|x-y| dS_y over a flat triangle and, when grad is given, ∫ (x-y)/|x-y|³ dS_y (the
        // negative gradient of the first). Closed forms after Wilton et al. (1984) near the triangle,
        // a 3-point rule far from it.
        double integrate(const Tri& t, const Vec& x, Vec* grad)
        {
            Vec r = x - t.c;
            double dist = norm(r);
            if (dist > FarDistance * t.size)
            {
                double pot = 0;
                Vec g;
                for (int i = 0; i < 3; i++)
                {
                    Vec q = 0.5 * (t.p[i] + t.p[(i + 1) % 3]);
                    Vec d = x - q;
                    double rq = norm(d);
                    pot += 1 / rq;
                    if (grad) g = g + (1 / (rq * rq * rq)) * d;
                }
                if (grad) *grad = (t.area / 3) * g;
                return t.area / 3 * pot;
            }
            double d = dot(x - t.p[0], t.n);
            double ad = std::fabs(d);
            Vec rho = x - d * t.n;
            double tiny = 1e-12 * t.size;
            double pot = 0, beta = 0;
            Vec g;
            for (int i = 0; i < 3; i++)
            {
                const Vec& pm = t.p[i];
                const Vec& pp = t.p[(i + 1) % 3];
                Vec edge = pp - pm;
                Vec l = (1 / norm(edge)) * edge;
                Vec u = cross(l, t.n);  // in-plane, pointing out of the triangle
                double p0 = dot(pm - rho, u);
                double lp = dot(pp - rho, l), lm = dot(pm - rho, l);
                double r0sq = p0 * p0 + d * d;
                double rp = norm(x - pp), rm = norm(x - pm);
                // ln((R+ + l+)/(R- + l-)), in the form that stays exact on the side where l < 0.
                double f = 0;
                if (std::sqrt(r0sq) > tiny) f = (lp + lm >= 0) ? std::log((rp + lp) / (rm + lm)) : std::log((rm - lm) / (rp - lp));
                double b = 0;
                if (std::fabs(p0) > tiny) b = std::atan(p0 * lp / (r0sq + ad * rp)) - std::atan(p0 * lm / (r0sq + ad * rm));
                pot += p0 * f;
                beta += b;
                if (grad) g = g + f * u;
            }
            pot -= ad * beta;
            if (grad)
            {
                double sign = ad > tiny ? (d > 0 ? 1 : -1) : 0;
                *grad = g + (sign * beta) * t.n;
            }
            return pot;
        }

        // Sums over a panel's triangles.
        double integrate(const Mesh& m, int panel, const Vec& x, Vec* grad)
        {
            const Panel& p = m.panels[panel];
            double pot = 0;
            Vec g;
            for (int i = p.firstTri; i < p.firstTri + p.numTris; i++)
            {
                Vec gi;
                pot += integrate(m.tris[i], x, grad ? &gi : nullptr);
                g = g + gi;
            }
            if (grad) *grad = g;
            return pot;
        }

        // The medium: the dielectric holding a conductor region, else the first one, else vacuum.
        double permittivity(const Settings& s, std::vector<std::string>* log)
        {
            const Body* medium = nullptr;
            for (const Body& d : s.dielectrics)
            {
                for (int r : d.regionIds)
                {
                    for (const Body& c : s.electrodes)
                        for (int cr : c.regionIds) if (cr == r && !medium) medium = &d;
                    for (const Body& c : s.floatings)
                        for (int cr : c.regionIds) if (cr == r && !medium) medium = &d;
                }
            }
            if (!medium && !s.dielectrics.empty()) medium = &s.dielectrics.front();
            double epsR = medium ? medium->value : 1;
            if (!(epsR > 0)) throw Stop(Failure, "dielectric '" + medium->name + "' has epsR " + format(epsR) + ", not positive");
            if (log && s.dielectrics.size() > 1)
            {
                std::string names;
                for (const Body& d : s.dielectrics) names += (names.empty() ? "" : ", ") + d.name;
                log->push_back("warning: " + std::to_string(s.dielectrics.size()) + " dielectrics (" + names +
                              ") taken as one homogeneous medium with epsR " + format(epsR) + " of '" + medium->name + "'");
            }
            return Eps0 * epsR;
        }

        // Conductor index per panel: electrodes 0..E-1, then floatings E..; -1 for none. A region
        // listed twice belongs to the first conductor naming it.
        std::vector<int> conductorOf(const Settings& s, const Grid& g)
        {
            std::map<int, int> byRegion;
            int c = 0;
            for (const Body& b : s.electrodes) { for (int r : b.regionIds) byRegion.emplace(r, c); c++; }
            for (const Body& b : s.floatings) { for (int r : b.regionIds) byRegion.emplace(r, c); c++; }
            std::vector<int> out(g.numEntities(), -1);
            for (size_t k = 0; k < out.size(); k++)
            {
                auto it = byRegion.find(g.geomEntity[k]);
                if (it != byRegion.end()) out[k] = it->second;
            }
            return out;
        }

        // In-place LU with partial pivoting of a row-major n×n matrix, then the solve for b.
        void luSolve(std::vector<double>& a, std::vector<double>& b, size_t n, const Run& run)
        {
            size_t every = std::max<size_t>(1, n / 50);
            for (size_t k = 0; k < n; k++)
            {
                if (k % every == 0) run.report((double)k / n, "LU factorization " + std::to_string(100 * k / n) + " %");
                size_t piv = k;
                for (size_t i = k + 1; i < n; i++)
                    if (std::fabs(a[i * n + k]) > std::fabs(a[piv * n + k])) piv = i;
                if (a[piv * n + k] == 0) throw Stop(Failure, "the system matrix is singular");
                if (piv != k)
                {
                    for (size_t j = 0; j < n; j++) std::swap(a[k * n + j], a[piv * n + j]);
                    std::swap(b[k], b[piv]);
                }
                double* rk = &a[k * n];
                for (size_t i = k + 1; i < n; i++)
                {
                    double* ri = &a[i * n];
                    double f = ri[k] / rk[k];
                    if (f == 0) continue;
                    for (size_t j = k + 1; j < n; j++) ri[j] -= f * rk[j];
                    b[i] -= f * b[k];
                }
            }
            for (size_t k = n; k-- > 0;)
            {
                double v = b[k];
                for (size_t j = k + 1; j < n; j++) v -= a[k * n + j] * b[j];
                b[k] = v / a[k * n + k];
            }
        }
    }

    void Run::report(double fraction, const std::string& message) const
    {
        if (!progress) return;
        int step = from + (int)std::lround(fraction * (to - from));
        if (progress(step, message.c_str())) throw Stop(Failure, "cancelled");
    }

    std::vector<double> solve(const Settings& s, const Grid& g, const Run& run)
    {
        std::vector<std::string>& log = *run.log;
        double eps = permittivity(s, nullptr);
        Mesh m = panels(g);
        std::vector<int> owner = conductorOf(s, g);
        size_t numElectrodes = s.electrodes.size();

        // Unknowns: σ on each conductor panel, then the potential of each floating with panels.
        std::vector<int> cond;
        for (size_t k = 0; k < owner.size(); k++)
            if (owner[k] >= 0 && m.panels[k].area > 0) cond.push_back((int)k);
        std::vector<int> floatVar(s.floatings.size(), -1);
        size_t n = cond.size();
        std::vector<int> panelCount(s.floatings.size(), 0);
        for (int k : cond)
            if (owner[k] >= (int)numElectrodes) panelCount[owner[k] - numElectrodes]++;
        for (size_t f = 0; f < s.floatings.size(); f++)
        {
            if (panelCount[f] > 0) floatVar[f] = (int)n++;
            else log.push_back("warning: floating '" + s.floatings[f].name + "' has no panels");
        }
        for (size_t e = 0; e < numElectrodes; e++)
        {
            bool any = false;
            for (int k : cond) any = any || owner[k] == (int)e;
            if (!any) log.push_back("warning: electrode '" + s.electrodes[e].name + "' has no panels");
        }
        log.push_back("P0 collocation: " + std::to_string(g.numEntities()) + " elements, " + std::to_string(cond.size()) +
                      " conductor panels, " + std::to_string(n) + " unknowns");
        std::vector<double> sigma(g.numEntities(), 0);
        if (n == 0) return sigma;
        if (n > MaxUnknowns) throw Stop(ErrorMemory, std::to_string(n) + " unknowns exceed the dense solver's limit of " + std::to_string(MaxUnknowns));

        std::vector<double> a(n * n, 0), b(n, 0);
        size_t every = std::max<size_t>(1, cond.size() / 50);
        for (size_t i = 0; i < cond.size(); i++)
        {
            if (i % every == 0) run.report(0.5 * i / cond.size(), "assembling " + std::to_string(100 * i / cond.size()) + " %");
            const Vec& x = m.panels[cond[i]].c;
            double* row = &a[i * n];
            for (size_t k = 0; k < cond.size(); k++) row[k] = integrate(m, cond[k], x, nullptr);
            int c = owner[cond[i]];
            if (c < (int)numElectrodes) b[i] = s.electrodes[c].value;
            else row[floatVar[c - numElectrodes]] = -1;
        }
        // Each floating's total charge, in the scaled unknowns s = σ/(4πε), rows scaled by a panel size.
        for (size_t f = 0; f < s.floatings.size(); f++)
        {
            if (floatVar[f] < 0) continue;
            double area = 0, count = 0;
            for (int k : cond)
                if (owner[k] == (int)(numElectrodes + f)) { area += m.panels[k].area; count++; }
            double h = std::sqrt(area / count);
            double* row = &a[floatVar[f] * n];
            for (size_t k = 0; k < cond.size(); k++)
                if (owner[cond[k]] == (int)(numElectrodes + f)) row[k] = m.panels[cond[k]].area / h;
            b[floatVar[f]] = s.floatings[f].value / (4 * Pi * eps) / h;
        }

        Run lu = run;
        lu.from = run.from + (run.to - run.from) / 2;
        luSolve(a, b, n, lu);
        for (size_t i = 0; i < cond.size(); i++) sigma[cond[i]] = 4 * Pi * eps * b[i];
        run.report(1, "solved");
        return sigma;
    }

    void post(const Settings& s, const Grid& g, const Grid& eval, const std::vector<double>& sigma, const Run& run, Results& r)
    {
        std::vector<std::string>& log = *run.log;
        double eps = permittivity(s, &log);
        double k4 = 1 / (4 * Pi * eps);
        Mesh m = panels(g);
        std::vector<int> owner = conductorOf(s, g);
        std::vector<int> sources;
        for (size_t k = 0; k < sigma.size(); k++)
            if (sigma[k] != 0 && m.panels[k].area > 0) sources.push_back((int)k);

        size_t ne = g.numEntities();
        size_t nv = eval.numNodes();
        size_t total = ne + nv, every = std::max<size_t>(1, total / 50);
        r.phi.assign(ne, 0);
        r.chargeIn.assign(ne, 0);
        r.chargeOut.assign(ne, 0);
        for (size_t i = 0; i < ne; i++)
        {
            if (i % every == 0) run.report((double)i / total, "surface results " + std::to_string(100 * i / ne) + " %");
            const Panel& p = m.panels[i];
            double phi = 0, en = 0;
            for (int k : sources)
            {
                Vec grad;
                phi += sigma[k] * integrate(m, k, p.c, (int)i == k ? nullptr : &grad);
                if ((int)i != k) en += sigma[k] * dot(grad, p.n);
            }
            r.phi[i] = k4 * phi;
            if (owner[i] >= 0)
            {
                // The free charge on the normal side and on the back side; they sum to σ.
                r.chargeOut[i] = sigma[i] / 2 + eps * k4 * en;
                r.chargeIn[i] = sigma[i] / 2 - eps * k4 * en;
            }
        }
        r.voltage = r.phi;

        r.volumeVoltage.assign(nv, 0);
        r.electricField.assign(3 * nv, 0);
        for (size_t j = 0; j < nv; j++)
        {
            if ((ne + j) % every == 0) run.report((double)(ne + j) / total, "domain results " + std::to_string(100 * j / nv) + " %");
            Vec x{eval.coords[3 * j], eval.coords[3 * j + 1], eval.coords[3 * j + 2]};
            double phi = 0;
            Vec e;
            for (int k : sources)
            {
                Vec grad;
                phi += sigma[k] * integrate(m, k, x, &grad);
                e = e + sigma[k] * grad;
            }
            r.volumeVoltage[j] = k4 * phi;
            r.electricField[3 * j] = k4 * e.x;
            r.electricField[3 * j + 1] = k4 * e.y;
            r.electricField[3 * j + 2] = k4 * e.z;
        }

        // Per conductor: charge, area-weighted mean potential and energy ½QV.
        size_t nc = s.electrodes.size() + s.floatings.size();
        std::vector<double> q(nc, 0), phiArea(nc, 0), area(nc, 0);
        for (size_t k = 0; k < ne; k++)
        {
            int c = owner[k];
            if (c < 0) continue;
            q[c] += m.panels[k].area * sigma[k];
            phiArea[c] += m.panels[k].area * r.phi[k];
            area[c] += m.panels[k].area;
        }
        double worst = -1;
        for (size_t k = 0; k < ne; k++)
            if (owner[k] >= 0 && owner[k] < (int)s.electrodes.size())
                worst = std::max(worst, std::fabs(r.phi[k] - s.electrodes[owner[k]].value));
        if (worst >= 0) log.push_back("largest deviation from the set electrode voltage: " + format(worst) + " V");
        auto fill = [&](FieldResult& f, const std::vector<Body>& list, size_t offset) {
            for (size_t i = 0; i < list.size(); i++)
            {
                size_t c = offset + i;
                double v = area[c] > 0 ? phiArea[c] / area[c] : (offset == 0 ? list[i].value : 0);
                f.names.push_back(list[i].name);
                f.ids.push_back(list[i].id);
                f.charge.push_back(q[c]);
                f.voltage.push_back(v);
                f.energy.push_back(0.5 * q[c] * v);
            }
        };
        fill(r.electrodes, s.electrodes, 0);
        fill(r.floatings, s.floatings, s.electrodes.size());

        // Per dielectric: charge, energy ½∫σφ and mean potential over its regions' panels.
        for (const Body& d : s.dielectrics)
        {
            double dq = 0, w = 0, pa = 0, da = 0;
            for (size_t k = 0; k < ne; k++)
            {
                bool in = false;
                for (int reg : d.regionIds) in = in || reg == g.geomEntity[k];
                if (!in) continue;
                double ak = m.panels[k].area;
                dq += ak * sigma[k];
                w += 0.5 * ak * sigma[k] * r.phi[k];
                pa += ak * r.phi[k];
                da += ak;
            }
            r.dielectrics.names.push_back(d.name);
            r.dielectrics.ids.push_back(d.id);
            r.dielectrics.charge.push_back(dq);
            r.dielectrics.energy.push_back(w);
            r.dielectrics.voltage.push_back(da > 0 ? pa / da : 0);
        }
        run.report(1, "results done");
    }
}
