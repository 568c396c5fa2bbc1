/*
 * Base scene behaviour with an empty virtual Start for subclasses.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneBase : MonoBehaviour {

    protected virtual void Start()
    {
    }

}
