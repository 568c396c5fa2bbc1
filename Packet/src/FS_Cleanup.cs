using UnityEngine;

// removes the editor-tool selector object when the player quits
public class FS_Cleanup : MonoBehaviour
{
	private void OnApplicationQuit()
	{
		Destroy(gameObject);
	}
}
