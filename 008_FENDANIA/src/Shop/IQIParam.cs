/*
 * Settable goods parameter definition: code, name, type, measurement unit, filtering flag, and
 * value selection and display modes.
 */
using FENDANIA.Portal;



namespace FENDANIA.Shop {
public interface IQIParam: IQIEntity {
string ParamCode { get; set; }
string ParamName { get; set; }
int ParamType { get; set; }
long MeasurementUnitIC { get; set; }
int MeasurementUnitU { get; set; }
bool EnableFiltering { get; set; }
int ValuesSelectionType { get; set; }
int ValuesDisplayType { get; set; }

/// <summary>
/// The group this parameter belongs to, and its order value within that group.
/// </summary>
IQIParamGroup ParamGroup { get; set; }
int ParamGroupOrder { get; set; }
}
}
