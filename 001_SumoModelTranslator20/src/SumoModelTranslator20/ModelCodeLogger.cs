/*
 * Logs a list of model codes one line per element, each prefixed with its zero-based index, e.g.
 * "0: " followed by the element's string form, through an SmtLogger built for the given path.
 */
using System.Collections.Generic;
using SumoModelTranslator20.Interfaces;
using Utl;

namespace SumoModelTranslator20
{
    public class ModelCodeLogger : Logger<List<ISortableModelCode>>
    {
        public ModelCodeLogger(string path) : base(new SmtLogger(path))
        {
        }

        public override void Log(List<ISortableModelCode> instance)
        {
            for (var i = 0; i < instance.Count; i++)
            {
                logger.Log(i + ": " + instance[i]);
            }
        }
    }
}
