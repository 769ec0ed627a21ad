/*
 * Shows an in-app unlock offer through the OUYA SDK. Awake subscribes to button events and the
 * five SDK listener interfaces, and OnDestroy removes every one of them. Start asks for the
 * products listed in OuyaGameObject.Singleton.Purchasables. On success the list is kept and the
 * unlock price is written on the button label. Releasing O as player one while this component is
 * enabled requests the purchase. The pause, resume, failure, purchase-result and receipt callbacks
 * are empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class PurchaseProduct : MonoBehaviour, OuyaSDK.IPauseListener, OuyaSDK.IResumeListener, OuyaSDK.IGetProductsListener, OuyaSDK.IPurchaseListener, OuyaSDK.IGetReceiptsListener {
	public GameObject ThankYouScreen;
	public GameObject PurchaseScreen;
	public UILabel ButtonLabel;
	/// <summary>
	/// Stays null until OuyaGetProductsOnSuccess stores the list returned by the SDK.
	/// </summary>
	List<OuyaSDK.Product> m_products;
	/// <summary>
	/// Follows OnEnable and OnDisable, so button presses only count while the screen is active.
	/// </summary>
	bool m_productScreenUp = false;

	void Awake()
	{
		OuyaInputManager.OuyaButtonEvent.addButtonEventListener(HandleButtonEvent);
		
		OuyaSDK.registerPauseListener(this);
		OuyaSDK.registerResumeListener(this);
		OuyaSDK.registerGetProductsListener(this);
		OuyaSDK.registerPurchaseListener(this);
		OuyaSDK.registerGetReceiptsListener(this);
	}
	
	void HandleButtonEvent(OuyaSDK.OuyaPlayer player, OuyaSDK.KeyEnum button, OuyaSDK.InputAction buttonState)
	{
		// Input from the other controllers is ignored.
		if( player != OuyaSDK.OuyaPlayer.player1 )
		{
			return;
		}
		
		// The purchase is triggered on key-up, so holding the button sends a single request.
		if( m_productScreenUp && button == OuyaSDK.KeyEnum.BUTTON_O && buttonState == OuyaSDK.InputAction.KeyUp )
		{
			OnPurchase();
		}
	}
	
	// Use this for initialization
	void Start () {
		List<OuyaSDK.Purchasable> purchasables = new List<OuyaSDK.Purchasable>();
		
		foreach (string purchaseReq in OuyaGameObject.Singleton.Purchasables)
		{
			purchasables.Add(new OuyaSDK.Purchasable(purchaseReq));
		}
		
		OuyaSDK.requestProductList(purchasables);
	}
	
	void Update () {
	
	}
	
	void OnEnable()
	{
		m_productScreenUp = true;
	}
	
	void OnDisable()
	{
		m_productScreenUp = false;
	}
	
	void OnDestroy()
	{
		OuyaInputManager.OuyaButtonEvent.removeButtonEventListener(HandleButtonEvent);

		OuyaSDK.unregisterPauseListener(this);
		OuyaSDK.unregisterResumeListener(this);
		OuyaSDK.unregisterGetProductsListener(this);
		OuyaSDK.unregisterPurchaseListener(this);
		OuyaSDK.unregisterGetReceiptsListener(this);
	}
	
	public void OnPurchase()
	{
		// This needs the product list to have arrived; m_products stays null until
		// OuyaGetProductsOnSuccess runs, and until then nothing is requested.
		if (null == m_products) return;
		// The unlock product is found by its fixed identifier in the received list.
		OuyaSDK.Product product = m_products.Find( p => p.identifier == "Gravi_Unlock_Demo" ); 
		OuyaSDK.requestPurchase(new OuyaSDK.Purchasable(product.getIdentifier()));
	}

	public void OuyaOnPause() {
	}

	public void OuyaOnResume() {
	}

	public void OuyaGetProductsOnSuccess(List<OuyaSDK.Product> products)
	{
		m_products = products;

		OuyaSDK.Product product = m_products.Find( p => p.identifier == "Gravi_Unlock_Demo" ); 
		// The price comes in cents and is shown with two decimals. Example: 199 gives "Unlock for
		// $1.99".
		ButtonLabel.text = string.Format("Unlock for ${0:F2}",product.getPriceInCents()/100.00f);
	}

	public void OuyaGetProductsOnFailure(int errorCode, string errorMessage)
	{
	}

	public void OuyaPurchaseOnSuccess(OuyaSDK.Product product)
	{
	}

	public void OuyaPurchaseOnFailure(int errorCode, string errorMessage)
	{
	}

	public void OuyaGetReceiptsOnSuccess(List<OuyaSDK.Receipt> receipts)
	{
	}

	public void OuyaGetReceiptsOnFailure(int errorCode, string errorMessage)
	{
	}
}
