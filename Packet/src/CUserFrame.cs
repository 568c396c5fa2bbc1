/*
 * Frame ownership record; the frame-id constructor sets the current account as the owner.
 */
using UnityEngine;

public class CUserFrame {
	public string id;
	public string accountId; // 소유자
	
	public string frameId;
	
	public CUserFrame() {
		
	}
	
	public CUserFrame(string frameId) {
		this.accountId = GameData.Account.id;
		this.frameId = frameId;
	}
}
