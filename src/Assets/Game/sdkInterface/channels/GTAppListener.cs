/*
 * Collects the transactions raised by ZSChannelListener.productPurchaseSuccessEvent into
 * transaction_list. The constructor subscribes and destroy unsubscribes. create releases any
 * existing instance first, so only one handler stays attached. getInstance logs an error and
 * returns null before create is called.
 */
using UnityEngine;
using System.Collections.Generic;

public class GTAppListener  {
	static private GTAppListener _instance;
	
	
	public List<ZSTransaction> transaction_list = new List<ZSTransaction>();
	
	public GTAppListener(){
		
		ZSChannelListener.productPurchaseSuccessEvent += productPurchaseAwaitingConfirmationEvent;
	}

	static public GTAppListener getInstance() {
		if (_instance == null){
			GTDebug.LogError(@"GTAppListener::getInstance instans is null!");
		}
		return _instance;
	}
	
	static public void create(){
		if(_instance != null){
			release();
		}
		
		_instance = new GTAppListener();
		
	}
	
	static public void release(){
		if(_instance != null){
			_instance.destroy();
			_instance = null;
		}
	}
	
	public void destroy() {
		ZSChannelListener.productPurchaseSuccessEvent -= productPurchaseAwaitingConfirmationEvent;
	}

	void productPurchaseAwaitingConfirmationEvent(ZSTransaction transaction) {
		
		transaction_list.Add(transaction);
		
	}
}
