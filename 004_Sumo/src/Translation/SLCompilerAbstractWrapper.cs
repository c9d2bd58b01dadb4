using System;

using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using Sumo.Translation.Interfaces;

namespace Sumo.Translation
{
	/// <summary>
	/// Abstract base class for SLCompilerWrapper.
	/// </summary>
	abstract class SLCompilerAbstractWrapper
	{
		/// <summary>
		/// Gets the last error that occurred. Error codes are named
		/// the same as the constants, without the "SLERROR_" part.
		/// </summary>
		public string LastError { get; set; }

		/// <summary>
		/// Path to input .c-File
		/// </summary>
		protected string _inFile;
		/// <summary>
		/// Path to output .dll/.java-File
		/// </summary>
		protected string _outFile;
		/// <summary>
		/// Lines per SLCompiler Split
		/// </summary>
		protected Int32 _linesSplit;

		/// <summary>
		/// path to build path
		/// </summary>
		protected string _buildPath;
		/// <summary>
		/// path to sources
		/// </summary>
		protected string _srcPath;

		/// <summary>
		/// Compiles separately
		/// </summary>
		/// <returns>State of compilation</returns>
		public abstract CompilationResult SLCompile();

		/// <summary>
		/// Terminates the running SLCompiler process.
		/// </summary>
		public abstract void Abort();

		/// <summary>
		/// INIT the SLC Compiler
		/// </summary>
		/// <returns>true if init was successful</returns>
		public abstract bool Init();

		/// <summary>
		/// Sets the input file path.
		/// </summary>
		/// <param name="path">The input file's path.</param>
		public void SetInputFile(string path)
		{
			// The file must exist when this is set, or an ArgumentException is thrown.
			if (!SumoFileHandler.Exists(path))
			{
				throw new ArgumentException("SLCompiler input file does not exist: " + path);
			}
			_inFile = NativeMethods.GetShortName(path);
		}

		/// <summary>
		/// Sets the output file path.
		/// </summary>
		/// <param name="path">The output file's path.</param>
		public void SetOutputFile(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				throw new ArgumentException("SLCompiler empty output file setting");
			}
			// Only the directory is shortened and the file name is kept as given, since the output
			// file need not exist yet.
			_outFile = System.IO.Path.Combine(NativeMethods.GetShortName(System.IO.Path.GetDirectoryName(path)), System.IO.Path.GetFileName(path));
		}

		/// <summary>
		/// Sets the lines split
		/// </summary>
		/// <param name="linesSplit"></param>
		public void SetLinesSplit(int linesSplit)
		{
			// Zero is accepted; only negative values are rejected.
			if (linesSplit < 0)
			{
				throw new ArgumentException("SLCompiler line split is invalid: " + linesSplit);
			}
			_linesSplit = linesSplit;
		}

		/// <summary>
		/// Sets the build path.
		/// </summary>
		/// <param name="path">Path to Build Folder</param>
		public void SetBuildPath(string path)
		{
			// Both this folder and the source folder must exist when they are set, otherwise an
			// ArgumentException is thrown; the source path changes with each project.
			if (!System.IO.Directory.Exists(path))
			{
				throw new ArgumentException("SLCompiler build path does not exist: " + path);
			}
			_buildPath = NativeMethods.GetShortName(path);
		}

		/// <summary>
		/// Sets the source path.
		/// </summary>
		/// <param name="path">Path to source code.</param>
		public void SetSourcePath(string path)
		{
			if (!System.IO.Directory.Exists(path))
			{
				throw new ArgumentException("SLCompiler source path does not exist: " + path);
			}
			_srcPath = NativeMethods.GetShortName(path);
		}

		/// <summary>
		/// Running state
		/// </summary>
		public bool Running { get; protected set; }
	}
}
