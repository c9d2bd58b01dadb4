/*
 * Defines the contract for driving an external compiler step and a base class that checks every
 * setting as it is stored. Callers set the input file, output file, line split and build path,
 * then call SLCompile. Each setter throws ArgumentException on bad input and leaves the field
 * unchanged, so SLCompile in a subclass can rely on values that passed these checks.
 */
using System;
using System.IO;

namespace SumoModelTranslator20
{
    public interface ISLCompiler
    {
        void SetInputFile(String path);
        void SetOutputFile(String path);

        void SetLinesSplit(Int32 linesSplit);
        void SetBuildPath(String path);

        Boolean SLCompile();
    }
    public abstract class SLCompilerAbstractWrapper : ISLCompiler
    {
        protected String _inFile;
        protected String _outFile;
        protected Int32 _linesSplit;
        protected String _buildPath;

        public abstract Boolean SLCompile();

        public void SetInputFile(String path)
        {
            // The input must already exist as a file when it is set. A directory path or a file
            // created later is rejected here.
            if (!File.Exists(path))
            {
                throw new ArgumentException("SLCompiler input file does not exist: " + path);
            }

            _inFile = path;
        }

        public void SetOutputFile(String path)
        {
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentException("SLCompiler empty output file setting");
            }

            _outFile = path;
        }

        public void SetLinesSplit(Int32 linesSplit)
        {
            // Zero is accepted; only negative values throw.
            if (linesSplit < 0)
            {
                throw new ArgumentException("SLCompiler line split is invalid: " + linesSplit);
            }

            _linesSplit = linesSplit;
        }

        public void SetBuildPath(String path)
        {
            // The build directory must exist now, because the executable wrapper switches the
            // process working directory into it.
            if (!Directory.Exists(path))
            {
                throw new ArgumentException("SLCompiler build path does not exist: " + path);
            }

            _buildPath = path;
        }
    }
}
