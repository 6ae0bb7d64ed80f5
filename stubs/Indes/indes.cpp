// Stand-in for the INDES BEM solver library libindes.dll: the C exports the ZALVAREN plug-in calls through
// P/Invoke. Every returned string is allocated with malloc, since the caller frees it.
#include "indes.h"

#include <chrono>
#include <cmath>
#include <cstdlib>
#include <cstring>
#include <new>

namespace
{
    using namespace indes;

    char* copy(const std::string& s)
    {
        char* out = static_cast<char*>(std::malloc(s.size() + 1));
        if (out) std::memcpy(out, s.c_str(), s.size() + 1);
        return out;
    }

    std::string text(const char* s) { return s ? s : ""; }

    struct Inputs
    {
        Settings settings;
        Grid grid, eval;
    };

    Inputs read(const char* settings, const char* mesh, const char* eval, Results& r)
    {
        Inputs in;
        in.settings = readSettings(text(settings));
        r.log.insert(r.log.end(), in.settings.log.begin(), in.settings.log.end());
        in.grid = readGrid(text(mesh));
        try { in.eval = readGrid(text(eval)); }
        catch (const Stop& ex) { throw Stop(ex.status, std::string("evaluation ") + ex.what()); }
        r.log.push_back("grid: " + std::to_string(in.grid.numNodes()) + " nodes, " + std::to_string(in.grid.numEntities()) +
                        " elements; evaluation grid: " + std::to_string(in.eval.numNodes()) + " nodes");
        return in;
    }

    // Drops any partial results, keeping the log.
    void fail(Results& r, int status, const std::string& reason)
    {
        std::vector<std::string> log = std::move(r.log);
        r = Results();
        r.log = std::move(log);
        r.log.push_back(reason);
        r.status = status;
    }

    // Runs a job; a failure leaves the results empty with its status and reason in the log. An
    // exception never leaves the library, whatever noExcept says.
    template <class Job>
    char* results(Progress progress, Job job)
    {
        auto start = std::chrono::steady_clock::now();
        Results r;
        Run run;
        run.progress = progress;
        run.log = &r.log;
        try
        {
            job(r, run);
            r.status = Success;
            double seconds = std::chrono::duration<double>(std::chrono::steady_clock::now() - start).count();
            r.log.push_back("done in " + format(std::round(seconds * 1000) / 1000) + " s");
        }
        catch (const Stop& ex)
        {
            fail(r, ex.status, ex.what());
        }
        catch (const std::bad_alloc&)
        {
            fail(r, ErrorMemory, "out of memory");
        }
        catch (const std::exception& ex)
        {
            fail(r, ErrorUnknown, ex.what());
        }
        catch (...)
        {
            fail(r, ErrorUnknown, "unknown failure");
        }
        try { return copy(writeResults(r)); }
        catch (...) { return nullptr; }
    }

    char* analyze(const char* settings, const char* mesh, const char* glue, const char* eval, Progress progress)
    {
        return results(progress, [&](Results& r, Run& run) {
            run.to = 5;
            run.report(0, "reading input");
            Inputs in = read(settings, mesh, eval, r);
            int relations = readGlue(text(glue), in.grid, r.log);
            r.log.push_back("glue lines: " + std::to_string(relations) + " vertex-edge relations (constant panels need none)");
            run.from = 5;
            run.to = 60;
            std::vector<double> sigma = solve(in.settings, in.grid, run);
            run.from = 60;
            run.to = 100;
            post(in.settings, in.grid, in.eval, sigma, run, r);
        });
    }

    char* evaluate(const char* settings, const char* previous, const char* mesh, const char* eval, Progress progress)
    {
        return results(progress, [&](Results& r, Run& run) {
            run.to = 5;
            run.report(0, "reading input");
            Inputs in = read(settings, mesh, eval, r);
            Results old = readResults(text(previous));
            size_t ne = in.grid.numEntities();
            std::vector<double> sigma(ne, 0);
            run.from = 5;
            if (old.chargeIn.size() == ne && old.chargeOut.size() == ne)
            {
                for (size_t k = 0; k < ne; k++) sigma[k] = old.chargeIn[k] + old.chargeOut[k];
                r.log.push_back("charge density taken from the given results");
            }
            else
            {
                r.log.push_back("the given results do not match the grid: solving again");
                run.to = 60;
                sigma = solve(in.settings, in.grid, run);
                run.from = 60;
            }
            run.to = 100;
            post(in.settings, in.grid, in.eval, sigma, run, r);
        });
    }

    // The written path, or a text holding "[Error]".
    char* vtk(const char* filename, const char* mesh, const char* resultsText)
    {
        try
        {
            Grid g = readGrid(text(mesh));
            if (resultsText)
            {
                Results r = readResults(resultsText);
                writeVtk(text(filename), g, &r);
            }
            else
            {
                writeVtk(text(filename), g, nullptr);
            }
            return copy(text(filename));
        }
        catch (const std::exception& ex)
        {
            return copy(std::string("[Error] ") + ex.what());
        }
        catch (...)
        {
            return copy("[Error] unknown failure");
        }
    }
}

extern "C"
{
    char* indes_info(void)
    {
#if defined(__x86_64__)
        const char* arch = "x86_64";
#elif defined(__aarch64__)
        const char* arch = "aarch64";
#else
        const char* arch = "other";
#endif
        return copy(std::string(Version) + ", built with g++ " + __VERSION__ + " for " + arch);
    }

    char* indes_invoke(const char* settings, const char* mesh, const char* glue, const char* eval, int noExcept)
    {
        (void)noExcept;
        return analyze(settings, mesh, glue, eval, nullptr);
    }

    char* indes_invoke_progress(const char* settings, const char* mesh, const char* glue, const char* eval, Progress progress, int noExcept)
    {
        (void)noExcept;
        return analyze(settings, mesh, glue, eval, progress);
    }

    char* indes_evaluate(const char* settings, const char* results, const char* mesh, const char* eval, int noExcept)
    {
        (void)noExcept;
        return evaluate(settings, results, mesh, eval, nullptr);
    }

    char* indes_evaluate_progress(const char* settings, const char* results, const char* mesh, const char* eval, Progress progress, int noExcept)
    {
        (void)noExcept;
        return evaluate(settings, results, mesh, eval, progress);
    }

    char* indes_mesh_to_vtk(const char* filename, const char* mesh)
    {
        return vtk(filename, mesh, nullptr);
    }

    char* indes_results_to_vtk(const char* filename, const char* mesh, const char* results)
    {
        return vtk(filename, mesh, results);
    }
}
