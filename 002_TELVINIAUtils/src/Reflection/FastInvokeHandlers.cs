/*
 * Object-typed delegates for invoking a method, creating an instance, and getting or setting a
 * property.
 */
namespace TELVINIA.Utils.Reflection
{
  public delegate object FastInvokeHandler(object target, object[] paramters);
  public delegate object FastCreateInstanceHandler();
  public delegate object FastPropertyGetHandler(object target);
  public delegate void FastPropertySetHandler(object target, object parameter);
}
