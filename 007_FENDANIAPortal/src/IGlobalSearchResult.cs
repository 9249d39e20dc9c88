/*
 * Contract for one global search hit, which can be goods, a goods group, a ticket, a post, a post
 * group or a function.
 */
using TELVINIA.Utils;
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal
{
	/// <summary>
	///	Represents an interface for accessing GlobalSearchResult entities.
	/// </summary>
	public interface IGlobalSearchResult : IEntity
	{
		/// <summary>
		/// Each Is flag pairs by kind with one of the typed accessors further down.
		/// </summary>
		bool IsGoods { get; }

		bool IsGoodsGroup { get; }

		bool IsTicket { get; }

		bool IsPost { get; }

		bool IsPostGroup { get; }

		bool IsFunction { get; }

		FENDANIA.Shop.IGoods Goods { get; }

		FENDANIA.Shop.IQIGoodsGroup GoodsGroup { get; }

		FENDANIA.HelpDesk.IQIHelpDeskTicket Ticket { get; }

		FENDANIA.Publish.IQIPublishPost Post { get; }

		FENDANIA.Publish.IQIPublishPostGroup PostGroup { get; }

		IQIFunction Function { get; }
	}
}
