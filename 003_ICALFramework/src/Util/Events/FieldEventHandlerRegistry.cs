using System.Collections.Generic;

namespace ICAL.Framework.Util.Events
{
    /// <summary>
    /// Holds one event handler per internal field name.
    /// </summary>
    public class FieldEventHandlerRegistry<T> where T : class
    {
        private readonly Dictionary<string, T> handlers = new Dictionary<string, T>();

        /// <summary>
        /// Registers the handler of a field, replacing any handler registered before.
        /// </summary>
        public void Register(string fieldName, T handler)
        {
            handlers[fieldName] = handler;
        }

        /// <summary>
        /// The handler of a field, or null when none is registered.
        /// </summary>
        public T Get(string fieldName)
        {
            T handler;
            return fieldName != null && handlers.TryGetValue(fieldName, out handler) ? handler : null;
        }
    }
}
