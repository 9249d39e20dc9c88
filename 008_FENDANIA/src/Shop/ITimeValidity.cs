/*
 * Settable validity window running from ValidFrom to ValidTo.
 */
using System;

using FENDANIA.Portal;



namespace FENDANIA.Shop {
public interface ITimeValidity {
DateTime ValidFrom {
get;
set;
}
DateTime ValidTo {
get;
set;
}
}
}
