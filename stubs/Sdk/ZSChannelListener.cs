// Stand-in for the ZS channel SDK's billing listener. Billing answers unpaid: no purchase succeeds by itself;
// only a test's own call to productPurchaseSuccess raises the event.
using System;

public class ZSTransaction
{
}

public class ZSChannelListener
{
	public static event Action<ZSTransaction> productPurchaseSuccessEvent;

	public static void productPurchaseSuccess(ZSTransaction transaction)
	{
		if (productPurchaseSuccessEvent != null)
		{
			productPurchaseSuccessEvent(transaction);
		}
	}
}
