using System;
using System.Collections.Generic;
using System.Web;

namespace FENDANIA.Portal
{
    /// <summary>
    /// The entities being shown in the current request by type (the goods of a list row, the order of a detail, ...):
    /// a control pushes its entity while its content is made and pops it afterwards, nested controls read it.
    /// </summary>
    public class ActiveEntitiesManager
    {
        private const string ItemsKey = "System.ActiveEntities";

        [ThreadStatic]
        private static Dictionary<Type, Stack<object>> _threadEntities;

        private static Dictionary<Type, Stack<object>> entities
        {
            get
            {
                HttpContext context = HttpContext.Current;
                if (context == null) return _threadEntities ?? (_threadEntities = new Dictionary<Type, Stack<object>>());
                Dictionary<Type, Stack<object>> result = context.Items[ItemsKey] as Dictionary<Type, Stack<object>>;
                if (result == null) context.Items[ItemsKey] = result = new Dictionary<Type, Stack<object>>();
                return result;
            }
        }

        public void Push(Type entityType, object entity)
        {
            Dictionary<Type, Stack<object>> all = entities;
            if (!all.TryGetValue(entityType, out Stack<object> stack)) all[entityType] = stack = new Stack<object>();
            stack.Push(entity);
        }

        public void Push<T>(object entity)
        {
            Push(typeof(T), entity);
        }

        public object Pop(Type entityType)
        {
            return entities.TryGetValue(entityType, out Stack<object> stack) && stack.Count > 0 ? stack.Pop() : null;
        }

        public object Pop<T>()
        {
            return Pop(typeof(T));
        }

        /// <summary>
        /// The entity of the type pushed last, null when none is active.
        /// </summary>
        public object Get(Type entityType)
        {
            return entities.TryGetValue(entityType, out Stack<object> stack) && stack.Count > 0 ? stack.Peek() : null;
        }

        public object Get<T>()
        {
            return Get(typeof(T));
        }
    }
}
