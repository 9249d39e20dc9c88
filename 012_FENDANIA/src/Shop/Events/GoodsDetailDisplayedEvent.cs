/*
 * An application event raised when a goods detail is displayed. It carries the goods and their
 * IC/U identifiers. One constructor loads the goods from IC/U, and the other takes the goods and
 * copies IC/U from them.
 */
using TELVINIA.Utils.Events;

using FENDANIA.Portal;

namespace FENDANIA.Shop.Events
{
    public class GoodsDetailDisplayedEvent : AppEventBase, IGoodsDetailDisplayedEvent
    {
        private long _goodsIC;
        private int _goodsU;

        private IQIGoods _goods;

        public GoodsDetailDisplayedEvent(object sender, long goodsIC, int goodsU) : base(sender)
        {
            _goodsIC = goodsIC;
            _goodsU = goodsU;
            // The cast gives null when the loaded entity is not an IQIGoods, while IC and U keep
            // the values passed in.
            _goods = PortalController.Entity.GetEntityByICU<IGoods>(goodsIC, goodsU) as IQIGoods;
        }

        public GoodsDetailDisplayedEvent(object sender, IQIGoods goods) : base(sender)
        {
            _goods = goods;
            // With null goods, GoodsIC and GoodsU stay at 0.
            if (goods != null)
            {
                _goodsIC = _goods.IC;
                _goodsU = _goods.U;
            }
        }

        public IQIGoods Goods
        {
            get
            {
                return _goods;
            }
        }

        public long GoodsIC
        {
            get
            {
                return _goodsIC;
            }
        }

        public int GoodsU
        {
            get
            {
                return _goodsU;
            }
        }
    }
}
