using UnityEngine;
using System.Collections.Generic;

public class GTAppListener  {
	static private GTAppListener _getInstance;
	
	
	public List<ZSTransaction> transaction_list = new List<ZSTransaction>();
	
	public GTAppListener(){
		
		ZSChannelListener.productPurchaseSuccessEvent += productPurchaseAwaitingConfirmationEvent;
	}

	static public GTAppListener getInstance() {
		if (_getInstance == null){
			GTDebug.LogError(@"GTAppListener::getInstance instans is null!");
		}
		return _getInstance;
	}
	
	static public void create(){
		if(_getInstance != null){
			release();
		}
		
		_getInstance = new GTAppListener();
		
	}
	
	static public void release(){
		if(_getInstance != null){
			_getInstance.destroy();
			_getInstance = null;
		}
	}
	
	public void destroy() {
		ZSChannelListener.productPurchaseSuccessEvent -= productPurchaseAwaitingConfirmationEvent;
	}

	void productPurchaseAwaitingConfirmationEvent(ZSTransaction transaction) {
		
		transaction_list.Add(transaction);
		
	}
}
