/*
 * Records an option under a parent identified by system name and model, with a text counter and
 * manufacturer.
 */
using Teigha.DatabaseServices;

namespace BrivoTo
{
    public class Option
    {
        public string ParentSysName { get; set; }

        public string ParentModel { get; set; }

        public string OptionName { get; set; }

        public string OptionCounter { get; set; }

        public string Manufacturer { get; set; }

        public string Description { get; set; }
    }
}
