/*
 * Describes a help-desk topic object that holds only a name.
 */
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
    public interface IQIHelpDeskTopic : IEntity, IQIObjectBase, IQIObject
    {
        string TopicName { get; set; }
    }
}
