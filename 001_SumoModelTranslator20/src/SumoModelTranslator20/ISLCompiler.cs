/*
 * Declares a compiler object that takes input, output and build paths and a line-split count
 * through setters, then runs SLCompile, which returns a bool.
 */
namespace SumoModelTranslator20
{
    interface ISLCompiler
    {
        void SetInputFile(string path);
        void SetOutputFile(string path);
        void SetLinesSplit(int linesSplit);
        void SetBuildPath(string path);
        bool SLCompile();
    }
}
