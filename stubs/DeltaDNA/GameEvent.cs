// Stand-in for the DeltaDNA Unity SDK's event builders (DeltaDNA.GameEvent, Transaction, Product): they collect their parameters in
// the JSON layout of DeltaDNA's collect API ({"eventName", "eventParams"}), which DDNA.RecordEvent logs.
using System;
using System.Collections.Generic;

namespace DeltaDNA
{
    public class GameEvent<T> where T : GameEvent<T>
    {
        private readonly Dictionary<string, object> _params = new Dictionary<string, object>();

        public GameEvent(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public T AddParam(string key, object value)
        {
            _params[key] = value is DateTime time ? time.ToString("yyyy-MM-dd HH:mm:ss.fff") : value;
            return (T)this;
        }

        public Dictionary<string, object> AsDictionary()
        {
            var eventParams = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> pair in _params)
            {
                eventParams[pair.Key] = pair.Value is Product product ? product.AsDictionary() : pair.Value;
            }
            return new Dictionary<string, object> { ["eventName"] = Name, ["eventParams"] = eventParams };
        }
    }

    public class GameEvent : GameEvent<GameEvent>
    {
        public GameEvent(string name) : base(name)
        {
        }
    }

    public class Transaction : GameEvent<Transaction>
    {
        public Transaction(string name, string type, Product productsReceived, Product productsSpent) : base("transaction")
        {
            AddParam("transactionName", name);
            AddParam("transactionType", type);
            AddParam("productsReceived", productsReceived);
            AddParam("productsSpent", productsSpent);
        }

        public Transaction SetTransactionId(string transactionId) => AddParam("transactionID", transactionId);

        public Transaction SetTransactorId(string transactorId) => AddParam("transactorID", transactorId);

        public Transaction SetProductId(string productId) => AddParam("productID", productId);

        public Transaction SetServer(string server) => AddParam("transactionServer", server);

        public Transaction SetReceipt(string receipt) => AddParam("transactionReceipt", receipt);
    }

    public class Product
    {
        private readonly List<object> _items = new List<object>();
        private readonly List<object> _virtualCurrencies = new List<object>();
        private Dictionary<string, object> _realCurrency;

        public Product SetRealCurrency(string type, int amount)
        {
            _realCurrency = new Dictionary<string, object> { ["realCurrencyType"] = type, ["realCurrencyAmount"] = amount };
            return this;
        }

        public Product AddItem(string name, string type, int amount)
        {
            _items.Add(new Dictionary<string, object>
            {
                ["item"] = new Dictionary<string, object> { ["itemName"] = name, ["itemType"] = type, ["itemAmount"] = amount }
            });
            return this;
        }

        public Product AddVirtualCurrency(string name, string type, int amount)
        {
            _virtualCurrencies.Add(new Dictionary<string, object>
            {
                ["virtualCurrency"] = new Dictionary<string, object>
                {
                    ["virtualCurrencyName"] = name,
                    ["virtualCurrencyType"] = type,
                    ["virtualCurrencyAmount"] = amount
                }
            });
            return this;
        }

        public Dictionary<string, object> AsDictionary()
        {
            var result = new Dictionary<string, object>();
            if (_realCurrency != null)
            {
                result["realCurrency"] = _realCurrency;
            }
            if (_items.Count > 0)
            {
                result["items"] = _items;
            }
            if (_virtualCurrencies.Count > 0)
            {
                result["virtualCurrencies"] = _virtualCurrencies;
            }
            return result;
        }
    }
}
