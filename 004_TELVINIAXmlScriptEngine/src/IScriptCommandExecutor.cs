/*
 * Declares an executor contract: Initialize takes a CommandInfo, and Execute returns an object.
 */
namespace TELVINIA.XmlScriptEngine
{
    public interface IScriptCommandExecutor
    {
        void Initialize(CommandInfo commanfInfo);
        object Execute();
    }
}
