/*
 * Describes a version string belonging to a product referenced by an IC and U pair.
 */
using System;
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
    public interface IQIHelpDeskProductVersion : IQIEntity
    {
        long ProductIC { get; set; }
        int ProductU { get; set; }

        string Version { get; set; }
    }
}
