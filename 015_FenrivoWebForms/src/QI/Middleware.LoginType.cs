/*
 * Two login methods, numbered from 1, so zero matches neither.
 */
namespace Fenrivo.WebForms.QI
{
    public enum LoginType
    {
        UserPassword = 1,
        Nia = 2
    }
}
