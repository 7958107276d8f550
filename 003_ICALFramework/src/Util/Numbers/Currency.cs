namespace ICAL.Framework.Util.Numbers
{
    /// <summary>
    /// Представляет часто используемые валюты.
    /// </summary>
    public class Currency : ICurrency
    {
        public string ISOCode { get; set; }

        /// <summary>
        /// Коллекция псевдонимов валюты
        /// </summary>
        public string[] Alias { get; set; }
        
        /// <summary>
        /// Text written before the amount that marks this currency, such as "US" for USD.
        /// </summary>
        public string[] AmountPrefix { get; set; }
        /// <summary>
        /// Другие возможные написания валютного знака
        /// </summary>
        public string[] Symbol { get; set; }
    }
}
