namespace TELVINIA.Utils.Events
{
  /// <summary>
  /// Definuje delegáta pro metodu, která zpracuje událost definovanou v aplikací.
  /// </summary>
  /// <typeparam name="T">Typ generického parametru vyjadřuje možný typ aplikační události,
  /// na kterou má metoda reagovat.</typeparam>
  /// <param name="appEvent">Parametr vyjadřuje sampotnou událost</param>
  public delegate void AppEventHandler<T> (T appEvent) where T : IAppEvent;
}
