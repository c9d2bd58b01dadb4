/*
 * Three loggers write a dictionary's contents line by line through an SmtLogger built from the
 * given file path, which the Logger base class exposes as its logger field. IdLogger writes each
 * entry's identifier, StringGroupLogger writes each key/value pair, and AliasLogger writes each
 * key as a heading followed by its identifiers.
 */
using System.Collections.Generic;
using Utl;

namespace SumoModelTranslator20
{
    public class IdLogger : Logger<Dictionary<string, ModelCodeContainer.IdInfo>>
    {
        public IdLogger(string path) : base(new SmtLogger(path)) { }

        public override void Log(Dictionary<string, ModelCodeContainer.IdInfo> instance)
        {
            // The running index follows the dictionary's enumeration order, so the numbers mark
            // position in the log and not any stored value.
            int i = 0;
            foreach (var item in instance)
            {
                logger.Log($"{i++}: {item.Value.Id.ToString()}");
            }
        }
    }

    public class StringGroupLogger : Logger<Dictionary<string,string>>
    {
        public StringGroupLogger(string path) : base(new SmtLogger(path))
        {
            
        }

        public override void Log(Dictionary<string, string> instance)
        {
            int i = 0;
            foreach (var item in instance)
            {
                // KeyValuePair.ToString renders the pair as "[key, value]", so both key and value
                // show up on one line.
                logger.Log($"{i++}: {item.ToString()}");
            }
        }

    }

    public class AliasLogger : Logger<Dictionary<string, HashSet<Identifier>>>
    {
        public AliasLogger(string path) : base(new SmtLogger(path))
        {

        }

        public override void Log(Dictionary<string, HashSet<Identifier>> instance)
        {
            foreach (var key in instance.Keys)
            {
                logger.Log(key + ":\n");
                var set = instance[key];
                // Numbering restarts at zero for every key, so each alias group is counted
                // separately.
                int i = 0;
                foreach (var id in set)
                {
                    logger.Log($"{i++}: {id.ToString()}");
                }
            }
        }
    }
}
