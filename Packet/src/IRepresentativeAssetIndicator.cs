using UnityEngine;

// shows the player's money, gem, energy and exp, and where reward icons fly to
public interface IRepresentativeAssetIndicator
{
	int money { set; }
	int gem { set; }
	int energy { set; }
	int exp { set; }

	/// <summary>
	/// Each returns the target object that reward icons of that kind fly to.
	/// </summary>
	GameObject GetMoneyImage();
	GameObject GetGemImage();
	GameObject GetEnergyImage();
	GameObject GetExpImage();
	GameObject GetMessengerImage();
	bool IsVirtualIndicator();
}
