/*
 * Holds a wizard step's page, the page that follows it and the chosen configuration string, which
 * ToString returns.
 */
using System;

namespace Install.Pages
{
    class StateInfo
    {
        public IPage NextState { get; set; }
        public IPage State { get; set; }
        public String Config { get; set; }

        public StateInfo(IPage page)
        {
            State = page;
        }

        public override String ToString()
        {
            return Config;
        }
    }
}
