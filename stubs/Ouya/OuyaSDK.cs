// Stand-in for the OUYA console SDK's OuyaSDK (not the SDK): its types, the pause/resume and store listeners,
// and a store that answers from a catalogue the host fills and answers every purchase unpaid.
using System.Collections.Generic;

public static class OuyaSDK
{
    public enum OuyaPlayer { none, player1, player2, player3, player4 }

    public enum KeyEnum
    {
        BUTTON_O, BUTTON_U, BUTTON_Y, BUTTON_A, BUTTON_LB, BUTTON_RB, BUTTON_LT, BUTTON_RT,
        BUTTON_DPAD_UP, BUTTON_DPAD_DOWN, BUTTON_DPAD_LEFT, BUTTON_DPAD_RIGHT
    }

    public enum InputAction { KeyDown, KeyUp }

    public interface IPauseListener { void OuyaOnPause(); }
    public interface IResumeListener { void OuyaOnResume(); }
    public interface IGetProductsListener
    {
        void OuyaGetProductsOnSuccess(List<Product> products);
        void OuyaGetProductsOnFailure(int errorCode, string errorMessage);
    }
    public interface IPurchaseListener
    {
        void OuyaPurchaseOnSuccess(Product product);
        void OuyaPurchaseOnFailure(int errorCode, string errorMessage);
    }
    public interface IGetReceiptsListener
    {
        void OuyaGetReceiptsOnSuccess(List<Receipt> receipts);
        void OuyaGetReceiptsOnFailure(int errorCode, string errorMessage);
    }

    public class Purchasable
    {
        public string productId;
        public Purchasable(string productId) { this.productId = productId; }
    }

    public class Product
    {
        public string identifier;
        public string name;
        public int priceInCents;
        public Product(string identifier, string name, int priceInCents)
        {
            this.identifier = identifier; this.name = name; this.priceInCents = priceInCents;
        }
        public string getIdentifier() { return identifier; }
        public int getPriceInCents() { return priceInCents; }
    }

    public class Receipt { }

    static readonly List<IPauseListener> s_pause = new List<IPauseListener>();
    static readonly List<IResumeListener> s_resume = new List<IResumeListener>();
    static readonly List<IGetProductsListener> s_products = new List<IGetProductsListener>();
    static readonly List<IPurchaseListener> s_purchase = new List<IPurchaseListener>();
    static readonly List<IGetReceiptsListener> s_receipts = new List<IGetReceiptsListener>();

    // Host: the store's products, and whether a purchase is paid (only a test sets it).
    public static List<Product> Catalogue = new List<Product>();
    public static bool PurchasesPaid;

    static void Add<T>(List<T> list, T l) { if (!list.Contains(l)) list.Add(l); }

    public static void registerPauseListener(IPauseListener l) { Add(s_pause, l); }
    public static void unregisterPauseListener(IPauseListener l) { s_pause.Remove(l); }
    public static void registerResumeListener(IResumeListener l) { Add(s_resume, l); }
    public static void unregisterResumeListener(IResumeListener l) { s_resume.Remove(l); }
    public static void registerGetProductsListener(IGetProductsListener l) { Add(s_products, l); }
    public static void unregisterGetProductsListener(IGetProductsListener l) { s_products.Remove(l); }
    public static void registerPurchaseListener(IPurchaseListener l) { Add(s_purchase, l); }
    public static void unregisterPurchaseListener(IPurchaseListener l) { s_purchase.Remove(l); }
    public static void registerGetReceiptsListener(IGetReceiptsListener l) { Add(s_receipts, l); }
    public static void unregisterGetReceiptsListener(IGetReceiptsListener l) { s_receipts.Remove(l); }

    // Host: the console's home button.
    public static void onPause() { foreach (IPauseListener l in s_pause.ToArray()) l.OuyaOnPause(); }
    public static void onResume() { foreach (IResumeListener l in s_resume.ToArray()) l.OuyaOnResume(); }

    public static void requestProductList(List<Purchasable> purchasables)
    {
        List<Product> found = Catalogue.FindAll(p => purchasables.Exists(q => q.productId == p.identifier));
        foreach (IGetProductsListener l in s_products.ToArray())
        {
            if (found.Count > 0) l.OuyaGetProductsOnSuccess(new List<Product>(found));
            else l.OuyaGetProductsOnFailure(-1, "No products found");
        }
    }

    public static void requestPurchase(Purchasable purchasable)
    {
        Product product = Catalogue.Find(p => p.identifier == purchasable.productId);
        bool paid = PurchasesPaid && product != null;
        UnityEngine.Debug.Log("Store: purchase of " + purchasable.productId + (paid ? " paid" : " not paid"));
        foreach (IPurchaseListener l in s_purchase.ToArray())
        {
            if (paid) l.OuyaPurchaseOnSuccess(product);
            else l.OuyaPurchaseOnFailure(-1, "Purchase not paid");
        }
    }

    // Host: forgets every listener, key state, axis, device and store setting (call with Engine.Reset).
    public static void Reset()
    {
        s_pause.Clear(); s_resume.Clear(); s_products.Clear(); s_purchase.Clear(); s_receipts.Clear();
        Catalogue = new List<Product>();
        PurchasesPaid = false;
        OuyaInputManager.Reset();
        OuyaGameObject.devices.Clear();
        OuyaGameObject.Singleton = null;
    }
}
