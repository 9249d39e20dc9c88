using TELVINIA.Utils.Web;

namespace TELVINIA.Utils.Events
{
  /// <summary>
  /// Zprostředkovává obsluhu a posílání aplikačních událostí.\<p/>
  /// Instance by neměla být nikdy předávána jako globální.
  /// </summary>
  /// <remarks>
  /// <para>Každý metoda do instance zasílají aplikační události (asynchroně) 
  /// na ni navázane objekty s provázaní per ticket.</para>
  /// </remarks>
  public interface IAppEventsController
  {
    /// <summary>
    /// Registruje metodu pro obsluhy aplikačních událostí typu <c>T</c> pro 
    /// s daným <see cref="TELVINIA.Utils.Web.IInstanceTicket"/> klientským identifikátorem.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="methodDelegate">Metoda, která zpracuje aplikační událost z klientu s daným
    /// <see cref="TELVINIA.Utils.Web.IInstanceTicket"/> identifikátorem.</param>
    void AddHandler<T>(AppEventHandler<T> methodDelegate) where T : IAppEvent;

    /// <summary>
    /// Registruje metodu pro obsluhy aplikačních událostí typu <c><paramref name="eventType"/></c>
    /// s daným <see cref="TELVINIA.Utils.Web.IInstanceTicket"/> klientským identifikátorem.
    /// </summary>
    /// <param name="eventType">Typ aplikační události.</param>
    /// <param name="methodDelegate">Metoda, která zpracuje aplikační událost.</param>
    void AddHandler(System.Type eventType, AppEventHandler<IAppEvent> methodDelegate);

    /// <summary>
    /// Registruje metodu pro obsluhy aplikačních událostí typu <c>T</c> z 
    /// jakéhokoli <see cref="TELVINIA.Utils.Web.IInstanceTicket"/> klientského identifikátoru.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="methodDelegate">Metoda, která zpracuje aplikační událost.</param>
    void AddGlobalHandler<T>(AppEventHandler<T> methodDelegate) where T : IAppEvent;

    /// <summary>
    /// Registruje metodu pro obsluhy aplikačních událostí typu <c><paramref name="eventType"/></c>
    /// na jakoukoli <see cref="TELVINIA.Utils.Web.IInstanceTicket"/> klientského identifikátoru.
    /// </summary>
    /// <param name="eventType">Typ aplikační události.</param>
    /// <param name="methodDelegate">Metoda, která zpracuje aplikační událost.</param>
    void AddGlobalHandler(System.Type eventType, AppEventHandler<IAppEvent> methodDelegate);

    /// <summary>
    /// Určuje, zda je registrována metoda pro obsluha aplikačních událostí typu <c>T</c> 
    /// # slouží pro jakýkoli <see cref="TELVINIA.Utils.Web.IInstanceTicket"/> klientský identifikátor.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="methodDelegate">Metoda, která zpracuje aplikační událost.</param>
    /// <returns></returns>
    bool GlobalHandlerExists<T>(AppEventHandler<T> methodDelegate) where T : IAppEvent;

    /// <summary>
    /// Určuje, zda je registrována metoda pro obsluhy aplikačních událostí typu <c><paramref name="eventType"/></c>
    /// # slouží pro jakýkoli <see cref="TELVINIA.Utils.Web.IInstanceTicket"/> klientský identifikátor.
    /// </summary>
    /// <param name="eventType">Typ aplikační události</param>
    /// <param name="methodDelegate">Metoda, která zpracuje aplikační událost.</param>
    /// <returns></returns>
    bool GlobalHandlerExists(System.Type eventType, AppEventHandler<IAppEvent> methodDelegate);

    /// <summary>
    /// Určuje, zda je registrována alepoň jedna obsluha pro danou událost (typ události <c>T</c>).
    /// </summary>
    /// <typeparam name="T">Typ aplikační události</typeparam>
    /// <param name="includeAllEventsHandler">Určuje, zda zahrnou mezi existující obsluhy
    /// obsluhy zaregistrované pro jakoukoli <see cref="TELVINIA.Utils.Web.IInstanceTicket"/> klientský identifikátor.</param>
    /// <returns></returns>
    bool AnyHandlerExists<T>(bool includeAllEventsHandler) where T : IAppEvent;

    /// <summary>
    /// Určuje, zda je registrována alepoň jedna obsluha pro danou událost (typ události <c><paramref name="eventType"/></c>).
    /// </summary>
    /// <param name="eventType">Typ aplikační události</param>
    /// <param name="includeAllEventsHandler">Určuje, zda zahrnou mezi existující obsluhy
    /// obsluhy zaregistrované pro jakoukoli <see cref="TELVINIA.Utils.Web.IInstanceTicket"/> klientský identifikátor.</param>
    /// <returns></returns>
    bool AnyHandlerExists(System.Type eventType, bool includeAllEventsHandler);

    /// <summary>
    /// Odebere existující obsluhu pro událost typu <c>T</c> # slouží
    /// pro jakoukoli registraci <see cref="TELVINIA.Utils.Web.IInstanceTicket"/> klientského identifikátoru událostí.
    /// </summary>
    /// <typeparam name="T">Typ aplikační události</typeparam>
    /// <param name="methodDelegate">Metoda, která zpracuje aplikační událost.</param>
    void RemoveHandler<T>(AppEventHandler<T> methodDelegate) where T : IAppEvent;

    /// <summary>
    /// Odebere existující obsluhu pro událost typu <c><paramref name="eventType"/></c>
    /// <see cref="TELVINIA.Utils.Web.IInstanceTicket"/> klientského identifikátoru událostí.
    /// </summary>
    /// <param name="eventType">Typ aplikační události</param>
    /// <param name="methodDelegate">Metoda, která zpracuje aplikační událost</param>
    void RemoveHandler(System.Type eventType, AppEventHandler<IAppEvent> methodDelegate);

    /// <param name="ticket"></param>
    void TicketRemoved(IInstanceTicket ticket);

    /// <typeparam name="T"></typeparam>
    /// <param name="appEvent"></param>
    void Invoke<T>(T appEvent) where T : IAppEvent;
  }
}
