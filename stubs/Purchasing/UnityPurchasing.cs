// Stand-in for Unity IAP (UnityEngine.Purchasing, .Security): the store answers at once that it is
// ready, and nothing is ever paid here: only a test's own call (Deliver) hands a product on.
// GooglePlayTangle holds no key.
using System;

namespace UnityEngine.Purchasing {
    public class Product {
        public readonly string id;

        public Product(string id) {
            this.id = id;
        }
    }

    public interface IStoreListener {
        void OnInitialized();
        void ProcessPurchase(Product product);
    }

    public static class UnityPurchasing {
        static IStoreListener _listener;

        public static void Initialize(IStoreListener listener) {
            _listener = listener;
            listener.OnInitialized();
        }

        /// <summary>A test's own call: the store delivers a bought product to the listener.</summary>
        public static void Deliver(Product product) {
            _listener.ProcessPurchase(product);
        }

        internal static void Reset() {
            _listener = null;
        }
    }
}

namespace UnityEngine.Purchasing.Security {
    public class GooglePlayTangle {
        public static byte[] Data() {
            return Array.Empty<byte>();
        }
    }
}
