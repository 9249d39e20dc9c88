/*
 * Links a device to a device version through their two IC and U pairs.
 */
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
    public interface IQIHelpDeskDeviceVersionRelations : IEntity
    {
        long DeviceIC { get; set; }
        int DeviceU { get; set; }
        long DeviceVersionIC { get; set; }
        int DeviceVersionU { get; set; }
    }
}
