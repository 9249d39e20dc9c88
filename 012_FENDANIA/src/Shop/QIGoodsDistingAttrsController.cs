/*
 * Caches one QIGoodsDistingAttrs per goods, keyed by its IC and U formatted through
 * PortalController.ICUFormat, and builds each entry on first request, only for main goods or goods
 * with dependents. A finished "Goods" or "StockLevel" sync clears the cache, so entries are
 * rebuilt on the next request. The constructor subscribes to portal sync events and Dispose
 * unsubscribes; every cache access locks the dictionary itself.
 */
using TELVINIA.Utils.Events;
using FENDANIA.Portal;
using FENDANIA.Portal.Events;
using System.Collections.Generic;

namespace FENDANIA.Shop
{
    public class QIGoodsDistingAttrsController : IGoodsDistingAttrsController, System.IDisposable
    {
        private bool _isDisposed = false;

        /// <summary>
        /// Two goods objects with equal IC and U map to the same key and so share one cached entry.
        /// </summary>
        private IDictionary<string, QIGoodsDistingAttrs> _goodsDAList = new Dictionary<string, QIGoodsDistingAttrs>();

        public QIGoodsDistingAttrsController()
        {
            PortalController.Events.AddHandler<ISyncStatusChangedEvent>(syncFinished);
        }

        private void syncFinished(ISyncStatusChangedEvent eventArgs)
        {
            // Other sync names, or any status other than Finished, leave the cache intact.
            if (eventArgs.ProcessStatus == ProcessStatus.Finished && ("Goods".Equals(((ISyncEvent)eventArgs).SyncName) || "StockLevel".Equals(((ISyncEvent)eventArgs).SyncName)))
            {
                RemoveAllGoodsDistingAttrs();
            }
        }

        public QIGoodsDistingAttrs GetGoodsDistingAttrs(IQIGoods goods)
        {
            if (null == goods) return null;

            if (goods.GoodsType != GoodsConstant.GOODS_TYPE_MAIN && !(goods.DependentsCount > 0))      //非主货品且无子货品
                return null;

            QIGoodsDistingAttrs value;
            lock (_goodsDAList)
            {
                // The lookup and the insert happen under one lock, so concurrent callers for the
                // same key get one shared instance and Add never sees a duplicate key.
                if (!_goodsDAList.TryGetValue(string.Format(PortalController.ICUFormat, goods.IC, goods.U), out value))
                {
                    value = new QIGoodsDistingAttrs(goods);
                    _goodsDAList.Add(string.Format(PortalController.ICUFormat, goods.IC, goods.U), value);
                }
            }
            return value;
        }

        public void RemoveGoodsDistingAttrs(IQIGoods goods)
        {
            if (null == goods) return;
            lock (_goodsDAList)
            {
                _goodsDAList.Remove(string.Format(PortalController.ICUFormat, goods.IC, goods.U));
            }
        }

        public void RemoveAllGoodsDistingAttrs()
        {
            lock (_goodsDAList)
            {
                _goodsDAList.Clear();
            }
        }

        /// <summary>
        /// Only main goods get variants; a non-main goods with dependents still gets null here,
        /// though GetGoodsDistingAttrs would build attributes for it.
        /// </summary>
        public IList<IQIGoods> GetGoodsVariants(IQIGoods goods)
        {
            if (goods.GoodsType == GoodsConstant.GOODS_TYPE_MAIN)
                return ShopUtils.GetVariants(goods);
            else
                return null;
        }

        protected void Dispose(bool disposing)
        {
            // The flag makes repeated calls remove the sync handler only once.
            if (_isDisposed)
                return;
            PortalController.Events.RemoveHandler<ISyncStatusChangedEvent>(syncFinished);
            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer is skipped, since the handler has already
            // been removed.
            System.GC.SuppressFinalize(this);
        }

        ~QIGoodsDistingAttrsController()
        {
            Dispose(false);
        }
    }
}
