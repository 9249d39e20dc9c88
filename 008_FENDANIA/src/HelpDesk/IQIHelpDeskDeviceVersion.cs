/*
 * Describes a device version entity holding only a version string.
 */
using System;
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
    public interface IQIHelpDeskDeviceVersion : IQIEntity
    {
        string Version { get; set; }
    }
}
