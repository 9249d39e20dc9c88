using System.Collections.Specialized;

namespace TELVINIA.Utils.Data
{
  /// <summary>
  /// Specifies the properties and methods that every data provider must export.
  /// </summary>
  /// <remarks>
  /// <para>A DataProvider is a programming object that provides methods for creation and deletion of data.</para>
  /// </remarks>
  public interface IDataProvider
  {
    /// <summary>
    /// Identifies the provider, for example in settings or error messages.
    /// </summary>
    string ProviderName {get;}
    
    /// <summary>
    /// Write-only: it sets the language for descriptions and messages, and callers cannot read it
    /// back.
    /// </summary>
    string Language  {set;}

    // Provides information about commands
    string[] GetCommands();
    /// <summary>
    /// Commands are discovered at run time: GetCommands lists their names, and each name then keys
    /// its description, formats and parameters.
    /// </summary>
    string GetCommandDescription(string command);

    /// <summary>
    /// The input and output formats returned here are the valid format arguments for the
    /// ExecuteCommand overloads taking formats.
    /// </summary>
    string[] GetInputFormats(string command);
    string[] GetOutputFormats(string command);

    /// <summary>
    /// Names, types and descriptions are taken per command and input format and are expected to be
    /// parallel arrays in the same order.
    /// </summary>
    string[] GetParamNames(string command, string inputFormat);
    string[] GetParamTypes(string command, string inputFormat);
    string[] GetParamDescriptions(string command, string inputFormat);

    /// <summary>
    /// Schemas also depend on the input format, so one command may have different schemas for
    /// different formats.
    /// </summary>
    string GetInputSchema(string command, string inputFormat);
    string GetOutputSchema(string command, string inputFormat);

    /// <summary>
    /// When true, Setup is expected to show the provider's own setup.
    /// </summary>
    bool HasCustomSetup {get;}
    // Setup data provider
    void Setup();

    // Access to settings
    NameValueCollection Settings {get; set;}

    // Error handling
    int LastError {get;}
    /// <summary>
    /// Takes the number reported by LastError and turns it into a readable message.
    /// </summary>
    string GetLastErrorMessage(int errorNumber);

    /// <summary>
    /// Execute the specified command and return the result
    /// </summary>
    /// <param name="command">Specifies the command to execute.</param>
    /// <param name="commandParams">Specifies the command parameters</param>
    /// <returns>Returns the data retrieved from the provider.</returns>
    object ExecuteCommand(string command, object[] commandParams);
    
    
    /// <summary>
    /// Execute the specified command and return the result
    /// </summary>
    /// <param name="command">Specifies the command to execute.</param>
    /// <param name="outputFormat">Specifies the command output format.</param>
    /// <param name="commandParams">Specifies the command parameters.</param>
    /// <returns>Returns the result of the execute command.</returns>
    object ExecuteCommand(string command, string outputFormat, object[] commandParams);

    /// <summary>
    /// Execute the specified command and return the result.
    /// </summary>
    /// <param name="command">Specifies the command to execute.</param>
    /// <param name="inputFormat">Specifies the command input format. </param>
    /// <param name="outputFormat">Specifies the command output format.</param>
    /// <param name="commandParams">Specifies the command parameters.</param>
    /// <returns>Returns the result of the execute command.</returns>
    object ExecuteCommand(string command, string inputFormat, string outputFormat, object[] commandParams);
  }
}
