/*
 * A handler signature that takes only UnknownPropertyEventArgs, with no sender argument.
 */
namespace FENDANIA.Portal
{
    public delegate void UnknownPropertyEventHandler (UnknownPropertyEventArgs eventArgs);
}
