/*
 * Command-line entry point that translates a plant instance file into an XML model. Main always
 * ends up in TryTranslate. TryTranslate parses the command line, builds a Translator (include
 * folders from the semicolon-separated AddPath, cache under the install path) and writes the
 * output file, and its result becomes the exit code. Translate runs the same steps, but it is
 * compiled in only for DEBUG builds: it returns nothing and lets exceptions escape. Both log the
 * elapsed time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Utl;
using ProcessCodeTranslator;
using SumoModelTranslator20;

namespace SMT
{
    class Program
    {
        /// <summary>
        /// Process exit codes: 0 when the output was written, 1 for any parse, setup or runtime
        /// failure.
        /// </summary>
        private const int TranslationSuccess = 0;
        private const int TranslationFailure = 1;

        /// <summary>
        /// Set true only by Translate. Main resets it at every start.
        /// </summary>
        private static bool Translated;


        /// <summary>
        /// Translated is cleared just before the test, so Main goes to TryTranslate and returns its
        /// exit code.
        /// </summary>
        static int Main(string[] args)
        {
            Translated = false;

            if (!Translated)
            {
                return TryTranslate();
            }
            else
            {
                return TranslationSuccess;
            }
        }

        /// <summary>
        /// With ConditionalAttribute, calls to this method are left out unless DEBUG is defined.
        /// Errors from parsing and setup are written to the console. GUIFriendlyException is
        /// rethrown with its data folded into the message, and other exceptions pass through
        /// untouched.
        /// </summary>
        [Conditional("DEBUG")]
        static void Translate()
        {
            Translated = true;

            using (var logger = new SmtLogger())
            {
                var sw = new Stopwatch();
                sw.Start();

                try
                {
                    var (smtCmd, smtError) = SmtCommandLine.Parse();

                    if (smtError != null)
                    {
                        Console.Write(smtError.Error());
                        return;
                    }

                    // A missing AddPath gives a null include set rather than an empty one.
                    // "C:\a;C:\b;C:\a" gives the set {C:\a, C:\b}, because the HashSet drops the
                    // repeat.
                    var includeDirectories = smtCmd.AddPath?.Split(';');
                    var smtHome = PlantFactory21.GetInstallPath();

                    var (sumoTranslator, sumoError) = Translator.CreateFromExe(
                        smtCmd.InstanceFile,
                        includeDirectories == null ? null : new HashSet<string>(includeDirectories),
                        logger: logger,
                        includeBalancing: smtCmd.Balancing,
                        cacheDir: System.IO.Path.Combine(smtHome, ".cache"),
                        installCacheDir: ""
                        );

                    if (sumoError != null)
                    {
                        Console.Write(sumoError.Error());
                        return;
                    }

                    sumoTranslator.SerializeToXml(smtCmd.OutputFile, ToSerializeOptions(smtCmd), null);
                }
                catch (GUIFriendlyException x)
                {
                    // The new exception carries the original message plus its data text and is
                    // tagged ProcessCode, so the details survive when only the message is shown.
                    throw new GUIFriendlyException(x.Message + x.DataToString(), "", ExceptionSource.ProcessCode);
                }

                var elapsedMs = string.Format("duration: {0}", sw.ElapsedMilliseconds);
                logger.LogInfo("SMT", elapsedMs);
            }
        }


        /// <summary>
        /// The code starts as failure and becomes success only after SerializeToXml returns. Parse
        /// and setup errors print to the console and return 1 at once, skipping the duration log.
        /// Exceptions are logged, not rethrown, and still fall through to the duration log and
        /// return 1.
        /// </summary>
        static int TryTranslate()
        {
            using (var logger = new SmtLogger())
            {
                var sw = new Stopwatch();
                sw.Start();

                var code = TranslationFailure;

                try
                {
                    var (smtCmd, smtError) = SmtCommandLine.Parse();

                    if (smtError != null)
                    {
                        Console.Write(smtError.Error());
                        return TranslationFailure;
                    }

                    var includeDirectories = smtCmd.AddPath?.Split(';');
                    var smtHome = PlantFactory21.GetInstallPath();

                    var (sumoTranslator, sumoError) = Translator.CreateFromExe(
                        smtCmd.InstanceFile,
                        includeDirectories == null ? null : new HashSet<string>(includeDirectories),
                        logger: logger,
                        includeBalancing: smtCmd.Balancing,
                        cacheDir: System.IO.Path.Combine(smtHome, ".cache"),
                        installCacheDir: ""
                        );

                    if (sumoError != null)
                    {
                        Console.Write(sumoError.Error());
                        return TranslationFailure;
                    }

                    sumoTranslator.SerializeToXml(smtCmd.OutputFile, ToSerializeOptions(smtCmd), null);

                    code = TranslationSuccess;
                }
                catch (GUIFriendlyException x)
                {
                    // GUIFriendlyException keeps extra details in its data, so they are appended
                    // to the logged message.
                    logger.LogError("SMT", x.Message + x.DataToString());
                }
                catch (Exception x)
                {
                    logger.LogError("SMT", x.Message);
                }

                var elapsedMs = string.Format("duration: {0}", sw.ElapsedMilliseconds);
                logger.LogInfo("SMT", elapsedMs);

                return code;
            }
        }

        /// <summary>
        /// Starts from Sort and adds a flag for each set switch. Nosort clears Sort whatever else
        /// is set, so Alias plus Nosort gives Aliasing alone.
        /// </summary>
        private static SerializeOptions ToSerializeOptions(SmtCmd cmd)
        {
            var res = SerializeOptions.Sort;
            if (cmd.Alias)
            {
                res |= SerializeOptions.Aliasing;
            }

            if (cmd.Debug)
            {
                res |= SerializeOptions.Debug;
            }

            if (cmd.Nosort)
            {
                res &= ~SerializeOptions.Sort;
            }

            if (cmd.EmitBlockCount)
            {
                res |= SerializeOptions.EmitBlockCount;
            }

            if (cmd.EmitCoreLogging)
            {
                res |= SerializeOptions.EmitCoreLogging;
            }
            return res;
        }
    }
}
