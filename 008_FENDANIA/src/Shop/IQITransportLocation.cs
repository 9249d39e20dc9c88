/*
 * Transport location record: name, code, address parts, contact details, opening hours and GPS
 * coordinates, plus a read-only country reference.
 */
using FENDANIA.Portal;



namespace FENDANIA.Shop {
public interface IQITransportLocation: IQIEntity, IEntity {
string LocationName { get; set; }
string LocationCode { get; set; }
string Street { get; set; }
string City { get; set; }
string ZIPCode { get; set; }
string District { get; set; }
string Region { get; set; }
string Country { get; set; }
string Address { get; set; }
string ContactEmail { get; set; }
string ContactPhone { get; set; }
string OpeningHours { get; set; }
decimal GpsX { get; set; }
decimal GpsY { get; set; }
/// <summary>
/// The country appears both as the settable Country string and as these read-only IC and U values.
/// </summary>
long CountryIC { get; }
int CountryU { get; }
}
}
