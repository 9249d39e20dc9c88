/*
 * Redefinition entry for a parameter given by IC and U, holding a text ID, a limit value and an
 * integer redefinition value.
 */
using FENDANIA.Portal;


namespace FENDANIA.Shop {
public interface IQIParamValueRedefinition: IEntity {
long ParamIC { get; set; }
int ParamU { get; set; }
string TextID { get; set; }
decimal LimitValue { get; set; }
int RedefinitionValue { get; set; }
}
}
