/*
 * Stores a string in the engine's variable table, as the SetVar or Property command, with the name
 * taken from a PropName or Name attribute.
 */
namespace TELVINIA.XmlScriptEngine.Commands
{
    [Command(CommandName = "SetVar")]
    [Command(CommandName = "Property")]
    public class SetVarCommand : CommandBase
    {
        private string _name;
        [CommandProperty(PropertyName = "PropName")]
        [CommandProperty(PropertyName = "Name")]
        public string Name
        {
            get => _name;
            set => _name = value;
        }

        private string _value;
        [CommandProperty(PropertyName = "Value")]
        public string Value
        {
            get => _value;
            set => _value = value;
        }

        protected override object executeInternal()
        {
            // A Value attribute wins; only when it is null does the element's inner content supply
            // the text.
            string val = Value ?? commandInfo.InnerContent;
            engine.Variables[Name] = val;
            return null;
        }
    }
}
