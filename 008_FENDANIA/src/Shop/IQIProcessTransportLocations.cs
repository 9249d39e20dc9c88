/*
 * Links a transport process to a transport location, each given by its IC and U.
 */
using FENDANIA.Portal;



namespace FENDANIA.Shop {
public interface IQIProcessTransportLocations {
long TransportProcessIC {
get;
set;
}
int TransportProcessU {
get;
set;
}
long TransportLocationIC {
get;
set;
}
int TransportLocationU {
get;
set;
}
}
}
