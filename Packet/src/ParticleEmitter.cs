/*
 * Component that holds a list of target part names per GameObject.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticleEmitter : MonoBehaviour {
	
	public List<string> targetParts;
}
