/*
 * A named entity that carries one settable keyword string.
 */
using FENDANIA.Portal;



namespace FENDANIA.Shop {
public interface IQIKeywords: IQIEntity {
string Keyword {
get;
set;
}
}
}
